/*
 * Builds the cart's payment page as a hand-written Blazor render tree. It sets the page title and
 * head meta tags from Title, Meta, Keywords and the OG properties, then wraps the content in
 * Header, a main element and Footer. AuthorizeView picks one of two private render methods.
 * Signed-in users get breadcrumbs, a cart step bar and a payment form chosen by CartType, which
 * receives OrderNo from the route; other users are sent to member login.
 */
using System.Collections.Generic;

using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.CompilerServices;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

using BrabeTia.Models.ViewModel;
using BrabeTia.Public.Shared;

namespace BrabeTia.Public.PublicApp.Cart;

/// <summary>
/// Anonymous access is allowed at the routing level, so the login check happens only through
/// AuthorizeView below.
/// </summary>
[AllowAnonymous]
[Layout(typeof(PublicLayout))]
[Route("/public/cart/pay")]
[Route("/public/cart/pay/{CartType:int}")]
[Route("/public/cart/pay/{CartType:int}/{OrderNo}")]
public class Payment : PaymentBase
{
    /// <summary>
    /// Rebuilt on every render from the current property values and emitted as raw markup inside
    /// HeadContent.
    /// </summary>
    private string HeadMetaMarkup =>
        "\n           <meta property=\"description\" content=\"" + Meta + "\">" +
        "\n           <meta property=\"keywords\" content=\"" + Keywords + "\">" +
        "\n            <meta property=\"og:url\" content=\"" + OGURL + "\">" +
        "\n            <meta property=\"og:type\" content=\"" + OGTYPE + "\">" +
        "\n            <meta property=\"og:title\" content=\"" + OGTITLE + "\">" +
        "\n            <meta property=\"og:description\" content=\"" + OGDESC + "\">" +
        "\n            <meta property=\"og:image\" content=\"" + OGIMG + "\">";

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Sequence numbers must stay unique and fixed per source position so the renderer can diff
        // frames. Numbers 15 to 31 and 33 live in the two render methods, which is why 32 follows
        // 14 here.
        builder.OpenComponent<PageTitle>(0);
        builder.AddAttribute(1, "ChildContent", (RenderFragment)(titleBuilder =>
            titleBuilder.AddContent(2, new MarkupString(Title))));
        builder.CloseComponent();
        builder.AddMarkupContent(3, "\n");

        builder.OpenComponent<HeadContent>(4);
        builder.AddAttribute(5, "ChildContent", (RenderFragment)(headBuilder =>
            headBuilder.AddContent(6, new MarkupString(HeadMetaMarkup))));
        builder.CloseComponent();
        builder.AddMarkupContent(7, "\n\n\n");

        builder.OpenElement(8, "div");

        builder.OpenComponent<Header>(9);
        builder.CloseComponent();
        builder.AddMarkupContent(10, "\n\n    ");

        builder.OpenElement(11, "main");
        builder.AddAttribute(12, "class", "main");

        builder.OpenComponent<AuthorizeView>(13);
        // Both lambdas ignore the authentication state and hand back a method group as the
        // fragment to render.
        builder.AddAttribute(14, "Authorized", (RenderFragment<AuthenticationState>)(state => RenderAuthorized));
        builder.AddAttribute(32, "NotAuthorized", (RenderFragment<AuthenticationState>)(state => RenderNotAuthorized));
        builder.CloseComponent();

        builder.CloseElement();
        builder.AddMarkupContent(34, "\n\n    ");

        builder.OpenComponent<Footer>(35);
        builder.CloseComponent();

        builder.CloseElement();
    }

    private void RenderAuthorized(RenderTreeBuilder builder)
    {
        builder.OpenComponent<Breadcrumb>(15);
        builder.AddAttribute(16, "Datas", RuntimeHelpers.TypeCheck<List<ViewBreadcrumb>>(viewBreadcrumbs));
        builder.CloseComponent();
        builder.AddMarkupContent(17, "\n                ");

        builder.OpenElement(18, "div");
        builder.AddAttribute(19, "class", "page-content");
        builder.OpenElement(20, "div");
        builder.AddAttribute(21, "class", "cart");
        builder.OpenElement(22, "div");
        builder.AddAttribute(23, "class", "container");

        // IsAuth only changes ActiveStep. Each branch has its own sequence numbers, so switching
        // between them replaces the CartNav instead of updating it.
        if (_userService.IsAuth())
        {
            builder.OpenComponent<CartNav>(24);
            builder.AddAttribute(25, "ActiveStep", "pay");
            builder.CloseComponent();
        }
        else
        {
            builder.OpenComponent<CartNav>(26);
            builder.AddAttribute(27, "ActiveStep", "");
            builder.CloseComponent();
        }

        // A CartType of 0 selects PaymentForm, and any other value selects PaymentActivityForm. A
        // route without the CartType segment leaves the parameter at its unset value.
        if (CartType == 0)
        {
            builder.OpenComponent<PaymentForm>(28);
            builder.AddAttribute(29, "OrderNo", RuntimeHelpers.TypeCheck<string>(OrderNo));
            builder.CloseComponent();
        }
        else
        {
            builder.OpenComponent<PaymentActivityForm>(30);
            builder.AddAttribute(31, "OrderNo", RuntimeHelpers.TypeCheck<string>(OrderNo));
            builder.CloseComponent();
        }

        // Closes the container, cart and page-content divs, in reverse order of opening.
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
    }

    private void RenderNotAuthorized(RenderTreeBuilder builder)
    {
        // Rendered only when AuthorizeView finds no authorized user.
        builder.OpenComponent<RedirectToMemberLogin>(33);
        builder.CloseComponent();
    }
}
