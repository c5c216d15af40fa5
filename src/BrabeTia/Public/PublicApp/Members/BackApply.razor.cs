/*
 * Renders a member's return-request page for the order whose key is in the URL, and only signed-in
 * users reach it. OnInitialized sets the page title from settings and loads the order, using an
 * empty OrderMaster when no row matches. BuildRenderTree wraps the content in AuthorizeView: it
 * sends anonymous visitors to member login and shows BuildReturnForm to everyone else. The form is
 * a plain HTML post to /Order/BackApply rather than a Blazor form, so its fields reach the server
 * only through their name attributes. After each render, while the site is enabled, the page may
 * redirect users who lack a member id and may call a startup JS function named in the database.
 */
using BrabeTia.Common;
using BrabeTia.Models.Orders;
using BrabeTia.Models.ViewModel;
using BrabeTia.Models.WebSites;
using BrabeTia.Public.Shared;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.AspNetCore.Http;
using Microsoft.JSInterop;
using Newtonsoft.Json;
using Serilog;
using System.Text.Encodings.Web;
using System.Web;
using static System.Net.WebRequestMethods;

namespace BrabeTia.Public.PublicApp.Members
{
    [Layout(typeof(PublicLayout))]
    [Route("/Public/backapply/{key:int}")]
    [Authorize]
    public class BackApply : PublicBase
    {
        /// <summary>
        /// Route value from {key:int}; it selects the order in OnInitialized and is reused in the
        /// in-page hrefs.
        /// </summary>
        [Parameter]
        public int key { get; set; } = 0;

        /// <summary>
        /// Starts as an empty instance so the form can render before or without a successful
        /// lookup; OnInitialized replaces it.
        /// </summary>
        protected OrderMaster data { get; set; } = new();
        /// <summary>
        /// Read only for the "OutsideServices" base address, which becomes the prefix of the
        /// reCAPTCHA script URL.
        /// </summary>
        [Inject]
        private Microsoft.Extensions.Configuration.IConfiguration _configuration { get; set; }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<PageTitle>(0);
            // Title is wrapped in MarkupString, so it is emitted as raw markup rather than encoded
            // text.
            builder.AddAttribute(1, "ChildContent", (RenderFragment)(title => title.AddContent(2, new MarkupString(Title))));
            builder.CloseComponent();
            builder.AddMarkupContent(3, "\n    ");

            builder.OpenComponent<HeadContent>(4);
            // The SEO values from the base class are joined into one raw markup string for the
            // head, one meta tag per property.
            builder.AddAttribute(5, "ChildContent", (RenderFragment)(head => head.AddContent(6, new MarkupString(
                $"\n    <meta property=\"description\" content=\"{Meta}\">" +
                $"\n    <meta property=\"keywords\" content=\"{Keywords}\">" +
                $"\n    <meta property=\"og:url\" content=\"{OGURL}\">" +
                $"\n    <meta property=\"og:type\" content=\"{OGTYPE}\">" +
                $"\n    <meta property=\"og:title\" content=\"{OGTITLE}\">" +
                $"\n    <meta property=\"og:description\" content=\"{OGDESC}\">" +
                $"\n    <meta property=\"og:image\" content=\"{OGIMG}\">"))));
            builder.CloseComponent();
            builder.AddMarkupContent(7, "\n\n");

            builder.OpenElement(8, "div");
            builder.OpenComponent<Header>(9);
            builder.CloseComponent();
            builder.AddMarkupContent(10, "\n\n    ");

            builder.OpenElement(11, "main");
            builder.AddAttribute(12, "class", "main");
            builder.OpenComponent<AuthorizeView>(13);
            // Anonymous users get only the RedirectToMemberLogin component in place of the form.
            builder.AddAttribute(14, "NotAuthorized", (RenderFragment<AuthenticationState>)(context => redirect =>
            {
                redirect.OpenComponent<RedirectToMemberLogin>(15);
                redirect.CloseComponent();
            }));
            // The method group serves as the render fragment, so BuildReturnForm writes into the
            // fragment's own builder and its sequence numbers 17–76 belong to that builder.
            builder.AddAttribute(16, "Authorized", (RenderFragment<AuthenticationState>)(context => BuildReturnForm));
            builder.CloseComponent();
            builder.CloseElement();
            // The outer tree resumes at 77, which keeps sequence numbers unique and increasing
            // across the whole file.
            builder.AddMarkupContent(77, "\n\n    ");

            builder.OpenComponent<Footer>(78);
            builder.CloseComponent();
            builder.CloseElement();
        }

        private void BuildReturnForm(RenderTreeBuilder builder)
        {
            // breadcrumb
            builder.OpenElement(17, "nav");
            builder.AddAttribute(18, "aria-label", "breadcrumb");
            builder.AddAttribute(19, "class", "breadcrumb-nav mb-2");
            builder.OpenElement(20, "div");
            builder.AddAttribute(21, "class", "container");
            builder.OpenElement(22, "ol");
            builder.AddAttribute(23, "class", "breadcrumb");
            builder.AddMarkupContent(24, "<li class='breadcrumb-item'><a target=\"_self\" href='/'>首頁</a></li>\n    ");
            builder.OpenElement(25, "li");
            builder.AddAttribute(26, "class", "breadcrumb-item active");
            builder.AddAttribute(27, "aria-current", "page");
            builder.OpenElement(28, "a");
            // forceLoad true makes this a full browser navigation instead of a client-side route
            // change.
            builder.AddAttribute(29, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () =>
                _navigation.NavigateTo("/public/backapply", true)));
            builder.AddMarkupContent(30, "會員專區");
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(31, "\n    ");

            builder.OpenElement(32, "div");
            builder.AddAttribute(33, "class", "page-content");
            builder.OpenElement(34, "div");
            builder.AddAttribute(35, "class", "dashboard return");
            builder.OpenElement(36, "div");
            builder.AddAttribute(37, "class", "container");
            builder.OpenElement(38, "div");
            builder.AddAttribute(39, "class", "return-form");

            builder.OpenElement(40, "div");
            builder.AddAttribute(41, "class", "return-num");
            builder.AddMarkupContent(42, "\n    訂單編號：");
            builder.OpenElement(43, "h5");
            // Shows the loaded order's number, or the placeholder's default when the key matched
            // no order.
            builder.AddContent(44, data.OrderNo);
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(45, "\n    ");

            // The posted fields are BackReason, Retreat1 when shown, g-recaptcha-response and
            // OrderMasterKey, each taken from its name attribute.
            builder.OpenElement(46, "form");
            builder.AddAttribute(47, "action", "/Order/BackApply");
            builder.AddAttribute(48, "method", "post");
            builder.AddAttribute(49, "id", "formwithgoogle");
            builder.AddMarkupContent(50,
                "<div class=\"form-group\"><label for=\"return-reason\">\n    退貨原因 <span style=\"color: #b52727;\">*</span>\n    " +
                "<p style=\"color: red; font-weight: bold;\">※每筆訂單限提供一次退貨服務，務必謹慎填寫退貨原因後送出，謝謝。</p></label>\n    " +
                "<textarea type=\"text\" class=\"form-control\" id=\"BackReason\" name=\"BackReason\" required></textarea></div>");

            // The refund-to-card checkbox appears only when the gift voucher setting enables
            // BackUse. Browsers leave an unchecked checkbox out of the post, so a missing Retreat1
            // means it was not chosen.
            if (_settingService.GetGiftVoucherSetting().BackUse)
            {
                builder.OpenElement(51, "div");
                builder.AddAttribute(52, "class", "voucher-checkbox");
                builder.AddMarkupContent(53, "<input type=\"checkbox\" id=\"Retreat1\" name=\"Retreat1\">信用卡優先退刷\n    ");
                builder.OpenElement(54, "a");
                // The anchor points back to this same page and only carries the hover tooltip and
                // icon.
                builder.AddAttribute(55, "href", $"/public/backapply/{key}");
                builder.AddMarkupContent(56,
                    "<div class=\"tooltiptext\">若此訂單以信用卡付款，且銀行端尚未請款，可勾選此項目優先直接退刷給您。否則退貨款項皆預設入帳會員購物金帳戶，未來購物金仍可申請退款現金。</div>\n    " +
                    "<i class=\"icon-question-circle\"></i>");
                builder.CloseElement();
                builder.CloseElement();
            }

            builder.OpenElement(57, "div");
            builder.AddAttribute(58, "class", "return-control return-checkbox");
            // The inline onchange ties the submit button's disabled state to this checkbox:
            // ticking it enables the button, unticking disables it again.
            builder.AddMarkupContent(59,
                "<input type=\"checkbox\" class=\"return-control-input\" id=\"return-policy\" required " +
                "onchange=\"document.getElementById('formsubmitbutton').disabled = !this.checked;\">\n    ");
            builder.OpenElement(60, "label");
            builder.AddAttribute(61, "class", "return-control-label");
            builder.AddAttribute(62, "for", "return-policy");
            builder.AddMarkupContent(63, "\n    我已仔細閱讀並明瞭\n    ");
            builder.OpenElement(64, "a");
            builder.AddAttribute(65, "href", $"/public/backapply/{key}");
            builder.AddMarkupContent(66, "退貨說明與條件規範");
            builder.CloseElement();
            builder.AddMarkupContent(67, "，同意所有退貨相關規定，並遵守後續退貨作業將由店家評估與最終處理方式。");
            builder.AddMarkupContent(68, "<span style=\"color: #b52727;\">*</span>");
            builder.CloseElement();
            builder.CloseElement();

            // This hidden field starts empty and must be filled in the browser before the post.
            builder.AddMarkupContent(69, "\n    <input type=\"hidden\" name=\"g-recaptcha-response\" id=\"g-recaptcha-response\">\n    ");
            builder.OpenElement(70, "input");
            builder.AddAttribute(71, "type", "hidden");
            builder.AddAttribute(72, "name", "OrderMasterKey");
            builder.AddAttribute(73, "id", "OrderMasterKey");
            // The order key travels as a hidden field. For an unmatched key it holds the empty
            // OrderMaster's default.
            builder.AddAttribute(74, "value", data.OrderMasterKey);
            builder.CloseElement();
            builder.AddMarkupContent(75, "\n    ");
            // type="button" stops a native submit, so the form is sent only through the page
            // script onFormSubmit. The button starts disabled until the policy box is ticked.
            builder.AddMarkupContent(76,
                "<button id=\"formsubmitbutton\" type=\"button\" class=\"btn general\" onclick=\"onFormSubmit(event)\" disabled><span>送出</span></button>");
            builder.CloseElement();

            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
        }

        protected override void OnInitialized()
        {
            Title = _settingService.GetSetting().systemname;

            // A single synchronous query takes the first order with this key; the ?? fallback
            // keeps data non-null for rendering.
            data = _context.OrderMaster.Where(e => e.OrderMasterKey == key).FirstOrDefault() ?? new OrderMaster();

            base.OnInitialized();
        }
        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            await base.OnAfterRenderAsync(firstRender);
            // The reCAPTCHA script whose token onFormSubmit puts into the form.
            if (firstRender)
            {
                // Running only on the first render loads the script once per component instance.
                // The URL is the configured base plus the fixed api.js path.
                await JSRuntime.InvokeVoidAsync("loadRecaptcha", _configuration["OutsideServices"] + "/recaptcha/api.js");
            }

            // All later work, including the member check and the startup JS, is skipped while
            // Constants.WebEnable is false.
            if (Constants.WebEnable == true)
            {
                if (_userService.IsAuth())
                {
                    // A signed-in user whose MemberId is null or Guid.Empty gets a full reload to
                    // /public/login.
                    if (_userService.getCurrentUser().MemberId == null || _userService.getCurrentUser().MemberId == Guid.Empty || _userService.getCurrentUser().MemberId == null)
                    {
                        _navigation.NavigateTo("/public/login", true);
                    }
                }

                #region 前後台JS
                try
                {
                    // Only the first JsOnInit row is used; with no row, no JS is invoked.
                    JsOnInit? jsonitdata = _context.JsOnInit.FirstOrDefault();
                    if (jsonitdata != null)
                    {
                        if (!string.IsNullOrEmpty(jsonitdata.JsOnInitName))
                        {
                            // The function named by JsOnInitName is called through JS interop and
                            // its string result is discarded.
                            string result = await JSRuntime.InvokeAsync<string>(jsonitdata.JsOnInitName);
                        }
                        else
                        {
                            string result = await JSRuntime.InvokeAsync<string>(jsonitdata.JsOnInitName);
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Any failure in this block, from the query or the interop call, is logged
                    // with an empty message and swallowed, so rendering goes on.
                    Log.Logger.Error(ex, "");
                }
                #endregion
            }
        }
    }
}
