/*
 * Renders one grouped shopping-cart entry as two list items: a header row for the group's own cart
 * record and a hidden-by-class detail row listing every record in the group. BuildRenderTree reads
 * the parameters, builds the markup by hand, and wires each input to a small handler. Each handler
 * only forwards the raw change or click event, paired with the affected record, to a
 * parent-supplied EventCallback. The parent therefore owns every cart change and must re-render
 * this component with fresh parameters for edits to show.
 */
using BrabeTia.Models.WebSites;
using BrabeTia.Shares;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.EntityFrameworkCore;
using Serilog;

namespace BrabeTia.Public.PublicApp.Cart;

public class ProductGroupCartItem : ComponentBase
{
    /// <summary>
    /// Header record for the group, whose ShopCarGroupId selects the member records from
    /// GroupshopCars and whose ShopCarKey builds the element ids used by the checkbox and the
    /// expand button.
    /// </summary>
    [Parameter] public ShopCar Data { get; set; }
    /// <summary>
    /// Switches the quantity, color and size cells between inputs and plain text, and adds the
    /// remove button and its placeholder cells.
    /// </summary>
    [Parameter] public bool EditAble { get; set; }
    [Parameter] public bool IsAlreadySelected { get; set; }
    /// <summary>
    /// Flat list that may hold records of several groups; only those whose ShopCarGroupId equals
    /// Data's are rendered, so passing the whole cart is fine.
    /// </summary>
    [Parameter] public List<ShopCar> GroupshopCars { get; set; } = new List<ShopCar>();
    [Parameter] public EventCallback<ShopCar> DelCartItem { get; set; }
    [Parameter] public EventCallback<(ChangeEventArgs e, ShopCar data)> ChangeQty { get; set; }
    [Parameter] public EventCallback<(ChangeEventArgs e, ShopCar data)> ChooseDetailColor { get; set; }
    [Parameter] public EventCallback<(ChangeEventArgs e, ShopCar data)> ChangeDetail { get; set; }
    /// <summary>
    /// Receives the change event, the header record's ShopCarKey and a type code; this component
    /// only ever sends type 1.
    /// </summary>
    [Parameter] public EventCallback<(ChangeEventArgs e, int ShopCarKey, int Type)> OnChange { get; set; }


    [Inject]
    private NavigationManager _navigation { get; set; }

    /// <summary>
    /// Sequence numbers are fixed per source position and reused on every loop pass, as Blazor's
    /// diffing expects; keep them unique and unchanged per position when editing, or rendering will
    /// mismatch.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "li");
        builder.AddAttribute(1, "class", "tr mixCart");
        // The checkbox cell exists only for records not yet selected, so the header row has one
        // cell fewer in that case.
        if (!IsAlreadySelected)
        {
            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", "pd-rtable-cell td checkbox");
            builder.OpenElement(4, "input");
            builder.AddAttribute(5, "type", "checkbox");
            builder.AddAttribute(6, "id", $"shopcart-{Data.ShopCarKey}");
            // A plain Func is given instead of EventCallback.Factory; it passes the header key and
            // the constant type 1 to the parent.
            builder.AddAttribute(7, "onchange", new Func<ChangeEventArgs, Task>(e => CheckOnChange(e, Data.ShopCarKey, 1)));
            builder.CloseElement();
            builder.CloseElement();
        }

        builder.OpenElement(8, "div");
        builder.AddAttribute(9, "class", "list");

        builder.OpenElement(10, "div");
        builder.AddAttribute(11, "class", "pd-rtable-cell td");
        builder.OpenElement(12, "img");
        builder.AddAttribute(13, "src", Data.LoadPath);
        builder.AddAttribute(14, "alt");
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(15, "\n        \n        ");

        builder.OpenElement(16, "div");
        builder.AddAttribute(17, "class", "pd-rtable-cell td name");
        builder.OpenElement(18, "a");
        builder.AddAttribute(19, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this,
            () => _navigation.NavigateTo($"/public/product/{Data.ProductKey}/{Data.CleanProductName}/0/1", true)));
        builder.AddAttribute(20, "target", "_blank");
        builder.AddContent(21, Data.ProductName);
        builder.CloseElement();
        builder.AddMarkupContent(22, "\n            ");
        builder.OpenElement(23, "button");
        builder.AddAttribute(24, "class", "mixExpand");
        // A string value on onclick is written out as an ordinary HTML attribute, so the click
        // runs the page's productExpand script with the id of the detail row below, not a .NET
        // handler.
        builder.AddAttribute(25, "onclick", $"productExpand('mixProducts{Data.ShopCarKey}')");
        builder.AddMarkupContent(26, "<i class=\"icon-info-circle\"></i>展開組合");
        builder.CloseElement();
        builder.CloseElement();

        builder.CloseElement();
        // Two empty cells keep the header row's columns in step with the detail rows, whose color
        // and size cells sit in these positions.
        builder.AddMarkupContent(27, "\n    <div class=\"pd-rtable-cell td\"></div>\n    <div class=\"pd-rtable-cell td\"></div>");

        if (EditAble)
        {
            builder.OpenElement(28, "div");
            builder.AddAttribute(29, "class", "pd-rtable-cell td");
            builder.AddMarkupContent(30, "<span>數量:</span>\n            \n            ");
            builder.OpenElement(31, "div");
            builder.AddAttribute(32, "class", "count");
            builder.OpenElement(33, "input");
            builder.AddAttribute(34, "type", "number");
            builder.AddAttribute(35, "id", "qty");
            builder.AddAttribute(36, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, e => ChangeItemQty(e, Data)));
            builder.AddAttribute(37, "class", "form-control");
            // min, max and step only limit the browser's spinner; the parent receives the raw
            // ChangeEventArgs and must check the value itself.
            builder.AddAttribute(38, "value", Data.Qty);
            builder.AddAttribute(39, "min", "1");
            builder.AddAttribute(40, "max", "99");
            builder.AddAttribute(41, "step", "1");
            builder.AddAttribute(42, "data-decimals", "0");
            builder.AddAttribute(43, "required");
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
        }
        else
        {
            builder.OpenElement(44, "div");
            builder.AddAttribute(45, "class", "pd-rtable-cell td");
            builder.AddMarkupContent(46, "<span>數量:</span>");
            // "N0" prints the whole number with group separators for the current culture, e.g.
            // 1234 becomes "1,234".
            builder.AddContent(47, Data.Qty.ToString("N0"));
            builder.CloseElement();
        }

        builder.OpenElement(48, "div");
        builder.AddAttribute(49, "class", "pd-rtable-cell td");
        builder.AddMarkupContent(50, "<span>單價:</span>$");
        // "F0" drops decimals without group separators, e.g. 1234.4 prints as "1234".
        builder.AddContent(51, Data.StandardPrice.ToString("F0"));
        builder.CloseElement();
        builder.AddMarkupContent(52, "\n    ");

        builder.OpenElement(53, "div");
        builder.AddAttribute(54, "class", "pd-rtable-cell td");
        builder.AddMarkupContent(55, "<span>優惠價:</span>$");
        builder.AddContent(56, Data.SpecialPrice.ToString("F0"));
        builder.CloseElement();
        builder.AddMarkupContent(57, "\n    ");

        builder.OpenElement(58, "div");
        builder.AddAttribute(59, "class", "pd-rtable-cell td");
        builder.AddMarkupContent(60, "<span>小計:</span>$");
        builder.AddContent(61, Data.Total2.ToString("F0"));
        builder.CloseElement();

        // The remove button, like the quantity input, appears only in editable mode, and the
        // detail rows add a matching empty cell under the same condition.
        if (EditAble)
        {
            builder.OpenElement(62, "div");
            builder.AddAttribute(63, "class", "pd-rtable-cell td remove");
            builder.OpenElement(64, "ul");
            builder.OpenElement(65, "li");
            builder.OpenElement(66, "button");
            builder.AddAttribute(67, "class", "btn-remove");
            builder.AddAttribute(68, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => DelCart(Data)));
            builder.AddMarkupContent(69, "<i class=\"icon-close\"></i>");
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
        }
        builder.CloseElement();
        builder.AddMarkupContent(70, "\n\n");

        builder.OpenElement(71, "li");
        builder.AddAttribute(72, "class", "tr mixProducts");
        builder.AddAttribute(73, "id", $"mixProducts{Data.ShopCarKey}");
        // Filters GroupshopCars by the header's group id; an empty match renders the detail li
        // with no content. Each pass captures its own subitem, so the handlers below act on the
        // record of their own row.
        foreach (var subitem in GroupshopCars.Where(e => e.ShopCarGroupId == Data.ShopCarGroupId).ToList())
        {
            builder.OpenElement(74, "div");
            builder.AddAttribute(75, "class", "mixContent");

            builder.OpenElement(76, "div");
            builder.AddAttribute(77, "class", "list");
            builder.OpenElement(78, "div");
            builder.AddAttribute(79, "class", "pd-rtable-cell td");
            builder.OpenElement(80, "a");
            builder.AddAttribute(81, "href", "#");
            builder.OpenElement(82, "img");
            builder.AddAttribute(83, "src", subitem.LoadPath);
            builder.AddAttribute(84, "alt");
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(85, "\n\n                \n                ");
            builder.OpenElement(86, "div");
            builder.AddAttribute(87, "class", "pd-rtable-cell td name mix");
            builder.OpenElement(88, "a");
            builder.AddAttribute(89, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this,
                () => _navigation.NavigateTo($"/public/product/{subitem.ProductKey}/{subitem.CleanProductName}", true)));
            builder.AddAttribute(90, "target", "_blank");
            builder.OpenElement(91, "p");
            builder.AddAttribute(92, "class", "mixTitle");
            builder.AddContent(93, subitem.ProductExtName);
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();

            if (EditAble)
            {
                builder.OpenElement(94, "div");
                builder.AddAttribute(95, "class", "pd-rtable-cell td");
                builder.AddMarkupContent(96, "<span>顏色:</span>\n                    \n                    ");
                builder.OpenElement(97, "select");
                builder.AddAttribute(98, "name", "color");
                builder.AddAttribute(99, "id", "color");
                builder.AddAttribute(100, "class", "m-select");
                // Preselects the record's current color; the options come from ProductDetails, so
                // a color missing there has no matching option.
                builder.AddAttribute(101, "value", subitem.ColorDesc);
                builder.AddAttribute(102, "required");
                builder.AddAttribute(103, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, data => ChooseColor(data, subitem)));
                // Grouping by ColorDesc keeps one option per distinct color, in order of first
                // appearance in ProductDetails.
                foreach (var color in subitem.ProductDetails.GroupBy(x => new { x.ColorDesc }).Select(e => new { e.Key.ColorDesc }))
                {
                    builder.OpenElement(104, "option");
                    builder.AddAttribute(105, "value", color.ColorDesc);
                    builder.AddContent(106, color.ColorDesc);
                    builder.CloseElement();
                }
                builder.CloseElement();
                builder.CloseElement();

                builder.OpenElement(107, "div");
                builder.AddAttribute(108, "class", "pd-rtable-cell td");
                builder.AddMarkupContent(109, "<span>尺寸:</span>\n                    \n                    ");
                builder.OpenElement(110, "select");
                builder.AddAttribute(111, "name", "size");
                builder.AddAttribute(112, "id", "size");
                builder.AddAttribute(113, "class", "m-select");
                builder.AddAttribute(114, "value", subitem.Size);
                builder.AddAttribute(115, "required");
                builder.AddAttribute(116, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, e => ChangeSize(e, subitem)));
                // Sizes come from SubProductDetails, not from the ProductDetails list used for
                // colors, and are made distinct the same way.
                foreach (var size in subitem.SubProductDetails.GroupBy(x => x.Size).Select(e => e.Key))
                {
                    builder.OpenElement(117, "option");
                    builder.AddAttribute(118, "value", size);
                    builder.AddContent(119, size);
                    builder.CloseElement();
                }
                builder.CloseElement();
                builder.CloseElement();
            }
            else
            {
                builder.OpenElement(120, "div");
                builder.AddAttribute(121, "class", "pd-rtable-cell td");
                builder.AddMarkupContent(122, "<span>顏色:</span>");
                builder.OpenElement(123, "i");
                builder.AddAttribute(124, "href", "#");
                // The swatch color is the raw CSSColor text placed into an inline background
                // style.
                builder.AddAttribute(125, "style", "background: " + subitem.CSSColor + ";");
                builder.AddAttribute(126, "title", subitem.ColorDesc);
                builder.CloseElement();
                builder.AddContent(127, subitem.ColorDesc);
                builder.CloseElement();
                builder.AddMarkupContent(128, "\n                ");
                builder.OpenElement(129, "div");
                builder.AddAttribute(130, "class", "pd-rtable-cell td");
                builder.AddMarkupContent(131, "<span>尺寸:</span>");
                builder.AddContent(132, subitem.Size);
                builder.CloseElement();
            }

            builder.OpenElement(133, "div");
            builder.AddAttribute(134, "class", "pd-rtable-cell td");
            builder.AddMarkupContent(135, "<span>數量:</span>");
            builder.AddContent(136, subitem.Qty.ToString("N0"));
            builder.CloseElement();
            // Three empty cells sit under the header's unit price, special price and subtotal
            // columns, so quantity and the remove placeholder line up with the header row.
            builder.AddMarkupContent(137, "\n            <div class=\"pd-rtable-cell td\"></div>\n            <div class=\"pd-rtable-cell td\"></div>\n            <div class=\"pd-rtable-cell td\"></div>");
            if (EditAble)
            {
                builder.AddMarkupContent(138, "<div class=\"pd-rtable-cell td remove\"></div>");
            }
            builder.CloseElement();
        }
        builder.CloseElement();
    }

    /// <summary>
    /// Each handler below awaits the parent callback and adds no logic of its own; if the parent
    /// bound no delegate, InvokeAsync finishes without doing anything.
    /// </summary>
    protected async Task DelCart(ShopCar data)
    {
        await DelCartItem.InvokeAsync(data);
    }

    protected async Task ChangeItemQty(ChangeEventArgs e, ShopCar data)
    {
        await ChangeQty.InvokeAsync((e, data));
    }

    /// <summary>
    /// The tuple's field order (event, key, type) must match what the parent's OnChange handler
    /// unpacks.
    /// </summary>
    protected async Task CheckOnChange(ChangeEventArgs e, int ShopCarKey, int Type)
    {
        await OnChange.InvokeAsync((e, ShopCarKey, Type));
    }


    protected async Task ChooseColor(ChangeEventArgs e, ShopCar data)
    {
        await ChooseDetailColor.InvokeAsync((e, data));
    }

    protected async Task ChangeSize(ChangeEventArgs e, ShopCar data)
    {
        await ChangeDetail.InvokeAsync((e, data));
    }
}
