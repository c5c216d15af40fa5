/*
 * Renders the detail sidebar for a bundle product: a share link, title, HTML description, sale and
 * new labels, product number, price, an accordion of bundle items with colour and size pickers, an
 * optional cart section and tag links. The selection for each bundle item lives in
 * data.ProductDetails, in the entry that GetProductDetail finds by ProductGroupItemKey. ChooseSize
 * writes the chosen size into that entry, looks up the matching ProductDetail row and its stock
 * through the injected context, and then re-renders. Rendering reads the same entry back through
 * IsStillStock and GetSelectSize, so sizes are filtered by the chosen colour and the current size
 * shows as selected. The favourite, cart and direct-buy components all receive data, so they get
 * the details as they were last filled in.
 */
using System.Linq.Expressions;
using BrabeTia.Common;
using BrabeTia.Context;
using BrabeTia.Models.Products;
using BrabeTia.Service.Core;
using BlazorContextMenu;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.EntityFrameworkCore;
using Microsoft.JSInterop;

namespace BrabeTia.Public.PublicApp.Products.Product;

public partial class ProductCombineData : ComponentBase
{
    /// <summary>
    /// Defaults to an empty Product, so a render that runs before the parent supplies the parameter
    /// reads empty fields instead of dereferencing null.
    /// </summary>
    [Parameter] public BrabeTia.Models.Products.Product data { get; set; } = new();
    /// <summary>
    /// Starts at 1 to match the quantity input's min attribute. The input's min, max and step
    /// limits apply only in the browser; the binder assigns whatever decimal it parses.
    /// </summary>
    protected decimal QTY { get; set; } = 1;

    [Inject] private IJSRuntime _jsRuntime { get; set; } = null!;
    [Inject] private SettingService _settingService { get; set; } = null!;
    [Inject] private NavigationManager _navigation { get; set; } = null!;
    [Inject] private IDbContextFactory<BrabeTiaContext> _dbContextFactory { get; set; } = null!;
    /// <summary>
    /// ChooseSize queries this injected context directly and synchronously; the factory beside it
    /// is not used in the code here.
    /// </summary>
    [Inject] private BrabeTiaContext _context { get; set; } = null!;

    /// <summary>
    /// Each element becomes one li in the accordion. If the list is empty, the ul renders with no
    /// children.
    /// </summary>
    protected List<ProductGroupItem> ProductGroupItems = new();
    /// <summary>
    /// Used both as the data-href of the share widget and, appended as is, to the sharer link's
    /// query string.
    /// </summary>
    protected string Url { get; set; } = "";
    protected string test = "<button>test</button>";

    /// <summary>
    /// Sequence numbers are fixed per call site, and a loop reuses the same numbers on every
    /// iteration. The renderer's diff matches frames by these numbers, so two call sites must not
    /// share one, and a site must not change its number between renders. Every OpenElement here
    /// must have a matching CloseElement in the same branch, or the rest of the tree nests under
    /// the wrong parent.
    /// </summary>
    protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
    {
        __builder.OpenElement(0, "div");
        __builder.AddAttribute(1, "class", "col-md-5 details");
        __builder.OpenElement(2, "div");
        __builder.AddAttribute(3, "class", "social-icons social-icons-sm");
        __builder.AddMarkupContent(4, "<span class=\"social-label\">分享</span>\n        \n        ");
        __builder.OpenElement(5, "div");
        __builder.AddAttribute(6, "class", "fb-share-button");
        __builder.AddAttribute(7, "data-href", Url);
        __builder.AddAttribute(8, "data-layout", "button");
        __builder.AddAttribute(9, "data-size", "small");
        __builder.OpenElement(10, "a");
        __builder.AddAttribute(11, "class", "social-icon");
        __builder.AddAttribute(12, "title", "Facebook");
        __builder.AddAttribute(13, "target", "_blank");
        __builder.AddAttribute(14, "href", "https://www.facebook.com/sharer/sharer.php?u=" + Url);
        __builder.AddMarkupContent(15, "<i class=\"icon-facebook-f\"></i>");
        __builder.CloseElement();
        __builder.CloseElement();
        __builder.CloseElement();
        __builder.AddMarkupContent(16, "\n\n    ");
        __builder.OpenElement(17, "div");
        __builder.AddAttribute(18, "class", "product-details product-details-sidebar");
        __builder.OpenElement(19, "h1");
        __builder.AddAttribute(20, "class", "product-title");
        __builder.AddContent(21, data.ProductName);
        __builder.CloseElement();
        __builder.AddMarkupContent(22, "\n\n        ");
        __builder.OpenElement(23, "div");
        __builder.AddAttribute(24, "class", "product-content");

        if (!string.IsNullOrEmpty(data.ProductDesc))
        {
            __builder.OpenElement(25, "div");
            __builder.AddAttribute(26, "class", "note");
            __builder.OpenElement(27, "p");
            // Casting to MarkupString emits ProductDesc as raw HTML instead of encoded text, so
            // tags stored in the description are rendered as markup.
            __builder.AddContent(28, (MarkupString)data.ProductDesc!);
            __builder.CloseElement();
            __builder.CloseElement();
        }

        __builder.OpenElement(29, "div");
        __builder.AddAttribute(30, "class", "desc");

        if (data.IsOnSale)
        {
            __builder.AddMarkupContent(31, "<span class=\"product-label label-sale\">SALE</span>");
        }

        if (data.IsNew)
        {
            __builder.AddMarkupContent(32, "<span class=\"product-label label-new\">NEW</span>");
        }

        __builder.CloseElement();

        __builder.AddMarkupContent(33, "\n\n            \n            ");
        __builder.OpenElement(34, "div");
        __builder.AddAttribute(35, "class", "num");
        __builder.OpenElement(36, "span");
        __builder.AddContent(37, data.ProductNo);
        __builder.CloseElement();
        __builder.CloseElement();
        __builder.AddMarkupContent(38, "\n\n            \n            ");
        __builder.OpenElement(39, "div");
        __builder.AddAttribute(40, "class", "product-price");
        __builder.OpenElement(41, "span");
        __builder.AddContent(42, "$");
        // SugesstPrice is printed with no decimals. For example, 1299.4 shows as "$1299", and the
        // default of 0 shows as "$0".
        __builder.AddContent(43, SugesstPrice.ToString("F0"));
        __builder.CloseElement();
        __builder.CloseElement();
        __builder.AddMarkupContent(44, "\n\n            ");
        __builder.OpenElement(45, "div");
        __builder.AddAttribute(46, "class", "accordion accordion-rounded");
        __builder.AddAttribute(47, "id", "accordion-1");
        __builder.OpenElement(48, "div");
        __builder.AddAttribute(49, "class", "card card-box card-sm");
        __builder.AddMarkupContent(50, "<div class=\"card-header\" id=\"heading-1\"><h2 class=\"card-title\"><a class role=\"button\" data-toggle=\"collapse\" href=\"#collapse-1\" aria-expanded=\"true\" aria-controls=\"collapse-1\">\n                                產品組合內容\n                            </a></h2></div>\n                    ");
        __builder.OpenElement(51, "div");
        __builder.AddAttribute(52, "id", "collapse-1");
        __builder.AddAttribute(53, "class", "collapse show");
        __builder.AddAttribute(54, "aria-labelledby", "heading-1");
        __builder.AddAttribute(55, "data-parent", "#accordion-1");
        __builder.AddAttribute(56, "style");
        __builder.OpenElement(57, "div");
        __builder.AddAttribute(58, "class", "card-body");
        __builder.OpenElement(59, "ul");

#pragma warning disable BL0006 // Do not use RenderTree types
        // The list is built from the same ProductGroupItems that the picker handlers receive, one
        // pitem per li.
        if (ProductGroupItems.Count > 0)
        {
            foreach (var pitem in ProductGroupItems)
            {
                __builder.OpenElement(60, "li");
                __builder.OpenElement(61, "div");
                __builder.AddAttribute(62, "class", "mixImg");

                // Only a null LoadPath skips the img, which leaves an empty mixImg div. The image
                // object itself is dereferenced unconditionally.
                if (pitem.image.LoadPath != null)
                {
                    __builder.OpenElement(63, "img");
                    __builder.AddAttribute(64, "src", pitem.image.LoadPath);
                    __builder.AddAttribute(65, "alt", "Product image");
                    __builder.CloseElement();
                }

                __builder.CloseElement();
                __builder.AddMarkupContent(66, "\n                                            ");
                __builder.OpenElement(67, "div");
                __builder.AddAttribute(68, "class", "mixInfo");
                __builder.OpenElement(69, "p");
                __builder.AddAttribute(70, "class", "mixTitle");
                __builder.AddContent(71, pitem.ProductName);
                __builder.CloseElement();
                __builder.AddMarkupContent(72, "\n                                                ");
                __builder.OpenElement(73, "div");
                __builder.AddAttribute(74, "class", "mixDetail");

                if (pitem.SubColors.Count() > 0)
                {
                    __builder.OpenElement(75, "select");
                    __builder.AddAttribute(76, "name", "color");
                    __builder.AddAttribute(77, "id", "mixColor01");
                    // The foreach variable is a fresh variable on each iteration, so every
                    // select's lambda captures its own pitem, and a change on one bundle item
                    // never touches another item's selection.
                    __builder.AddAttribute(78, "onchange", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.ChangeEventArgs>(this, (Microsoft.AspNetCore.Components.ChangeEventArgs e) => { ChooseDetailColor(e, pitem); }));
                    __builder.OpenElement(79, "option");
                    __builder.AddAttribute(80, "value");
                    __builder.AddAttribute(81, "hidden");
                    __builder.AddAttribute(82, "selected");
                    __builder.AddMarkupContent(83, "顏色");
                    __builder.CloseElement();

                    // SubColors can hold the same colour once per size. Grouping on the CSSColor
                    // and ColorDesc pair lists each pair once; for example, Red/S and Red/M give a
                    // single Red option whose value is the CSS colour.
                    foreach (var e in pitem.SubColors.GroupBy(x => new
                             {
                                 CSSColor = x.CSSColor,
                                 ColorDesc = x.ColorDesc
                             },
                             (key, group) => new
                             {
                                 CSSColor = key.CSSColor,
                                 ColorDesc = key.ColorDesc
                             }))
                    {
                        __builder.OpenElement(84, "option");
                        __builder.AddAttribute(85, "value", e.CSSColor);
                        __builder.AddContent(86, e.ColorDesc);
                        __builder.CloseElement();
                    }

                    __builder.CloseElement();
                }

                // This picker is gated on SubSize, so it shows even when there is no colour picker.
                if (pitem.SubSize.Count() > 0)
                {
                    __builder.OpenElement(87, "select");
                    __builder.AddAttribute(88, "name", "size");
                    __builder.AddAttribute(89, "id", "mixSize01");
                    __builder.AddAttribute(90, "onchange", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.ChangeEventArgs>(this, (Microsoft.AspNetCore.Components.ChangeEventArgs e) => { ChooseSize(e, pitem); }));
                    __builder.OpenElement(91, "option");
                    __builder.AddAttribute(92, "value");
                    __builder.AddAttribute(93, "hidden");
                    __builder.AddAttribute(94, "selected");
                    __builder.AddMarkupContent(95, "尺寸");
                    __builder.CloseElement();

                    // This grouping yields each distinct Size string once, keeping the first-seen
                    // order, before the stock filter runs.
                    foreach (var e in pitem.SubSize.GroupBy(x => x.Size, (key, group) => key))
                    {
                        // Sizes with no buyable entry for the currently chosen colour are left out
                        // of the list entirely rather than shown disabled.
                        if (IsStillStock(pitem, e))
                        {
                            // The option equal to the size stored in the item's detail gets the
                            // selected attribute, so after ChooseSize re-renders, the select shows
                            // the stored choice instead of falling back to the hidden placeholder.
                            if (GetSelectSize(pitem) == e)
                            {
                                __builder.OpenElement(96, "option");
                                __builder.AddAttribute(97, "value", e);
                                __builder.AddAttribute(98, "selected");
                                __builder.AddContent(99, e);
                                __builder.CloseElement();
                            }
                            else
                            {
                                __builder.OpenElement(100, "option");
                                __builder.AddAttribute(101, "value", e);
                                __builder.AddContent(102, e);
                                __builder.CloseElement();
                            }
                        }
                    }

                    __builder.CloseElement();
                }

                __builder.CloseElement();
                __builder.CloseElement();
                __builder.CloseElement();
            }
        }
#pragma warning restore BL0006 // Do not use RenderTree types

        __builder.CloseElement();
        __builder.CloseElement();
        __builder.CloseElement();
        __builder.CloseElement();
        __builder.CloseElement();
        __builder.CloseElement();

        // A static flag: when it is false, the quantity, favourite, cart and direct-buy controls
        // are not rendered at all.
        if (BrabeTia.Common.Constants.EnableShopCart)
        {
            __builder.OpenElement(103, "div");
            __builder.AddAttribute(104, "class", "product-details-action");
            __builder.OpenElement(105, "div");
            __builder.AddAttribute(106, "class", "details-action-col");
            __builder.AddMarkupContent(107, "<label for=\"qty\">數量</label>\n                    ");
            __builder.OpenElement(108, "div");
            __builder.AddAttribute(109, "class", "product-details-quantity");
            __builder.OpenElement(110, "input");
            __builder.AddAttribute(111, "type", "number");
            __builder.AddAttribute(112, "id", "qty");
            __builder.AddAttribute(113, "class", "form-control");
            __builder.AddAttribute(114, "min", "1");
            __builder.AddAttribute(115, "max", "10");
            __builder.AddAttribute(116, "step", "1");
            __builder.AddAttribute(117, "data-decimals", "0");
            __builder.AddAttribute(118, "required");
            __builder.AddAttribute(119, "value", Microsoft.AspNetCore.Components.BindConverter.FormatValue(QTY, System.Globalization.CultureInfo.InvariantCulture));
            // Two-way binding on QTY with invariant culture. A change event parses the text back
            // into QTY, and the component then re-renders.
            __builder.AddAttribute(120, "onchange", Microsoft.AspNetCore.Components.EventCallback.Factory.CreateBinder(this, __value => QTY = __value, QTY, System.Globalization.CultureInfo.InvariantCulture));
            // Marks the value attribute as the one the onchange binder updates, so the renderer
            // keeps the input's value in step with QTY.
            __builder.SetUpdatesAttributeName("value");
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.AddMarkupContent(121, "\n                ");
            __builder.OpenComponent<BrabeTia.Shares.Shared.AddFav>(122);
            __builder.AddAttribute(123, "data", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck(data));
            __builder.CloseComponent();
            __builder.CloseElement();
            __builder.OpenElement(124, "div");
            __builder.AddAttribute(125, "class", "details-filter-row-btn");
            __builder.OpenElement(126, "div");
            __builder.AddAttribute(127, "class", "details-action-wrapper");
            __builder.OpenComponent<BrabeTia.Shares.Shared.AddCart>(128);
            __builder.AddAttribute(129, "data", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck(data));
            // AddCart and DirectBuy get QTY as a parameter on each render, so they see a new
            // quantity only after the binding above triggers a re-render.
            __builder.AddAttribute(130, "Qty", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck(QTY));
            __builder.CloseComponent();
            __builder.AddMarkupContent(131, "\n                    ");
            __builder.OpenComponent<BrabeTia.Shares.Shared.DirectBuy>(132);
            __builder.AddAttribute(133, "data", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck(data));
            __builder.AddAttribute(134, "Qty", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck(QTY));
            __builder.CloseComponent();
            __builder.CloseElement();
            __builder.CloseElement();
        }

        // A null Tags and an empty Tags both skip the footer block.
        if (data.Tags != null && data.Tags.Count() > 0)
        {
            __builder.OpenElement(135, "div");
            __builder.AddAttribute(136, "class", "product-details-footer details-footer-col");
            __builder.OpenElement(137, "div");
            __builder.AddAttribute(138, "class", "product-cat");

            foreach (var item in data.Tags)
            {
                __builder.OpenElement(139, "a");
                // forceLoad true makes the browser do a full page load of the tag search route
                // instead of client-side navigation. The lambda captures this iteration's tag.
                __builder.AddAttribute(140, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, () => _navigation.NavigateTo($"/public/products/searchtag/{item}", true)));
                __builder.AddContent(141, "#");
                __builder.AddContent(142, item);
                __builder.CloseElement();
            }

            __builder.CloseElement();
            __builder.CloseElement();
        }

        __builder.CloseElement();
        __builder.CloseElement();
    }

    /// <summary>
    /// The value rendered as the price. It is a plain public property, not a parameter, so it shows
    /// 0 unless something assigns it.
    /// </summary>
    public decimal SugesstPrice { get; set; }
    public decimal StandardPrice { get; set; }

    /// <summary>
    /// Handles the size select of one bundle item. It writes the raw selected value into that
    /// item's detail entry; for a non-blank size, it then resolves the concrete variant row and its
    /// stock from the database.
    /// </summary>
    protected void ChooseSize(ChangeEventArgs eventArgs, ProductGroupItem item)
    {
        var tempDetail = GetProductDetail(item);
        // Size is stored before the blank check, so picking the empty placeholder clears Size
        // while the identifiers copied by an earlier selection stay in place.
        tempDetail.Size = eventArgs.Value.ToString();

        if (!string.IsNullOrEmpty(eventArgs.Value.ToString().Trim()))
        {
            // Matches on the item's ProductKey, the new size, and the colour already held in the
            // detail. First requires at least one such row to exist.
            var findDetail = _context.ProductDetail
                .Where(e =>
                    e.ProductKey == item.ProductKey
                    && e.Size == tempDetail.Size
                    && e.CSSColor == tempDetail.CSSColor).First();

            // Reads CostQty from the stock row for the variant's serial number in warehouse
            // "0000". If no row exists, FirstOrDefault gives the type's default value.
            var stock = _context.ProductStock
                .Where(e =>
                    e.ProductNo == findDetail.ProductSerNo
                    && e.WareHourseNo == "0000")
                .Select(e => e.CostQty)
                .FirstOrDefault();

            // Copies the resolved variant's identifiers, safety quantity and stock onto the detail
            // entry inside data, the object handed to the cart components.
            tempDetail.ProductExtName = item.ProductName;
            tempDetail.StockQty = stock;
            tempDetail.ProductId = findDetail.ProductId;
            tempDetail.ProductKey = findDetail.ProductKey;
            tempDetail.ProductDetailKey = findDetail.ProductDetailKey;
            tempDetail.ProductDetailId = findDetail.ProductDetailId;
            tempDetail.ProductSerNo = findDetail.ProductSerNo;
            tempDetail.SafeCostQty = findDetail.SafeCostQty;
        }

        // Re-renders, so the size list re-evaluates IsStillStock and GetSelectSize against the
        // updated entry.
        ReFreshData();
    }

    protected void ReFreshData()
    {
        StateHasChanged();
    }

    /// <summary>
    /// True only when SubSize has an entry with this size and with the colour currently held in the
    /// item's detail, and that entry's CanBuy is set. For example, with colour Red chosen, size M
    /// is offered only if a Red/M entry exists with CanBuy true. If the detail's CSSColor is null,
    /// only entries whose CSSColor is also null match.
    /// </summary>
    protected bool IsStillStock(ProductGroupItem item, string size)
    {
        var pd = GetProductDetail(item);
        string? color = pd.CSSColor;
        var findres = item.SubSize.Where(e => e.CSSColor == color && e.Size == size).FirstOrDefault();

        return findres != null && findres.CanBuy;
    }

    /// <summary>
    /// Returns a suffix for display: for ColorDesc "Red" the result is "- Red", and a null or empty
    /// ColorDesc gives "".
    /// </summary>
    protected string GetSelectColorString(ProductGroupItem item)
    {
        var pd = GetProductDetail(item);

        if (string.IsNullOrEmpty(pd.ColorDesc))
        {
            return "";
        }
        else
        {
            return "- " + pd.ColorDesc;
        }
    }

    protected string GetSelectColor(ProductGroupItem item)
    {
        var query = GetProductDetail(item);
        return query.CSSColor;
    }

    protected string GetSelectSize(ProductGroupItem item)
    {
        var query = GetProductDetail(item);

        return query.Size;
    }

    /// <summary>
    /// Each bundle item's selection is the first ProductDetails entry whose ProductGroupItemKey
    /// equals the item's key. If none matches, the result is null, and every helper above
    /// dereferences it.
    /// </summary>
    protected ProductDetail GetProductDetail(ProductGroupItem item)
    {
        var query = data.ProductDetails.Where(e => e.ProductGroupItemKey == item.ProductGroupItemKey).FirstOrDefault();

        return query;
    }
}
