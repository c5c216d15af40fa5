/*
 * Renders the public product listing page as a hand-built Blazor render tree: a page title and
 * encoded meta tags in the head, a header and page header, an optional breadcrumb bar, a product
 * column beside a category aside on the left or right, and a footer. The listing state (data,
 * Pagers, PageIndex, PageRow, SortType, ListType, productClass, tagname and the settings) comes
 * from ProductListBase. This class reads that state and wires UI events back to it. Each helper
 * wraps its output in a region, so it can number its frames from zero without clashing with the
 * caller's sequence numbers. The toolbox row appears twice, above and below the products, and both
 * copies use the same sort and list-type helpers.
 */
using System;
using System.Net;
using BrabeTia.Public.Shared;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace BrabeTia.Public.PublicApp.Products
{
    /// <summary>
    /// Both routes render this page. The second needs an integer ProductClassKey and a tagname
    /// segment, which is the form AddBreadcrumbItem navigates to; a non-integer key does not match
    /// it.
    /// </summary>
    [Layout(typeof(PublicLayout))]
    [Route("/public/products/")]
    [Route("/public/products/{ProductClassKey:int}/{tagname}")]
    public class ProductList : ProductListBase
    {
        /// <summary>
        /// Raw HTML for the first breadcrumb, linking to the site root; target _self keeps the link
        /// in the same tab.
        /// </summary>
        private const string HomeBreadcrumb = "<li class='breadcrumb-item'><a target=\"_self\" href='/'>首頁</a></li>";

        /// <summary>
        /// Icon shown on the toggle while the grid view is active: four 8×8 squares in a 2×2 layout
        /// with 2px gaps, filling an 18×18 box.
        /// </summary>
        private const string GridIcon =
            "<svg width=\"18\" height=\"18\"><rect x=\"0\" y=\"0\" width=\"8\" height=\"8\"></rect>\n" +
            "<rect x=\"10\" y=\"0\" width=\"8\" height=\"8\"></rect>\n" +
            "<rect x=\"0\" y=\"10\" width=\"8\" height=\"8\"></rect>\n" +
            "<rect x=\"10\" y=\"10\" width=\"8\" height=\"8\"></rect></svg>";

        /// <summary>
        /// Icon shown while the list view is active: eight 6×6 squares in two rows of four with 2px
        /// gaps, filling a 30×14 box.
        /// </summary>
        private const string ListIcon =
            "<svg width=\"30\" height=\"14\"><rect x=\"0\" y=\"0\" width=\"6\" height=\"6\"></rect>\n" +
            "<rect x=\"8\" y=\"0\" width=\"6\" height=\"6\"></rect>\n" +
            "<rect x=\"16\" y=\"0\" width=\"6\" height=\"6\"></rect>\n" +
            "<rect x=\"24\" y=\"0\" width=\"6\" height=\"6\"></rect>\n" +
            "<rect x=\"0\" y=\"8\" width=\"6\" height=\"6\"></rect>\n" +
            "<rect x=\"8\" y=\"8\" width=\"6\" height=\"6\"></rect>\n" +
            "<rect x=\"16\" y=\"8\" width=\"6\" height=\"6\"></rect>\n" +
            "<rect x=\"24\" y=\"8\" width=\"6\" height=\"6\"></rect></svg>";

        /// <summary>
        /// Sequence numbers are fixed literals so the diff can match frames between renders. Each
        /// helper call takes one number and restarts from zero inside its own region.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            //產品列表Title
            builder.OpenComponent<PageTitle>(0);
            // AddContent with a string emits text, so Title is escaped rather than parsed as
            // markup.
            builder.AddAttribute(1, "ChildContent", (RenderFragment)(title => title.AddContent(2, Title)));
            builder.CloseComponent();
            builder.AddMarkupContent(3, "\n");
            builder.OpenComponent<HeadContent>(4);
            // MarkupString inserts the meta tags as raw HTML, which is why MetaTags encodes each
            // value itself.
            builder.AddAttribute(5, "ChildContent", (RenderFragment)(head => head.AddContent(6, new MarkupString(MetaTags()))));
            builder.CloseComponent();
            builder.AddMarkupContent(7, "\n");

            builder.OpenElement(8, "div");
            builder.OpenComponent<Header>(9);
            builder.CloseComponent();
            builder.AddMarkupContent(10, "\n");
            builder.OpenComponent<PageHeader>(11);
            builder.AddAttribute(12, "PageGroupType", 2);
            builder.AddAttribute(13, "BreadCrumbList", BreadCrumbList);
            builder.CloseComponent();
            builder.AddMarkupContent(14, "\n");

            builder.OpenElement(15, "main");
            builder.AddAttribute(16, "class", "main");
            // The breadcrumb bar is rendered only when the product settings enable it.
            if (setting.ProductSetting.EnableNav)
            {
                AddBreadcrumbNav(builder, 17);
            }

            builder.OpenElement(18, "div");
            builder.AddAttribute(19, "class", "page-content");
            builder.OpenElement(20, "div");
            builder.AddAttribute(21, "class", "container-fluid");
            builder.OpenElement(22, "div");
            builder.AddAttribute(23, "class", "row");
            // AsideType picks the aside's side: 0 renders it before the product column, 1 after
            // it, and any other value omits it.
            if (setting.ProductSetting.AsideType == 0)
            {
                AddAside(builder, 24);
            }

            builder.OpenElement(25, "div");
            builder.AddAttribute(26, "class", "col-lg-9 col-xl-8 products");
            // The category header is skipped only when SectionTag is exactly the string "0"; any
            // other value, including null, renders it.
            if (productClass.SectionTag != "0")
            {
                builder.OpenElement(27, "div");
                builder.AddAttribute(28, "class", "edit");
                builder.OpenComponent<ProductClassHeader>(29);
                builder.AddAttribute(30, "productClass", productClass);
                builder.CloseComponent();
                builder.CloseElement();
            }

            builder.OpenElement(31, "div");
            builder.AddAttribute(32, "class", "toolbox");
            builder.OpenElement(33, "div");
            builder.AddAttribute(34, "class", "toolbox-left");
            builder.OpenElement(35, "div");
            builder.AddAttribute(36, "class", "product-title");
            builder.OpenElement(37, "h3");
            // tagname is rendered as escaped text.
            builder.AddContent(38, tagname);
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(39, "\n");
            builder.OpenElement(40, "div");
            builder.AddAttribute(41, "class", "toolbox-right");
            // The top sort tools pass false, so no count option carries the selected attribute
            // here.
            AddSortTools(builder, 42, false);
            // The top toggle sends the new list type through ChangeListType, while the bottom
            // toggle assigns ListType directly.
            AddListTypeToggle(builder, 43, type => ChangeListType(type));
            builder.CloseElement();
            builder.CloseElement();

            AddProducts(builder, 44);

            builder.OpenElement(45, "div");
            builder.AddAttribute(46, "class", "toolbox");
            builder.OpenElement(47, "div");
            builder.AddAttribute(48, "class", "toolbox-right");
            AddPagination(builder, 49);
            builder.AddMarkupContent(50, "\n");
            // The bottom instance passes true, so the 8 option carries the selected attribute.
            AddSortTools(builder, 51, true);
            AddListTypeToggle(builder, 52, type => ListType = type);
            builder.CloseElement();
            builder.CloseElement();

            // Closes the products column before the right-hand aside is added, so the aside
            // becomes a sibling column within the row.
            builder.CloseElement();
            if (setting.ProductSetting.AsideType == 1)
            {
                AddAside(builder, 53);
            }
            // Closes row, container-fluid, page-content and main, in that order.
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();

            builder.AddMarkupContent(54, "\n");
            builder.OpenComponent<Footer>(55);
            builder.CloseComponent();
            // Closes the outer div that wraps header, main and footer.
            builder.CloseElement();
        }

        /// <summary>
        /// Builds all head meta tags as one HTML string. Each value passes through
        /// WebUtility.HtmlEncode, so a double quote becomes &amp;quot; and an angle bracket becomes
        /// an entity, and neither can end the content attribute early. A null value encodes to
        /// null, which interpolates as an empty attribute.
        /// </summary>
        private string MetaTags()
        {
            return
                //產品列表Description
                $"<meta property=\"description\" content=\"{WebUtility.HtmlEncode(Meta)}\">\n" +
                //產品列表Keywords
                $"<meta property=\"keywords\" content=\"{WebUtility.HtmlEncode(Keywords)}\">\n" +
                //產品列表Open Graph Url
                $"<meta property=\"og:url\" content=\"{WebUtility.HtmlEncode(OGURL)}\">\n" +
                //產品列表Open Graph Type
                $"<meta property=\"og:type\" content=\"{WebUtility.HtmlEncode(OGTYPE)}\">\n" +
                //產品列表Open Graph Title
                $"<meta property=\"og:title\" content=\"{WebUtility.HtmlEncode(OGTITLE)}\">\n" +
                //產品列表Open Graph Description
                $"<meta property=\"og:description\" content=\"{WebUtility.HtmlEncode(OGDESC)}\">\n" +
                //產品列表Open Graph Img
                $"<meta property=\"og:image\" content=\"{WebUtility.HtmlEncode(OGIMG)}\">";
        }

        /// <summary>
        /// Always renders the home link. When ProductClassKey is non-zero, it then renders the
        /// parent class if pproductClass is loaded, followed by the current class named by tagname.
        /// With ProductClassKey 0, only the home crumb appears.
        /// </summary>
        private void AddBreadcrumbNav(RenderTreeBuilder builder, int sequence)
        {
            builder.OpenRegion(sequence);
            builder.OpenElement(0, "nav");
            builder.AddAttribute(1, "aria-label", "breadcrumb");
            builder.AddAttribute(2, "class", "breadcrumb-nav mb-2");
            builder.OpenElement(3, "div");
            builder.AddAttribute(4, "class", "container");
            builder.OpenElement(5, "ol");
            builder.AddAttribute(6, "class", "breadcrumb");
            builder.AddMarkupContent(7, HomeBreadcrumb);
            if (ProductClassKey != 0)
            {
                if (pproductClass != null)
                {
                    // The parent and current crumbs use distinct sequences 8 and 9, so a missing
                    // parent does not shift the current crumb's frame identity.
                    AddBreadcrumbItem(builder, 8, pproductClass.ProductClassKey, pproductClass.ProductClassName);
                }
                AddBreadcrumbItem(builder, 9, ProductClassKey, tagname);
            }
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseRegion();
        }

        /// <summary>
        /// Renders one crumb that navigates client-side to the category route. Every crumb gets the
        /// active class and aria-current. The lambda captures key and name from this call, so each
        /// crumb keeps its own target. For key 12 and name "Gift Sets", it navigates to
        /// /public/products/12/Gift+Sets, because WebUtility.UrlEncode turns spaces into plus
        /// signs.
        /// </summary>
        private void AddBreadcrumbItem(RenderTreeBuilder builder, int sequence, int key, string name)
        {
            builder.OpenRegion(sequence);
            builder.OpenElement(0, "li");
            builder.AddAttribute(1, "class", "breadcrumb-item active");
            builder.AddAttribute(2, "aria-current", "page");
            builder.OpenElement(3, "a");
            builder.AddAttribute(4, "target", "_self");
            builder.AddAttribute(5, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () =>
            {
                // forceLoad false keeps navigation inside the Blazor router instead of reloading
                // the whole page.
                _navigation.NavigateTo($"/public/products/{key}/{WebUtility.UrlEncode(name)}", false);
            }));
            builder.AddContent(6, name);
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseRegion();
        }

        /// <summary>
        /// Renders the category sidebar with the current ProductClassKey and the productClasses
        /// list from the base.
        /// </summary>
        private void AddAside(RenderTreeBuilder builder, int sequence)
        {
            builder.OpenRegion(sequence);
            builder.OpenComponent<ProductAside>(0);
            builder.AddAttribute(1, "ProductClassKey", ProductClassKey);
            builder.AddAttribute(2, "productClasses", productClasses);
            builder.CloseComponent();
            builder.CloseRegion();
        }

        private void AddSortTools(RenderTreeBuilder builder, int sequence, bool preselectCount)
        {
            builder.OpenRegion(sequence);
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "toolbox-sort");

            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", "select-count");
            builder.OpenElement(4, "select");
            builder.AddAttribute(5, "name", "count");
            builder.AddAttribute(6, "id", "count");
            builder.AddAttribute(7, "class", "form-control");
            builder.AddAttribute(8, "value", BindConverter.FormatValue(PageRow));
            // Choosing the 16 option sends "16". The binder converts it to 16 and stores it in
            // PageRow, and because the callback targets this component, it then re-renders.
            builder.AddAttribute(9, "onchange", EventCallback.Factory.CreateBinder(this, (int value) => PageRow = value, PageRow));
            builder.SetUpdatesAttributeName("value");
            AddOption(builder, 10, "8", "8筆", preselectCount);
            AddOption(builder, 11, "16", "16筆", false);
            AddOption(builder, 12, "24", "24筆", false);
            builder.CloseElement();
            builder.CloseElement();

            builder.AddMarkupContent(13, "\n");

            builder.OpenElement(14, "div");
            builder.AddAttribute(15, "class", "select-custom");
            builder.OpenElement(16, "select");
            builder.AddAttribute(17, "name", "sort");
            builder.AddAttribute(18, "id", "sort");
            builder.AddAttribute(19, "class", "form-control");
            builder.AddAttribute(20, "value", BindConverter.FormatValue(SortType));
            // Sort codes 1 to 4 follow the option labels below: listing date newest first, oldest
            // first, price low to high, and price high to low.
            builder.AddAttribute(21, "onchange", EventCallback.Factory.CreateBinder(this, (int value) => SortType = value, SortType));
            builder.SetUpdatesAttributeName("value");
            AddOption(builder, 22, "1", "上架日期：由新到舊", false);
            AddOption(builder, 23, "2", "上架日期：由舊到新", false);
            AddOption(builder, 24, "3", "價格：由低到高", false);
            AddOption(builder, 25, "4", "價格：由高到低", false);
            builder.CloseElement();
            builder.CloseElement();

            builder.CloseElement();
            builder.CloseRegion();
        }

        /// <summary>
        /// Renders one option. The label goes in as raw markup, and when selected is true a
        /// valueless selected attribute is added.
        /// </summary>
        private static void AddOption(RenderTreeBuilder builder, int sequence, string value, string text, bool selected)
        {
            builder.OpenRegion(sequence);
            builder.OpenElement(0, "option");
            builder.AddAttribute(1, "value", value);
            if (selected)
            {
                builder.AddAttribute(2, "selected");
            }
            builder.AddMarkupContent(3, text);
            builder.CloseElement();
            builder.CloseRegion();
        }

        /// <summary>
        /// Renders a single anchor whose look follows the current ListType. A value of 0 shows the
        /// grid icon with the active grid-view class and tab-1 ids; any other value shows the list
        /// icon with tab-2 ids. A click passes the other mode to switchTo: from 0 it requests 1,
        /// and from any other value it requests 0.
        /// </summary>
        private void AddListTypeToggle(RenderTreeBuilder builder, int sequence, Action<int> switchTo)
        {
            var grid = ListType == 0;
            builder.OpenRegion(sequence);
            builder.OpenElement(0, "a");
            builder.AddAttribute(1, "class", grid ? "nav-link grid-view active" : "nav-link");
            builder.AddAttribute(2, "id", grid ? "tab-1-tab" : "tab-2-tab");
            builder.AddAttribute(3, "data-toggle", "tab");
            builder.AddAttribute(4, "href", grid ? "#tab-1" : "#tab-2");
            builder.AddAttribute(5, "role", "tab");
            builder.AddAttribute(6, "aria-controls", grid ? "tab-1" : "tab-2");
            builder.AddAttribute(7, "aria-selected", grid ? "true" : "false");
            builder.AddAttribute(8, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => switchTo(grid ? 1 : 0)));
            builder.AddMarkupContent(9, grid ? GridIcon : ListIcon);
            builder.CloseElement();
            builder.CloseRegion();
        }

        /// <summary>
        /// Renders one component per product in data. ListType 0 uses ProductListItem in a 3-col,
        /// tab-3col container; any other value uses ProductListItem2 in a 1-col container. An empty
        /// data sequence leaves the inner row empty.
        /// </summary>
        private void AddProducts(RenderTreeBuilder builder, int sequence)
        {
            var grid = ListType == 0;
            builder.OpenRegion(sequence);
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class");
            builder.AddAttribute(2, "id", grid ? "3-col" : "1-col");
            builder.OpenElement(3, "div");
            builder.AddAttribute(4, "class", grid ? "products-container mb-7 tab-3col" : "products-container mb-7");
            builder.OpenElement(5, "div");
            builder.AddAttribute(6, "class", "row");
            // Frames repeat the same sequence numbers on every iteration. The grid and list
            // branches use different numbers, so their component frames stay distinct when the
            // mode changes.
            foreach (var product in data)
            {
                if (grid)
                {
                    builder.OpenComponent<ProductListItem>(7);
                    builder.AddAttribute(8, "Product", product);
                    builder.CloseComponent();
                }
                else
                {
                    builder.OpenComponent<ProductListItem2>(9);
                    builder.AddAttribute(10, "Product", product);
                    builder.CloseComponent();
                }
            }
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseRegion();
        }

        /// <summary>
        /// Renders previous, numbered and next links. The arrows call PageIndexChange with PREVPAGE
        /// or NEXTPAGE and a page argument of 0. Each numbered link passes SEELCTEDPAGE with its
        /// own Pagers key, and its Value is shown as the label.
        /// </summary>
        private void AddPagination(RenderTreeBuilder builder, int sequence)
        {
            builder.OpenRegion(sequence);
            builder.OpenElement(0, "nav");
            builder.AddAttribute(1, "aria-label", "Page navigation");
            builder.AddAttribute(2, "class", "pd-pagination");
            builder.OpenElement(3, "ul");
            builder.AddAttribute(4, "class", "pagination justify-content-center");

            builder.OpenElement(5, "li");
            builder.AddAttribute(6, "class", "page-item");
            builder.OpenElement(7, "a");
            builder.AddAttribute(8, "class", "page-link page-link-prev");
            builder.AddAttribute(9, "aria-label", "Previous");
            builder.AddAttribute(10, "tabindex", "-1");
            builder.AddAttribute(11, "aria-disabled", "true");
            builder.AddAttribute(12, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => PageIndexChange(PAGERCHANGEMODE.PREVPAGE, 0)));
            builder.AddMarkupContent(13, "<span aria-hidden=\"true\"><i class=\"icon-angle-left\"></i></span>");
            builder.CloseElement();
            builder.CloseElement();

            foreach (var item in Pagers)
            {
                // The entry whose key equals PageIndex gets the active class and aria-current;
                // with PageIndex 3, only the item keyed 3 is marked.
                var active = item.Key == PageIndex;
                builder.OpenElement(14, "li");
                builder.AddAttribute(15, "class", active ? "page-item active" : "page-item");
                if (active)
                {
                    builder.AddAttribute(16, "aria-current", "page");
                }
                builder.OpenElement(17, "a");
                builder.AddAttribute(18, "class", "page-link");
                // The foreach variable is fresh on each iteration, so each closure keeps its own
                // item.Key rather than the last one.
                builder.AddAttribute(19, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => PageIndexChange(PAGERCHANGEMODE.SEELCTEDPAGE, item.Key)));
                builder.AddContent(20, item.Value);
                builder.CloseElement();
                builder.CloseElement();
            }

            builder.OpenElement(21, "li");
            builder.AddAttribute(22, "class", "page-item");
            builder.OpenElement(23, "a");
            builder.AddAttribute(24, "class", "page-link page-link-next");
            builder.AddAttribute(25, "aria-label", "Next");
            builder.AddAttribute(26, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => PageIndexChange(PAGERCHANGEMODE.NEXTPAGE, 0)));
            builder.AddMarkupContent(27, "<span aria-hidden=\"true\"><i class=\"icon-angle-right\"></i></span>");
            builder.CloseElement();
            builder.CloseElement();

            builder.CloseElement();
            builder.CloseElement();
            builder.CloseRegion();
        }
    }
}
