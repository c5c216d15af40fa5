/*
 * Renders the public product detail page, and the routes accept a product key, tag name, detail
 * key and group in growing combinations. The rendered data comes from the ProductsBase base class:
 * the product, its classes, the breadcrumb list, the related products and the shared image state.
 * The tree holds the title and HTML-encoded meta tags, the header, a breadcrumb, an image gallery,
 * a product-info block chosen by Group, the description tabs and a related-products carousel. Two
 * Owl Carousel option strings set how many items each carousel shows at each viewport width.
 */
using BrabeTia.Models.Orders;
using BrabeTia.Models.Products;
using BrabeTia.Models.ViewModel;
using BrabeTia.Models.WebSites;
using BrabeTia.Public.Shared;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using System.Net;
using System.Text.Encodings.Web;

namespace BrabeTia.Public.PublicApp.Products.Product
{
    [Layout(typeof(PublicLayout))]
    [Route("/public/product/")]
    [Route("/public/product/{ProductKey:int}")]
    [Route("/public/product/{ProductKey:int}/{tagname}")]
    [Route("/public/product/{ProductKey:int}/{tagname}/{ProductDetailKey:int}")]
    [Route("/public/product/{ProductKey:int}/{tagname}/{ProductDetailKey:int}/{Group:int}")]

    public class Products : ProductsBase
    {
        /// <summary>
        /// Owl Carousel responsive keys are minimum viewport widths. At 800px, for example, the 768
        /// entry applies and 4 thumbnails show. From 1440px, 6 show and the navigation arrows turn
        /// on.
        /// </summary>
        private const string GalleryOptions =
            "{\"nav\": false, \"dots\": false, \"margin\": 0, \"loop\": false, " +
            "\"responsive\": {\"0\": {\"items\":3}, \"480\": {\"items\":4}, \"768\": {\"items\":4}, " +
            "\"992\": {\"items\":5}, \"1440\": {\"items\":6, \"nav\": true, \"dots\": false}}}";

        /// <summary>
        /// The related carousel uses a 20px gap between items. At 1000px the 992 entry applies and
        /// 4 products show; the arrows appear from 1200px.
        /// </summary>
        private const string RelatedOptions =
            "{\"nav\": false, \"dots\": false, \"margin\": 20, \"loop\": false, " +
            "\"responsive\": {\"0\": {\"items\":1}, \"480\": {\"items\":2}, \"768\": {\"items\":3}, " +
            "\"992\": {\"items\":4}, \"1200\": {\"items\":4, \"nav\": true, \"dots\": false}}}";

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<PageTitle>(0);
            // Title is added as plain content, so Blazor encodes it as text.
            builder.AddAttribute(1, "ChildContent", (RenderFragment)(title => title.AddContent(2, Title)));
            builder.CloseComponent();
            builder.AddMarkupContent(3, "\n");

            builder.OpenComponent<HeadContent>(4);
            // Each value is HTML-encoded before it goes into the raw markup, so quotes or angle
            // brackets in it cannot break out of the content attribute.
            builder.AddAttribute(5, "ChildContent", (RenderFragment)(head => head.AddContent(6, new MarkupString(
                $"\n    <meta property=\"description\" content=\"{WebUtility.HtmlEncode(Meta)}\">" +
                $"\n    <meta property=\"keywords\" content=\"{WebUtility.HtmlEncode(Keywords)}\">" +
                $"\n    <meta property=\"og:url\" content=\"{WebUtility.HtmlEncode(OGURL)}\">" +
                $"\n    <meta property=\"og:type\" content=\"{WebUtility.HtmlEncode(OGTYPE)}\">" +
                $"\n    <meta property=\"og:title\" content=\"{WebUtility.HtmlEncode(OGTITLE)}\">" +
                $"\n    <meta property=\"og:description\" content=\"{WebUtility.HtmlEncode(OGDESC)}\">" +
                $"\n    <meta property=\"og:image\" content=\"{WebUtility.HtmlEncode(OGIMG)}\">"))));
            builder.CloseComponent();
            builder.AddMarkupContent(7, "\n\n\n");

            builder.OpenElement(8, "div");
            builder.OpenComponent<Header>(9);
            builder.CloseComponent();
            builder.AddMarkupContent(10, "\n    ");

            builder.OpenComponent<PageHeader>(11);
            builder.AddAttribute(12, "PageGroupType", 2);
            builder.AddAttribute(13, "BreadCrumbList", BreadCrumbList);
            builder.CloseComponent();
            builder.AddMarkupContent(14, "\n    ");

            builder.OpenElement(15, "main");
            builder.AddAttribute(16, "class", "main");

            // breadcrumb
            builder.OpenElement(17, "nav");
            builder.AddAttribute(18, "aria-label", "breadcrumb");
            builder.AddAttribute(19, "class", "breadcrumb-nav border-0 mb-0");
            builder.OpenElement(20, "div");
            builder.AddAttribute(21, "class", "container d-flex align-items-center");
            builder.OpenElement(22, "ol");
            builder.AddAttribute(23, "class", "breadcrumb");
            builder.AddMarkupContent(24, "<li class=\"breadcrumb-item\"><a href=\"/\">首頁</a></li>");
            // The parent class crumb appears only when pproductClass is set. Clicking it fully
            // reloads the listing URL built from its key and name.
            if (pproductClass != null)
            {
                builder.OpenElement(25, "li");
                builder.AddAttribute(26, "class", "breadcrumb-item");
                builder.OpenElement(27, "a");
                builder.AddAttribute(28, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () =>
                    _navigation.NavigateTo($"/public/products/{pproductClass.ProductClassKey}/{pproductClass.ProductClassName}", true)));
                builder.AddContent(29, pproductClass.ProductClassName);
                builder.CloseElement();
                builder.CloseElement();
            }
            // The current class is shown as the active crumb, with no link.
            if (productClass != null)
            {
                builder.OpenElement(30, "li");
                builder.AddAttribute(31, "class", "breadcrumb-item active");
                builder.AddAttribute(32, "aria-current", "page");
                builder.AddContent(33, productClass.ProductClassName);
                builder.CloseElement();
            }
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(34, "\n        ");

            builder.OpenElement(35, "div");
            builder.AddAttribute(36, "class", "page-content mt-3");
            builder.OpenElement(37, "div");
            builder.AddAttribute(38, "class", "container");
            builder.OpenElement(39, "div");
            builder.AddAttribute(40, "class", "row");
            builder.OpenElement(41, "div");
            builder.AddAttribute(42, "class", "col-lg-12 products");

            builder.OpenElement(43, "div");
            builder.AddAttribute(44, "class", "product-details-top");
            builder.OpenElement(45, "div");
            builder.AddAttribute(46, "class", "row");

            // image gallery
            builder.OpenElement(47, "div");
            builder.AddAttribute(48, "class", "col-md-7");
            builder.OpenElement(49, "div");
            builder.AddAttribute(50, "class", "product-gallery");
            builder.OpenElement(51, "figure");
            builder.AddAttribute(52, "class", "product-main-image");
            builder.OpenElement(53, "img");
            builder.AddAttribute(54, "id", "product-zoom");
            // The main image comes from _productImageState at render time, not from data.Images,
            // so whatever last set that state decides the picture and its zoom source.
            builder.AddAttribute(55, "src", _productImageState.ImgString);
            builder.AddAttribute(56, "data-zoom-image", _productImageState.ImgString);
            builder.AddAttribute(57, "alt", _productImageState.ImgAlt);
            builder.CloseElement();
            builder.AddMarkupContent(58, "\n    <a href=\"#\" id=\"btn-product-gallery\" class=\"btn-product-gallery\"></a>");
            builder.CloseElement();
            builder.AddMarkupContent(59, "\n    ");
            builder.OpenElement(60, "div");
            builder.AddAttribute(61, "id", "product-zoom-gallery");
            builder.AddAttribute(62, "class", "product-image-gallery owl-carousel owl-simple");
            builder.AddAttribute(63, "data-toggle", "owl");
            builder.AddAttribute(64, "data-owl-options", GalleryOptions);
            // Each image becomes one carousel thumbnail, in the order data.Images yields them.
            foreach (var image in data.Images)
            {
                builder.OpenComponent<OWLProductImgItem>(65);
                builder.AddAttribute(66, "imagedata", image);
                builder.CloseComponent();
            }
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();

            // product info
            if (Group == 0)
            {
                builder.OpenComponent<ProductData>(67);
                builder.AddAttribute(68, "data", data);
                builder.CloseComponent();
            }
            else
            {
                builder.OpenComponent<ProductCombineData>(69);
                builder.AddAttribute(70, "data", data);
                builder.CloseComponent();
            }
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(71, "\n\n    ");

            // ProductTab builds its tabs from this product only once, when it initializes.
            builder.OpenComponent<ProductTab>(72);
            builder.AddAttribute(73, "data", data);
            builder.CloseComponent();
            builder.AddMarkupContent(74, "\n\n    ");

            // related products
            builder.AddMarkupContent(75, "<h2 class=\"title mb-2\">猜你也喜歡</h2>\n    ");
            builder.OpenElement(76, "div");
            builder.AddAttribute(77, "class", "owl-carousel owl-simple carousel-equal-height carousel-with-shadow");
            builder.AddAttribute(78, "data-toggle", "owl");
            builder.AddAttribute(79, "data-owl-options", RelatedOptions);
            // Each related product becomes one carousel item; an empty relatedata leaves only the
            // heading and an empty carousel.
            foreach (var related in relatedata)
            {
                builder.OpenComponent<OWLProductItem>(80);
                builder.AddAttribute(81, "data", related);
                builder.CloseComponent();
            }
            builder.CloseElement();

            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(82, "\n\n\n\n\n    ");

            builder.OpenComponent<Footer>(83);
            builder.CloseComponent();
            builder.CloseElement();
        }
    }
}
