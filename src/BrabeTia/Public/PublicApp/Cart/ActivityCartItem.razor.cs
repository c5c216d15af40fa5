/*
 * Draws a read-only cart row for an activity sign-up: a selection checkbox, the image and name,
 * the session text, three columns listed charge by charge, a fee total, and a remove cell. The
 * component changes nothing itself. The checkbox and the button only raise OnChange and
 * DelCartItem with this row's data. Every per-charge column is built from the same filtered charge
 * list, so the paragraphs in each column line up charge for charge.
 */
using BrabeTia.Models.WebSites;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace BrabeTia.Public.PublicApp.Cart;

/// <summary>
/// Renders one sign-up of the cart as an li row: the activity, its session, and one line per
/// charge with the number of registrants on it (ActivityCharge.Count, counted by CartItems).
/// </summary>
public class ActivityCartItem : ComponentBase
{
    [Parameter] public ShopCar Data { get; set; }
    [Parameter] public bool EditAble { get; set; }
    [Parameter] public bool IsAlreadySelected { get; set; }
    [Parameter] public EventCallback<ShopCar> DelCartItem { get; set; }
    [Parameter] public EventCallback<(ChangeEventArgs e, int ShopCarKey, int Type)> OnChange { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // A null charge list counts as empty. Charges with no registrants are dropped, so a charge
        // with Count 0 shows in no column and adds nothing to the total.
        var charges = (Data.ActivityCharges ?? new()).Where(e => e.Count > 0).ToList();
        builder.OpenElement(0, "li");
        builder.AddAttribute(1, "class", "tr");
        // The checkbox reports this line's ShopCarKey with Type 2, a sign-up.
        if (!IsAlreadySelected)
        {
            // When IsAlreadySelected is set, the whole checkbox cell is left out, so the row
            // starts at the image cell.
            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", "pd-rtable-cell td checkbox");
            builder.OpenElement(4, "input");
            builder.AddAttribute(5, "type", "checkbox");
            builder.AddAttribute(6, "id", $"shopcart-{Data.ShopCarKey}");
            builder.AddAttribute(7, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, e => OnChange.InvokeAsync((e, Data.ShopCarKey, 2))));
            builder.CloseElement();
            builder.CloseElement();
        }

        builder.OpenElement(8, "div");
        builder.AddAttribute(9, "class", "list");
        builder.OpenElement(10, "div");
        builder.AddAttribute(11, "class", "pd-rtable-cell td");
        builder.OpenElement(12, "img");
        // Uses the LoadPath of the first entry in Images. When Images is null or empty, or that
        // first path is null, it falls back to the row's own LoadPath.
        builder.AddAttribute(13, "src", Data.Images?.Select(e => e.LoadPath).FirstOrDefault() ?? Data.LoadPath);
        builder.AddAttribute(14, "alt", Data.ProductName);
        builder.CloseElement();
        builder.CloseElement();
        builder.OpenElement(15, "div");
        builder.AddAttribute(16, "class", "pd-rtable-cell td name");
        builder.AddContent(17, Data.ProductName);
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(18, "div");
        builder.AddAttribute(19, "class", "pd-rtable-cell td");
        builder.AddMarkupContent(20, "<span>時段:</span>");
        builder.AddContent(21, Data.ProductExtName);
        builder.CloseElement();

        builder.OpenElement(22, "div");
        builder.AddAttribute(23, "class", "pd-rtable-cell td");
        builder.AddMarkupContent(24, "<span>數量:</span>");
        // Each charge gets one paragraph in this column and in the next two, in list order, so the
        // third paragraph of every column belongs to the same charge.
        foreach (var charge in charges)
        {
            builder.OpenElement(25, "p");
            builder.AddContent(26, $"{charge.ActivityChargeName} x {charge.Count}");
            builder.CloseElement();
        }
        builder.CloseElement();

        builder.OpenElement(27, "div");
        builder.AddAttribute(28, "class", "pd-rtable-cell td");
        builder.AddMarkupContent(29, "<span>單價:</span>");
        foreach (var charge in charges)
        {
            builder.OpenElement(30, "p");
            builder.AddContent(31, "$" + charge.ActivityChargeAmount.ToString("F0"));
            builder.CloseElement();
        }
        builder.CloseElement();

        builder.OpenElement(32, "div");
        builder.AddAttribute(33, "class", "pd-rtable-cell td");
        builder.AddMarkupContent(34, "<span>優惠價:</span>");
        foreach (var charge in charges)
        {
            builder.OpenElement(35, "p");
            builder.AddContent(47, "$" + charge.ActivityChargeAmount.ToString("F0"));
            builder.CloseElement();
        }
        builder.CloseElement();

        builder.OpenElement(36, "div");
        builder.AddAttribute(37, "class", "pd-rtable-cell td");
        builder.AddMarkupContent(38, "<span>活動費用:</span>$");
        // The fee is the sum of Count times amount over the kept charges, shown with no decimals.
        // For example, 2 at 500 plus 1 at 300 gives 1300, and no charges gives 0.
        builder.AddContent(39, charges.Sum(e => e.Count * e.ActivityChargeAmount).ToString("F0"));
        builder.CloseElement();

        // The remove cell is always drawn so the columns stay aligned, but the button inside it
        // exists only when EditAble is true.
        builder.OpenElement(40, "div");
        builder.AddAttribute(41, "class", "pd-rtable-cell td remove");
        if (EditAble)
        {
            builder.OpenElement(42, "button");
            builder.AddAttribute(43, "class", "btn-remove");
            builder.AddAttribute(44, "title", "刪除");
            builder.AddAttribute(45, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => DelCartItem.InvokeAsync(Data)));
            builder.AddMarkupContent(46, "<i class=\"icon-close\"></i>");
            builder.CloseElement();
        }
        builder.CloseElement();
        builder.CloseElement();
    }
}
