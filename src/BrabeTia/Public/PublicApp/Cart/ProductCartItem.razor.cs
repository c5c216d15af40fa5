/*
 * Draws one cart row for a single product: checkbox, image and linked name, colour, size and
 * quantity, then list price, special price and subtotal, and a remove button. EditAble switches
 * the middle cells between editable controls and plain read-only text. The dropdowns and the
 * number box pass the raw change event with this row's ShopCar to the parent. Nothing is computed
 * here; prices and the subtotal are shown as held in Data, so a change appears only after the
 * parent updates Data.
 */
using BrabeTia.Models.WebSites;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace BrabeTia.Public.PublicApp.Cart;

/// <summary>
/// Renders one product line of the cart as an li row. Like ProductGroupCartItem, every edit is
/// passed up through the callback parameters and the component never changes ShopCar data itself.
/// </summary>
public class ProductCartItem : ComponentBase
{
    [Parameter] public ShopCar Data { get; set; }
    [Parameter] public bool EditAble { get; set; }
    [Parameter] public bool IsAlreadySelected { get; set; }
    [Parameter] public EventCallback<ShopCar> DelCartItem { get; set; }
    [Parameter] public EventCallback<(ChangeEventArgs e, ShopCar data)> ChangeQty { get; set; }
    [Parameter] public EventCallback<(ChangeEventArgs e, ShopCar data)> ChooseDetailColor { get; set; }
    [Parameter] public EventCallback<(ChangeEventArgs e, ShopCar data)> ChangeDetail { get; set; }
    [Parameter] public EventCallback<(ChangeEventArgs e, int ShopCarKey, int Type)> OnChange { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "li");
        builder.AddAttribute(1, "class", "tr");
        // The checkbox reports this line's ShopCarKey with Type 0, a loose product.
        if (!IsAlreadySelected)
        {
            // When IsAlreadySelected is set, this checkbox cell is left out, so the row begins
            // with the product cell.
            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", "pd-rtable-cell td checkbox");
            builder.OpenElement(4, "input");
            builder.AddAttribute(5, "type", "checkbox");
            builder.AddAttribute(6, "id", $"shopcart-{Data.ShopCarKey}");
            builder.AddAttribute(7, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, e => OnChange.InvokeAsync((e, Data.ShopCarKey, 0))));
            builder.CloseElement();
            builder.CloseElement();
        }

        builder.OpenElement(8, "div");
        builder.AddAttribute(9, "class", "list");
        builder.OpenElement(10, "div");
        builder.AddAttribute(11, "class", "pd-rtable-cell td");
        builder.OpenElement(12, "img");
        // The image comes only from the row's LoadPath, with no fallback.
        builder.AddAttribute(13, "src", Data.LoadPath);
        builder.AddAttribute(14, "alt", Data.Alt);
        builder.CloseElement();
        builder.CloseElement();
        builder.OpenElement(15, "div");
        builder.AddAttribute(16, "class", "pd-rtable-cell td name");
        builder.OpenElement(17, "a");
        // Links to the product page by key and CleanProductName, opening in a new tab.
        builder.AddAttribute(18, "href", $"/public/product/{Data.ProductKey}/{Data.CleanProductName}");
        builder.AddAttribute(19, "target", "_blank");
        builder.AddContent(20, Data.ProductName);
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();

        // The editable and read-only branches use separate sequence numbers. The renderer
        // therefore treats a switch between them as new elements rather than patching one into the
        // other.
        if (EditAble)
        {
            builder.OpenElement(21, "div");
            builder.AddAttribute(22, "class", "pd-rtable-cell td");
            builder.AddMarkupContent(23, "<span>顏色:</span>");
            builder.OpenElement(24, "select");
            builder.AddAttribute(25, "name", "color");
            builder.AddAttribute(26, "class", "m-select");
            // Preselects the row's current colour. A null ProductDetails leaves the dropdown with
            // no options.
            builder.AddAttribute(27, "value", Data.ColorDesc);
            // Only raises ChooseDetailColor with the raw event and this row. Applying the colour,
            // and with it the sizes in SubProductDetails, is left to the parent.
            builder.AddAttribute(28, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, e => ChooseDetailColor.InvokeAsync((e, Data))));
            // Colour options are the distinct colours of the product's details, in first-seen order.
            foreach (var color in (Data.ProductDetails ?? new()).Select(e => e.ColorDesc).Distinct())
            {
                builder.OpenElement(29, "option");
                builder.AddAttribute(30, "value", color);
                builder.AddContent(31, color);
                builder.CloseElement();
            }
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(32, "div");
            builder.AddAttribute(33, "class", "pd-rtable-cell td");
            builder.AddMarkupContent(34, "<span>尺寸:</span>");
            builder.OpenElement(35, "select");
            builder.AddAttribute(36, "name", "size");
            builder.AddAttribute(37, "class", "m-select");
            // Preselects the current size. A null SubProductDetails leaves the dropdown with no
            // options.
            builder.AddAttribute(38, "value", Data.Size);
            builder.AddAttribute(39, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, e => ChangeDetail.InvokeAsync((e, Data))));
            // Sizes come from SubProductDetails, the details of the chosen colour.
            foreach (var size in (Data.SubProductDetails ?? new()).Select(e => e.Size).Distinct())
            {
                builder.OpenElement(40, "option");
                builder.AddAttribute(41, "value", size);
                builder.AddContent(42, size);
                builder.CloseElement();
            }
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(43, "div");
            builder.AddAttribute(44, "class", "pd-rtable-cell td");
            builder.AddMarkupContent(45, "<span>數量:</span>");
            builder.OpenElement(46, "div");
            builder.AddAttribute(47, "class", "count");
            builder.OpenElement(48, "input");
            builder.AddAttribute(49, "type", "number");
            builder.AddAttribute(50, "class", "form-control");
            // The box shows the quantity with no decimals. min, max and step only guide the
            // browser control; ChangeQty receives the entered value without any check here.
            builder.AddAttribute(51, "value", Data.Qty.ToString("0"));
            builder.AddAttribute(52, "min", "1");
            builder.AddAttribute(53, "max", "99");
            builder.AddAttribute(54, "step", "1");
            // Given no value, this adds required as a boolean attribute.
            builder.AddAttribute(55, "required");
            builder.AddAttribute(56, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, e => ChangeQty.InvokeAsync((e, Data))));
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
        }
        else
        {
            builder.OpenElement(57, "div");
            builder.AddAttribute(58, "class", "pd-rtable-cell td");
            builder.AddMarkupContent(59, "<span>顏色:</span>");
            builder.OpenElement(60, "i");
            // Read-only rows show a swatch coloured by CSSColor, with the colour name beside it.
            builder.AddAttribute(61, "style", "background: " + Data.CSSColor + ";");
            builder.AddAttribute(62, "title", Data.ColorDesc);
            builder.CloseElement();
            builder.AddContent(63, Data.ColorDesc);
            builder.CloseElement();
            builder.OpenElement(64, "div");
            builder.AddAttribute(65, "class", "pd-rtable-cell td");
            builder.AddMarkupContent(66, "<span>尺寸:</span>");
            builder.AddContent(67, Data.Size);
            builder.CloseElement();
            builder.OpenElement(68, "div");
            builder.AddAttribute(69, "class", "pd-rtable-cell td");
            builder.AddMarkupContent(70, "<span>數量:</span>");
            // Uses group separators, so 1200 reads 1,200 here, while the editable box shows 1200.
            builder.AddContent(71, Data.Qty.ToString("N0"));
            builder.CloseElement();
        }

        builder.OpenElement(72, "div");
        builder.AddAttribute(73, "class", "pd-rtable-cell td");
        builder.AddMarkupContent(74, "<span>單價:</span>$");
        // StandardPrice, SpecialPrice and Total2 are printed as stored, with no decimals; none is
        // derived from another here.
        builder.AddContent(75, Data.StandardPrice.ToString("F0"));
        builder.CloseElement();
        builder.OpenElement(76, "div");
        builder.AddAttribute(77, "class", "pd-rtable-cell td");
        builder.AddMarkupContent(78, "<span>優惠價:</span>$");
        builder.AddContent(79, Data.SpecialPrice.ToString("F0"));
        builder.CloseElement();
        builder.OpenElement(80, "div");
        builder.AddAttribute(81, "class", "pd-rtable-cell td");
        builder.AddMarkupContent(82, "<span>小計:</span>$");
        builder.AddContent(83, Data.Total2.ToString("F0"));
        builder.CloseElement();

        // Unlike the activity row, the whole remove cell is left out when not editable, so
        // read-only rows have one cell fewer.
        if (EditAble)
        {
            builder.OpenElement(84, "div");
            builder.AddAttribute(85, "class", "pd-rtable-cell td remove");
            builder.OpenElement(86, "button");
            builder.AddAttribute(87, "class", "btn-remove");
            builder.AddAttribute(88, "title", "刪除");
            builder.AddAttribute(89, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => DelCartItem.InvokeAsync(Data)));
            builder.AddMarkupContent(90, "<i class=\"icon-close\"></i>");
            builder.CloseElement();
            builder.CloseElement();
        }
        builder.CloseElement();
    }
}
