/*
 * Renders a product's detail panel as a hand-built Blazor render tree: share link, name,
 * description, price, colour and size pickers, optional cart actions and tags. OnInitialized takes
 * the first product detail as the selected variant and seeds the prices and selection fields from
 * it, or uses the product's own prices when it has no details. Clicking a colour dot or a size
 * runs ChooseDetailColor or ChooseSize. These pick a new productDetail, store its key in
 * data.ProductDetailKey, push its image to the shared ProductImageState and call ReFreshData,
 * which copies its prices and labels into the displayed fields. The render helpers read those
 * fields while rendering, and their click handlers route each selection change through these
 * methods.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;

namespace BrabeTia.Public.PublicApp.Products.Product
{
    using BrabeTia.Context;
    using BrabeTia.Models.Products;
    using BrabeTia.Service.Core;
    using BrabeTia.Service.WebSites;
    using BrabeTia.Shares.Shared;

    public partial class ProductData : ComponentBase
    {
        /// <summary>
        /// Builds the whole panel in a fixed order, so the helpers must be called in this order.
        /// Each helper continues the sequence-number range where the previous one stopped.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // Sequence numbers are fixed literals, one per call site, and stay the same between
            // renders so Blazor's diff can match frames. A loop reuses its site's numbers on every
            // iteration. A new call site needs its own unused number.
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "col-md-5 details");

            RenderShare(builder);
            // RenderShare uses sequence numbers 2 to 15, so the panel continues at 16.
            builder.AddMarkupContent(16, "\n\n    ");

            builder.OpenElement(17, "div");
            builder.AddAttribute(18, "class", "product-details product-details-sidebar");

            builder.OpenElement(19, "h1");
            builder.AddAttribute(20, "class", "product-title");
            builder.AddContent(21, data.ProductName);
            builder.CloseElement();
            builder.AddMarkupContent(22, "\n\n        ");

            builder.OpenElement(23, "div");
            builder.AddAttribute(24, "class", "product-content");
            RenderDescription(builder);
            RenderPrice(builder);
            // Colour and size pickers appear only when the product has detail variants. Without
            // any, OnInitialized leaves the colour and size fields empty and the pickers would
            // have nothing to list.
            if (data.ProductDetails.Count > 0)
            {
                RenderColors(builder);
                RenderSizes(builder);
            }
            builder.CloseElement();

            // The cart block depends on a shared constant, not on the product, so it is shown or
            // hidden for every product at once.
            if (BrabeTia.Common.Constants.EnableShopCart)
            {
                RenderCartActions(builder);
            }

            // Tags are rendered only when the sequence is non-null and has at least one entry.
            if (data.Tags != null && data.Tags.Count() > 0)
            {
                RenderTags(builder);
            }

            builder.CloseElement();
            builder.CloseElement();
        }

        /// <summary>
        /// Builds the share block. Both the Facebook button's data-href and the sharer link use
        /// Url, which OnInitialized builds from the site domain setting and the product key.
        /// </summary>
        private void RenderShare(RenderTreeBuilder builder)
        {
            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", "social-icons social-icons-sm");
            builder.AddMarkupContent(4, "<span class=\"social-label\">分享</span>\n        \n        ");

            builder.OpenElement(5, "div");
            builder.AddAttribute(6, "class", "fb-share-button");
            builder.AddAttribute(7, "data-href", Url);
            builder.AddAttribute(8, "data-layout", "button");
            builder.AddAttribute(9, "data-size", "small");

            builder.OpenElement(10, "a");
            builder.AddAttribute(11, "class", "social-icon");
            builder.AddAttribute(12, "title", "Facebook");
            builder.AddAttribute(13, "target", "_blank");
            builder.AddAttribute(14, "href", $"https://www.facebook.com/sharer/sharer.php?u={Url}");
            builder.AddMarkupContent(15, "<i class=\"icon-facebook-f\"></i>");
            builder.CloseElement();

            builder.CloseElement();
            builder.CloseElement();
        }

        private void RenderDescription(RenderTreeBuilder builder)
        {
            if (!string.IsNullOrEmpty(data.ProductDesc))
            {
                builder.OpenElement(25, "div");
                builder.AddAttribute(26, "class", "note");
                builder.OpenElement(27, "p");
                // The MarkupString cast makes Blazor insert ProductDesc as raw HTML rather than
                // encoded text, so any tags in the description are rendered as markup.
                builder.AddContent(28, (MarkupString)(data.ProductDesc));
                builder.CloseElement();
                builder.CloseElement();
            }

            builder.OpenElement(29, "div");
            builder.AddAttribute(30, "class", "desc");
            // The SALE and NEW labels are independent, so a product can show both, one or neither
            // inside an empty desc div.
            if (data.IsOnSale)
            {
                builder.AddMarkupContent(31, "<span class=\"product-label label-sale\">SALE</span>");
            }
            if (data.IsNew)
            {
                builder.AddMarkupContent(32, "<span class=\"product-label label-new\">NEW</span>");
            }
            builder.CloseElement();
            builder.AddMarkupContent(33, "\n\n            \n            ");

            builder.OpenElement(34, "div");
            builder.AddAttribute(35, "class", "num");
            builder.OpenElement(36, "span");
            builder.AddContent(37, data.ProductNo);
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(38, "\n\n            \n\n            \n            ");
        }

        /// <summary>
        /// Shows the selected variant's suggested price first and its standard price second under
        /// the og-price class. Both are formatted with F0, so they appear with no decimal places,
        /// for example 1299.00 is shown as "1299".
        /// </summary>
        private void RenderPrice(RenderTreeBuilder builder)
        {
            builder.OpenElement(39, "div");
            builder.AddAttribute(40, "class", "product-price");

            builder.OpenElement(41, "span");
            builder.AddContent(42, "$");
            builder.AddContent(43, SugesstPrice.ToString("F0"));
            builder.CloseElement();
            builder.AddMarkupContent(44, "\n                ");

            builder.OpenElement(45, "span");
            builder.AddAttribute(46, "class", "og-price");
            builder.AddContent(47, "$");
            builder.AddContent(48, StandardPrice.ToString("F0"));
            builder.CloseElement();

            builder.CloseElement();
        }

        private void RenderColors(RenderTreeBuilder builder)
        {
            builder.OpenElement(49, "div");
            builder.AddAttribute(50, "class", "colorful");

            builder.OpenElement(51, "label");
            builder.AddMarkupContent(52, "顏色 - ");
            // SelectColorString holds the description of the selected colour. OnInitialized, the
            // dot click handler and ReFreshData keep it in step with SeletedColor.
            builder.AddContent(53, SelectColorString);
            builder.CloseElement();
            builder.AddMarkupContent(54, "\n                    ");

            builder.OpenElement(55, "div");
            builder.AddAttribute(56, "class", "product-nav product-nav-dots");
            // Groups every detail by the pair of CSS colour and description and draws one dot per
            // distinct pair. Anonymous types compare by value, so details red/S, red/M and blue/S
            // give two dots, red and blue.
            foreach (var item in subProductDetails1.GroupBy(x => new { x.CSSColor, x.ColorDesc }).Select(e => new { e.Key.CSSColor, e.Key.ColorDesc }))
            {
                builder.OpenElement(57, "a");
                // The dot matching SeletedColor gets the active class. The others get an empty
                // class attribute.
                builder.AddAttribute(58, "class", item.CSSColor == SeletedColor ? "active" : "");
                builder.AddAttribute(59, "style", $"background: {item.CSSColor};");
                // The handler sets the colour fields first and then calls ChooseDetailColor, which
                // rebuilds the size list and selected variant. Because `this` is the receiver, the
                // component re-renders after the handler returns.
                builder.AddAttribute(60, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => { SeletedColor = item.CSSColor; SelectColorString = item.ColorDesc; ChooseDetailColor(item.CSSColor); }));
                builder.AddAttribute(61, "title", item.ColorDesc);
                builder.CloseElement();
            }
            builder.CloseElement();

            builder.CloseElement();
        }

        private void RenderSizes(RenderTreeBuilder builder)
        {
            builder.OpenElement(62, "div");
            builder.AddAttribute(63, "class", "details-filter-row details-row-size");
            builder.OpenElement(64, "div");
            builder.AddAttribute(65, "class", "product-size");
            builder.OpenElement(66, "ul");

            // Only the chosen colour's sizes are listed, from the first detail's colour on.
            foreach (var item in subProductDetails2.GroupBy(x => x.Size).Select(e => e.Key))
            {
                // In-stock sizes get a click handler. Sizes whose first matching detail has CanBuy
                // false render under the inventory class with no onclick, so they cannot be
                // selected.
                if (IsStillStock(item))
                {
                    // Only the currently selected size gets the active class. Otherwise the two
                    // in-stock branches are identical.
                    if (SelectedSize == item)
                    {
                        builder.OpenElement(67, "li");
                        builder.AddAttribute(68, "class", "active");
                        builder.OpenElement(69, "a");
                        // Each foreach iteration has its own item variable, so each handler
                        // captures its own size rather than the last one in the loop.
                        builder.AddAttribute(70, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => { SelectedSize = item; ChooseSize(item); }));
                        builder.AddAttribute(71, "title", item);
                        builder.AddContent(72, item);
                        builder.CloseElement();
                        builder.CloseElement();
                    }
                    else
                    {
                        builder.OpenElement(73, "li");
                        builder.OpenElement(74, "a");
                        builder.AddAttribute(75, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => { SelectedSize = item; ChooseSize(item); }));
                        builder.AddAttribute(76, "title", item);
                        builder.AddContent(77, item);
                        builder.CloseElement();
                        builder.CloseElement();
                    }
                }
                else
                {
                    builder.OpenElement(78, "li");
                    builder.AddAttribute(79, "class", "inventory");
                    builder.OpenElement(80, "a");
                    builder.AddAttribute(81, "title", item);
                    builder.AddContent(82, item);
                    builder.CloseElement();
                    builder.CloseElement();
                }
            }

            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
        }

        private void RenderCartActions(RenderTreeBuilder builder)
        {
            builder.OpenElement(83, "div");
            builder.AddAttribute(84, "class", "product-details-action");

            builder.OpenElement(85, "div");
            builder.AddAttribute(86, "class", "details-action-col");
            // The quantity input is bound to QTY by hand, as @bind-value would compile.
            builder.AddMarkupContent(87, "<label for=\"qty\">數量</label>\n                    ");
            builder.OpenElement(88, "div");
            builder.AddAttribute(89, "class", "product-details-quantity");
            builder.OpenElement(90, "input");
            builder.AddAttribute(91, "type", "number");
            builder.AddAttribute(92, "id", "qty");
            builder.AddAttribute(93, "class", "form-control");
            // min, max and step only constrain the browser's number control. The binder below
            // writes whatever decimal it parses into QTY.
            builder.AddAttribute(94, "min", "1");
            builder.AddAttribute(95, "max", "10");
            builder.AddAttribute(96, "step", "1");
            builder.AddAttribute(97, "data-decimals", "0");
            builder.AddAttribute(98, "required");
            // The value is formatted and parsed with the invariant culture, so a decimal point is
            // expected whatever the user's locale.
            builder.AddAttribute(99, "value", BindConverter.FormatValue(QTY, CultureInfo.InvariantCulture));
            builder.AddAttribute(100, "onchange", EventCallback.Factory.CreateBinder(this, (decimal value) => QTY = value, QTY, CultureInfo.InvariantCulture));
            // Marks value as changed by the browser, so Blazor keeps its copy of the attribute in
            // sync after onchange and does not overwrite what the user typed.
            builder.SetUpdatesAttributeName("value");
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(101, "\n                ");

            builder.OpenComponent<AddFav>(102);
            // AddFav receives only the product. AddCart and DirectBuy below also receive the
            // current QTY on every render.
            builder.AddAttribute(103, "data", data);
            builder.CloseComponent();

            builder.CloseElement();

            builder.OpenElement(104, "div");
            builder.AddAttribute(105, "class", "details-filter-row-btn");
            builder.OpenElement(106, "div");
            builder.AddAttribute(107, "class", "details-action-wrapper");

            builder.OpenComponent<AddCart>(108);
            builder.AddAttribute(109, "data", data);
            builder.AddAttribute(110, "Qty", QTY);
            builder.CloseComponent();
            builder.AddMarkupContent(111, "\n                    ");

            builder.OpenComponent<DirectBuy>(112);
            builder.AddAttribute(113, "data", data);
            builder.AddAttribute(114, "Qty", QTY);
            builder.CloseComponent();

            builder.CloseElement();
            builder.CloseElement();
        }

        private void RenderTags(RenderTreeBuilder builder)
        {
            builder.OpenElement(115, "div");
            builder.AddAttribute(116, "class", "product-details-footer details-footer-col");
            builder.OpenElement(117, "div");
            builder.AddAttribute(118, "class", "product-cat");
            foreach (string item in data.Tags)
            {
                builder.OpenElement(119, "a");
                // forceLoad true makes the browser load the tag search page as a full request
                // instead of navigating inside the running app. The tag is appended to the path
                // unencoded.
                builder.AddAttribute(120, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => { _navigation.NavigateTo($"/public/products/searchtag/{item}", true); }));
                builder.AddContent(121, "#");
                builder.AddContent(122, item);
                builder.CloseElement();
            }
            builder.CloseElement();
            builder.CloseElement();
        }

        [Inject]
        private IJSRuntime _jsRuntime { set; get; }
        [Inject]
        private ProductImageState _productImageState { set; get; }
        [Inject]
        private SettingService _settingService { set; get; }
        [Inject] private NavigationManager _navigation { get; set; }
        [Parameter]
        public BrabeTia.Models.Products.Product data { get; set; } = new BrabeTia.Models.Products.Product();
        protected string ExtName = "";
        protected string SelectColorString { get; set; } = "";
        protected string SeletedColor { set; get; } = "";
        /// <summary>
        /// The selection state holds CSS colour and size strings, not keys. ChooseDetailColor and
        /// ChooseSize use them to find the matching ProductDetail.
        /// </summary>
        protected string SelectedSize { set; get; } = "";
        /// <summary>
        /// Starts at 1, the input's minimum, and is passed as Qty to the cart and buy components.
        /// </summary>
        protected decimal QTY { set; get; } = 1;
        protected List<ProductDetail> subProductDetails1 { set; get; } = new List<ProductDetail>();
        protected List<ProductDetail> subProductDetails2 { set; get; } = new List<ProductDetail>();
        protected string Url { set; get; } = "";
        protected string test = "<button>test</button>";
        /// <summary>
        /// Displayed prices come from the selected variant when there is one, otherwise from the
        /// product itself.
        /// </summary>
        public decimal SugesstPrice { set; get; }
        public decimal StandardPrice { set; get; }
        [Inject] private BrabeTiaContext _context { set; get; }
        protected Guid? detailId { set; get; }
        /// <summary>
        /// The selected variant. It stays null when the product has no details, and ReFreshData
        /// then leaves the displayed fields unchanged.
        /// </summary>
        protected ProductDetail productDetail { set; get; }

        protected override void OnInitialized()
        {
            // subProductDetails1 keeps every detail for the colour dots; subProductDetails2 holds
            // the chosen colour's details, which ChooseDetailColor and ChooseSize swap for a new
            // filtered list.
            subProductDetails1 = data.ProductDetails;
            subProductDetails2 = data.ProductDetails;

            // The first detail is the default selection, so its colour decides which sizes are
            // listed initially.
            productDetail = data.ProductDetails.FirstOrDefault();
            if (productDetail != null)
            {
                subProductDetails2 = data.ProductDetails.Where(e => e.CSSColor == productDetail.CSSColor).ToList();
                SugesstPrice = productDetail.SugesstPrice;
                StandardPrice = productDetail.StandardPrice;
                SelectColorString = productDetail.ColorDesc;
                SeletedColor = productDetail.CSSColor;
                SelectedSize = productDetail.Size;
                // Records the default variant's key on the product so components given data see a
                // selected variant from the first render.
                data.ProductDetailKey = productDetail.ProductDetailKey;
            }
            else
            {
                SugesstPrice = data.SugesstPrice;
                StandardPrice = data.StandardPrice;
                // With no variants, the key is set to 0 and the product's own prices are shown.
                data.ProductDetailKey = 0;
            }
            StateHasChanged();

            // The domain setting is joined to the relative path with no separator, so it must end
            // with a slash for the share URL to be well formed.
            Url = _settingService.GetSetting().domain + $"public/product/{data.ProductKey}";
            base.OnInitialized();
        }

        /// <summary>
        /// Color comes from a rendered dot and so from data.ProductDetails. The filtered list is
        /// therefore non-empty and First() has an element.
        /// </summary>
        protected void ChooseDetailColor(string Color)
        {
            subProductDetails2 = data.ProductDetails.Where(e => e.CSSColor == Color).ToList();
            // Keeps the current size when the new colour offers it. Otherwise it falls back to the
            // colour's first size. For example, with M selected, switching to a colour offering
            // only S and L selects S.
            if (string.IsNullOrEmpty(SelectedSize))
            {
                SelectedSize = subProductDetails2.First().Size;
            }
            else if (subProductDetails2.Where(e => e.Size == SelectedSize).FirstOrDefault() == null)
            {
                SelectedSize = subProductDetails2.First().Size;
            }

            productDetail = subProductDetails2.Where(e => e.Size == SelectedSize).FirstOrDefault();
            data.ProductDetailKey = productDetail.ProductDetailKey;

            // The image is pushed to the shared image state only when a non-empty path exists, so
            // a variant without its own image leaves the current image shown.
            ProductImage image = GetImage(data.ProductDetailKey);
            if (image != null && !string.IsNullOrEmpty(image.LoadPath))
            {
                _productImageState.SetPath(image.LoadPath, image.Alt);
            }
            ReFreshData();
        }

        /// <summary>
        /// Looks the variant up in the database context by selected colour, size and product key,
        /// unlike ChooseDetailColor, which searches the in-memory details.
        /// </summary>
        protected void ChooseSize(string Size)
        {
            productDetail = _context.ProductDetail.Where(e => e.CSSColor == SeletedColor && e.Size == Size && e.ProductKey == data.ProductKey).FirstOrDefault();
            // Rebuilds the size list for the selected colour so the size row stays the same after
            // the click.
            subProductDetails2 = data.ProductDetails.Where(e => e.CSSColor == SeletedColor).ToList();

            data.ProductDetailKey = productDetail.ProductDetailKey;
            ProductImage image = GetImage(data.ProductDetailKey);
            if (image != null && !string.IsNullOrEmpty(image.LoadPath))
            {
                _productImageState.SetPath(image.LoadPath, image.Alt);
            }
            ReFreshData();
        }

        /// <summary>
        /// Copies the selected variant's prices, colour, size and key into the fields the render
        /// helpers read, then asks for a re-render. Without a selected variant, only the re-render
        /// happens.
        /// </summary>
        protected void ReFreshData()
        {
            if (productDetail != null)
            {
                SugesstPrice = productDetail.SugesstPrice;
                StandardPrice = productDetail.StandardPrice;
                SelectColorString = productDetail.ColorDesc;
                SeletedColor = productDetail.CSSColor;
                SelectedSize = productDetail.Size;
                data.ProductDetailKey = productDetail.ProductDetailKey;
            }

            StateHasChanged();
        }

        /// <summary>
        /// Size comes from grouping subProductDetails2 in RenderSizes, so First() finds a match.
        /// The first detail of that size decides whether it is buyable.
        /// </summary>
        protected bool IsStillStock(string size)
        {
            var temp = subProductDetails2.Where(e => e.Size == size).First();
            return temp.CanBuy;
        }
    }
}
