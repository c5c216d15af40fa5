/*
 * Shows the order-complete page for members once checkout ends. The route requires the Member
 * role. The page title and meta tags are filled from base class properties in the same way as the
 * other cart pages. Inside the authorized view, the page shows the breadcrumb and the step bar at
 * its last step. It then renders the finish-order content from the settings service as raw HTML,
 * followed by two buttons: one returns to the product list and one opens the member's order
 * history.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using BrabeTia.Public.Shared;
using BrabeTia.Models.WebSites;
using System.Net;
using BrabeTia.Models.Orders;

using Microsoft.AspNetCore.Components.Authorization;

namespace BrabeTia.Public.PublicApp.Cart;

/// <summary>
/// The Authorize attribute restricts this route to users in the Member role, unlike the check page,
/// which allows anonymous access.
/// </summary>
[Route("/public/cart/finish/")]
[Authorize(Roles = "Member")]
[Layout(typeof(PublicLayout))]
public class Finish : FinishBase
{
    protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
    {
    __builder.OpenComponent<Microsoft.AspNetCore.Components.Web.PageTitle>(0);
    __builder.AddAttribute(1, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder2) => {
        // Casting Title to MarkupString inserts it as raw markup rather than encoded text.
        __builder2.AddContent(2, (Microsoft.AspNetCore.Components.MarkupString)Title);
        }
        ));
    __builder.CloseComponent();
    __builder.AddMarkupContent(3, "\n    ");
    __builder.OpenComponent<Microsoft.AspNetCore.Components.Web.HeadContent>(4);
    __builder.AddAttribute(5, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder2) => {
 // The meta tag values are interpolated into one string and emitted as raw markup without
 // encoding.
 __builder2.AddContent(6, (Microsoft.AspNetCore.Components.MarkupString)(
$@"
    <meta property=""description"" content=""{Meta}"">
    <meta property=""keywords"" content=""{Keywords}"">
    <meta property=""og:url"" content=""{OGURL}"">
    <meta property=""og:type"" content=""{OGTYPE}"">
    <meta property=""og:title"" content=""{OGTITLE}"">
    <meta property=""og:description"" content=""{OGDESC}"">
    <meta property=""og:image"" content=""{OGIMG}"">"));
        }
        ));
    __builder.CloseComponent();
    __builder.AddMarkupContent(7, "\n\n\n");
    __builder.OpenElement(8, "div");
    __builder.OpenComponent<BrabeTia.Public.PublicApp.Header>(9);
    __builder.CloseComponent();
    __builder.AddMarkupContent(10, "\n\n    ");
    __builder.OpenElement(11, "main");
    __builder.AddAttribute(12, "class", "main");
    // Only the Authorized fragment is supplied. When the user is not authorized, AuthorizeView
    // renders nothing inside main.
    __builder.OpenComponent<Microsoft.AspNetCore.Components.Authorization.AuthorizeView>(13);
    __builder.AddAttribute(14, "Authorized", (Microsoft.AspNetCore.Components.RenderFragment<Microsoft.AspNetCore.Components.Authorization.AuthenticationState>)((context) => (__builder2) => {
        __builder2.OpenComponent<BrabeTia.Public.PublicApp.Breadcrumb>(15);
        __builder2.AddAttribute(16, "Datas", 
                         viewBreadcrumbs
        );
        __builder2.CloseComponent();
        __builder2.AddMarkupContent(17, "\n                ");
        __builder2.OpenElement(18, "div");
        __builder2.AddAttribute(19, "class", "page-content");
        __builder2.OpenElement(20, "div");
        __builder2.AddAttribute(21, "class", "cart");
        __builder2.OpenElement(22, "div");
        __builder2.AddAttribute(23, "class", "container");
                                // When IsAuth is true, ActiveStep "finish" gives the first two
                                // steps "finished active" and the last step "active". The else
                                // branch leaves all steps unmarked.
                                if (_userService.IsAuth())
                                {
        __builder2.OpenComponent<BrabeTia.Public.PublicApp.Cart.CartNav>(24);
        __builder2.AddAttribute(25, "ActiveStep", "finish");
        __builder2.CloseComponent();
                                }
                                else
                                {
        __builder2.OpenComponent<BrabeTia.Public.PublicApp.Cart.CartNav>(26);
        __builder2.AddAttribute(27, "ActiveStep", "");
        __builder2.CloseComponent();
                                }

        __builder2.OpenElement(28, "div");
        __builder2.AddAttribute(29, "class", "row");
        __builder2.OpenElement(30, "div");
        __builder2.AddAttribute(31, "class", "col-lg-12 finish");
        // FinishOrderContent is fetched from the settings service on every render and inserted as
        // raw HTML through the MarkupString cast.
        __builder2.AddContent(32, 
                                  (MarkupString)_settingService.GetContentSettings().FinishOrderContent
        );
        __builder2.AddMarkupContent(33, "\n                                    ");
        __builder2.OpenElement(34, "div");
        __builder2.AddAttribute(35, "class", "btn-process");
        __builder2.OpenElement(36, "button");
        __builder2.AddAttribute(37, "class", "btn prev");
        // The handler is created with this component as its receiver, so the component re-renders
        // after the click. Passing false for forceLoad keeps the navigation inside the running app
        // rather than reloading the page.
        __builder2.AddAttribute(38, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, 
                                                                            () => {_navigation.NavigateTo("/Public/products/", false);}
        ));
        __builder2.AddMarkupContent(39, "<span>回產品列表</span>");
        __builder2.CloseElement();
        __builder2.AddMarkupContent(40, "\n                                        ");
        __builder2.OpenElement(41, "button");
        __builder2.AddAttribute(42, "class", "btn finished");
        // This button opens the member order list, again navigating within the app without a
        // forced reload.
        __builder2.AddAttribute(43, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, 
                                                                                   () => {_navigation.NavigateTo("/Public/Member/orders", false);}
        ));
        __builder2.AddMarkupContent(44, "<i class=\"icon-search\"></i>");
        __builder2.AddMarkupContent(45, "<span>訂單查詢</span>");
        __builder2.CloseElement();
        // These closes end, in order, the btn-process div, the column, the row, the container, the
        // cart div and the page-content div.
        __builder2.CloseElement();
        __builder2.CloseElement();
        __builder2.CloseElement();
        __builder2.CloseElement();
        __builder2.CloseElement();
        __builder2.CloseElement();
    }
    )
    );
    // This closes the AuthorizeView and then the main element, before the Footer is added as a
    // sibling inside the outer div.
    __builder.CloseComponent();
    __builder.CloseElement();
    __builder.AddMarkupContent(46, "\n\n    ");
    __builder.OpenComponent<BrabeTia.Public.PublicApp.Footer>(47);
    __builder.CloseComponent();
    __builder.CloseElement();
}
}
