/*
 * Serves the first checkout page, where the shopper reviews the cart. The page title and the
 * description, keywords and Open Graph meta tags come from properties of the base class. The page
 * body sits between the shared Header and Footer. Inside an AuthorizeView, an authenticated user
 * sees the breadcrumb, the step bar and an editable cart list built from the base class's
 * shopCars. An unauthenticated user gets the member-login redirect component instead.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using BrabeTia.Public.Shared;

namespace BrabeTia.Public.PublicApp.Cart;

/// <summary>
/// AllowAnonymous lets the route load without a login. Access to the cart content is decided later
/// by the AuthorizeView.
/// </summary>
[Route("/public/cart/check")]
[AllowAnonymous]
[Layout(typeof(PublicLayout))]
public class Check : CheckBase
{
    protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
    {
    __builder.OpenComponent<Microsoft.AspNetCore.Components.Web.PageTitle>(0);
    __builder.AddAttribute(1, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder2) => {
        // Casting Title to MarkupString inserts it as raw markup rather than as encoded text.
        __builder2.AddContent(2, (Microsoft.AspNetCore.Components.MarkupString)Title);
        }
        ));
    __builder.CloseComponent();
    __builder.AddMarkupContent(3, "\n");
    __builder.OpenComponent<Microsoft.AspNetCore.Components.Web.HeadContent>(4);
    __builder.AddAttribute(5, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder2) => {
 // All seven meta tags are built as one interpolated string and emitted as raw markup, with the
 // property values placed inside the attribute quotes as they are.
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
    __builder.AddMarkupContent(10, "\n    ");
    __builder.OpenElement(11, "main");
    __builder.AddAttribute(12, "class", "main");
    // AuthorizeView renders the Authorized or the NotAuthorized fragment depending on the current
    // authentication state.
    __builder.OpenComponent<Microsoft.AspNetCore.Components.Authorization.AuthorizeView>(13);
    __builder.AddAttribute(14, "Authorized", (Microsoft.AspNetCore.Components.RenderFragment<Microsoft.AspNetCore.Components.Authorization.AuthenticationState>)((context) => (__builder2) => {
        __builder2.OpenComponent<BrabeTia.Public.PublicApp.Breadcrumb>(15);
        __builder2.AddAttribute(16, "Datas", 
                         viewBreadcrumbs
        );
        __builder2.CloseComponent();
        __builder2.AddMarkupContent(17, "\n\n                ");
        __builder2.OpenElement(18, "div");
        __builder2.AddAttribute(19, "class", "page-content");
        __builder2.OpenElement(20, "div");
        __builder2.AddAttribute(21, "class", "cart");
        __builder2.OpenElement(22, "div");
        __builder2.AddAttribute(23, "class", "container");
                                // IsAuth decides the step bar state. "check" marks the first step
                                // active, while the empty string leaves every step unmarked. The
                                // two branches use separate sequence numbers so the renderer
                                // treats them as distinct components.
                                if (_userService.IsAuth())
                                {
        __builder2.OpenComponent<BrabeTia.Public.PublicApp.Cart.CartNav>(24);
        __builder2.AddAttribute(25, "ActiveStep", "check");
        __builder2.CloseComponent();
                                }
                                else
                                {
        __builder2.OpenComponent<BrabeTia.Public.PublicApp.Cart.CartNav>(26);
        __builder2.AddAttribute(27, "ActiveStep", "");
        __builder2.CloseComponent();
                                }

        // EditAble is passed as true, so this cart list is rendered in its editable form.
        __builder2.OpenComponent<CartItems>(28);
        __builder2.AddAttribute(29, "shopCars", 
                                        shopCars
        );
        __builder2.AddAttribute(30, "EditAble", 
                                                                    true
        );
        __builder2.CloseComponent();
        __builder2.CloseElement();
        __builder2.CloseElement();
        __builder2.CloseElement();
    }
    )
    );
    // Unauthenticated visitors see only the RedirectToMemberLogin component, with no breadcrumb or
    // cart.
    __builder.AddAttribute(31, "NotAuthorized", (Microsoft.AspNetCore.Components.RenderFragment<Microsoft.AspNetCore.Components.Authorization.AuthenticationState>)((context) => (__builder2) => {
        __builder2.OpenComponent<BrabeTia.Public.Shared.RedirectToMemberLogin>(32);
        __builder2.CloseComponent();
    }
    )
    );
    __builder.CloseComponent();
    __builder.CloseElement();
    __builder.AddMarkupContent(33, "\n\n    ");
    __builder.OpenComponent<BrabeTia.Public.PublicApp.Footer>(34);
    __builder.CloseComponent();
    __builder.CloseElement();
}
}
