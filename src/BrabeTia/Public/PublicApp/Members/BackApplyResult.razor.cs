/*
 * Renders a member page under /Public/backapply/result that shows a page title, head meta tags, a
 * breadcrumb and an HTML body taken from the content settings. BuildRenderTree wraps the member
 * content in AuthorizeView, so visitors who are not signed in get the RedirectToMemberLogin
 * component instead. OnInitialized sets the page title from the system name before the first
 * render. When the WebEnable flag is on, OnAfterRenderAsync sends signed-in users who have no
 * member id to the login page and calls a configured startup JavaScript function.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Rendering;
using BrabeTia.Models.Orders;
using Serilog;

namespace BrabeTia.Public.PublicApp.Members;

/// <summary>
/// Requires an authenticated user at the route level, and the int constraint on key means a URL
/// with a non-numeric segment does not match this page.
/// </summary>
[Authorize]
[Layout(typeof(BrabeTia.Public.Shared.PublicLayout))]
[Route("/Public/backapply/result/{key:int}")]
public class BackApplyResult : PublicBase
{
    [Parameter]
    public int key { get; set; }

    protected OrderMaster data { get; set; } = new OrderMaster();

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Sequence numbers are fixed literals so the renderer can match frames between renders;
        // keep each one unique and increasing when changing the markup.
        builder.OpenComponent<PageTitle>(0);
        builder.AddAttribute(1, "ChildContent", (RenderFragment)(titleBuilder =>
        {
            titleBuilder.AddContent(2, new MarkupString(Title));
        }));
        builder.CloseComponent();
        builder.AddMarkupContent(3, "\n    ");
        builder.OpenComponent<HeadContent>(4);
        builder.AddAttribute(5, "ChildContent", (RenderFragment)(headBuilder =>
        {
            // MarkupString writes these interpolated meta tags as raw HTML, so the Meta, Keywords
            // and OG values appear exactly as they are held.
            headBuilder.AddContent(6, new MarkupString($"\n    <meta property=\"description\" content=\"{Meta}\">\n    <meta property=\"keywords\" content=\"{Keywords}\">\n    <meta property=\"og:url\" content=\"{OGURL}\">\n    <meta property=\"og:type\" content=\"{OGTYPE}\">\n    <meta property=\"og:title\" content=\"{OGTITLE}\">\n    <meta property=\"og:description\" content=\"{OGDESC}\">\n    <meta property=\"og:image\" content=\"{OGIMG}\">"));
        }));
        builder.CloseComponent();
        builder.AddMarkupContent(7, "\n\n");
        builder.OpenElement(8, "div");
        builder.OpenComponent<Header>(9);
        builder.CloseComponent();
        builder.AddMarkupContent(10, "\n\n    ");
        builder.OpenElement(11, "main");
        builder.AddAttribute(12, "class", "main");
        builder.OpenComponent<AuthorizeView>(13);
        // Visitors who are not signed in get only the login redirect component; the breadcrumb and
        // the content are built solely inside the Authorized fragment below.
        builder.AddAttribute(14, "NotAuthorized", (RenderFragment<AuthenticationState>)(authState => redirectBuilder =>
        {
            redirectBuilder.OpenComponent<BrabeTia.Public.Shared.RedirectToMemberLogin>(15);
            redirectBuilder.CloseComponent();
        }));
        builder.AddAttribute(16, "Authorized", (RenderFragment<AuthenticationState>)(authState => contentBuilder =>
        {
            contentBuilder.OpenElement(17, "nav");
            contentBuilder.AddAttribute(18, "aria-label", "breadcrumb");
            contentBuilder.AddAttribute(19, "class", "breadcrumb-nav mb-2");
            contentBuilder.OpenElement(20, "div");
            contentBuilder.AddAttribute(21, "class", "container");
            contentBuilder.OpenElement(22, "ol");
            contentBuilder.AddAttribute(23, "class", "breadcrumb");
            contentBuilder.AddMarkupContent(24, "<li class='breadcrumb-item'><a target=\"_self\" href='/'>首頁</a></li>\n                            ");
            contentBuilder.OpenElement(25, "li");
            contentBuilder.AddAttribute(26, "class", "breadcrumb-item active");
            contentBuilder.AddAttribute(27, "aria-current", "page");
            contentBuilder.OpenElement(28, "a");
            // Passing true as forceLoad makes the browser do a full page load instead of
            // client-side routing.
            contentBuilder.AddAttribute(29, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => _navigation.NavigateTo("/public/backapply", true)));
            contentBuilder.AddMarkupContent(30, "會員專區");
            contentBuilder.CloseElement();
            contentBuilder.CloseElement();
            contentBuilder.CloseElement();
            contentBuilder.CloseElement();
            contentBuilder.CloseElement();
            contentBuilder.AddMarkupContent(31, "\n                ");
            contentBuilder.OpenElement(32, "div");
            contentBuilder.AddAttribute(33, "class", "page-content");
            contentBuilder.OpenElement(34, "div");
            contentBuilder.AddAttribute(35, "class", "dashboard return");
            contentBuilder.OpenElement(36, "div");
            contentBuilder.AddAttribute(37, "class", "container");
            // The BackResult content setting is cast to MarkupString, so it renders as raw HTML,
            // and it is read again on every render.
            contentBuilder.AddContent(38, (MarkupString)_settingService.GetContentSettings().BackResult);
            contentBuilder.CloseElement();
            contentBuilder.CloseElement();
            contentBuilder.CloseElement();
        }));
        builder.CloseComponent();
        builder.CloseElement();
        builder.AddMarkupContent(39, "\n\n    ");
        builder.OpenComponent<Footer>(40);
        builder.CloseComponent();
        builder.CloseElement();
    }

    protected override void OnInitialized()
    {
        // Set here rather than after rendering so the PageTitle fragment already has the system
        // name on the first render.
        Title = _settingService.GetSetting().systemname;

        base.OnInitialized();
    }

    /// <summary>
    /// Runs after every render, not only the first, because firstRender is never checked.
    /// </summary>
    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        await base.OnAfterRenderAsync(firstRender);
        if (BrabeTia.Common.Constants.WebEnable)
        {

            // A signed-in user whose MemberId is either Guid.Empty or null is sent to the login
            // page with a full reload.
            if (_userService.IsAuth() && (_userService.getCurrentUser().MemberId == Guid.Empty || _userService.getCurrentUser().MemberId == null))
            {

                _navigation.NavigateTo("/public/login", true);

            }
            try
            {

                // Takes the first JsOnInit entry, if there is one, and invokes the JavaScript
                // function it names only when that name is non-empty.
                var script = _context.JsOnInit.FirstOrDefault();
                if (script != null)
                {

                    if (script.JsOnInitName != null && !string.IsNullOrEmpty(script.JsOnInitName))
                    {

                        await JSRuntime.InvokeAsync<string>(script.JsOnInitName);
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure while reading the entry or running the JavaScript is logged with an
                // empty message and swallowed, so the page keeps working.
                Log.Logger.Error(ex, "");
            }
        }
    }

}
