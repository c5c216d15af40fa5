/*
 * Renders a member-only page for cancelling one order, picked by the route's integer key, and
 * cancels it when the member clicks the confirm link. The render tree shows cancellation text
 * taken from site settings, and the link calls CancelOrder. CancelOrder checks that the order
 * belongs to the current member, reverses a credit-card or LINE Pay payment where that applies,
 * marks the order cancelled and schedules follow-up background jobs. When the gift-voucher
 * settings allow it, vouchers are returned. After each render, members with no MemberId are sent
 * to login and an optional script named in the database is run.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.EntityFrameworkCore;
using Serilog;
using Z.EntityFramework.Plus;

namespace BrabeTia.Public.PublicApp.Members
{
    [Authorize]
    [Layout(typeof(BrabeTia.Public.Shared.PublicLayout))]
    [Route("/Public/cancelapply/{key:int}")]
    public class CancelApply : PublicBase
    {
        /// <summary>
        /// Order key from the route. CancelOrder uses it for the ownership lookup, the card
        /// cancellation, the status update and the scheduled job.
        /// </summary>
        [Parameter]
        public int key { get; set; }
        [Parameter]
        public string pagename { get; set; } = "";

        /// <summary>
        /// The render tree is built by hand. Sequence numbers are literal constants so render
        /// diffing stays stable, and the numbers inside the lambdas continue the outer sequence.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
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
                // Description, keywords and Open Graph values come from properties of the base
                // class and are interpolated into the head as raw markup.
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
            // Visitors who are not authenticated get a redirect component instead of the page
            // content.
            builder.AddAttribute(14, "NotAuthorized", (RenderFragment<AuthenticationState>)(authState => redirectBuilder =>
            {
                redirectBuilder.OpenComponent<BrabeTia.Public.Shared.RedirectToMemberLogin>(15);
                redirectBuilder.CloseComponent();
            }));
            builder.AddAttribute(16, "Authorized", (RenderFragment<AuthenticationState>)(authState => contentBuilder =>
            {
                contentBuilder.AddMarkupContent(17, "<nav aria-label='breadcrumb' class='breadcrumb-nav mb-2'><div class='container'><ol class='breadcrumb'><li class='breadcrumb-item'><a target=\"_self\" href='/'>首頁</a></li></ol></div></nav>\n                ");
                contentBuilder.OpenElement(18, "div");
                contentBuilder.AddAttribute(19, "class", "page-content");
                contentBuilder.OpenElement(20, "div");
                contentBuilder.AddAttribute(21, "class", "dashboard return");
                contentBuilder.OpenElement(22, "div");
                contentBuilder.AddAttribute(23, "class", "container");
                // The cancellation text is configured HTML from the content settings and is
                // rendered without encoding.
                contentBuilder.AddContent(24, (MarkupString)_settingService.GetContentSettings().CancelOrderContent);
                contentBuilder.AddMarkupContent(25, "\n                            ");
                contentBuilder.OpenElement(26, "p");
                contentBuilder.AddAttribute(27, "style", "text-align: center");
                contentBuilder.OpenElement(28, "a");
                contentBuilder.AddAttribute(29, "class", "cancel");
                // The callback is bound to this component, so the page re-renders once CancelOrder
                // finishes.
                contentBuilder.AddAttribute(30, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CancelOrder));
                contentBuilder.AddAttribute(31, "style", "cursor:pointer;");
                contentBuilder.AddMarkupContent(32, "確定取消訂單");
                contentBuilder.CloseElement();
                contentBuilder.CloseElement();
                contentBuilder.CloseElement();
                contentBuilder.CloseElement();
                contentBuilder.CloseElement();
            }));
            builder.CloseComponent();
            builder.CloseElement();
            builder.AddMarkupContent(33, "\n\n    ");
            builder.OpenComponent<Footer>(34);
            builder.CloseComponent();
            builder.CloseElement();
        }

        protected override void OnInitialized()
        {
            // Sets the page title to the configured system name before base initialization runs.
            Title = _settingService.GetSetting().systemname;

            base.OnInitialized();
        }


        /// <summary>
        /// Stops at the first failed refund with an error toast and leaves the order unchanged. On
        /// success, or when there is nothing to refund, it cancels the order and reloads the member
        /// page.
        /// </summary>
        protected async Task CancelOrder()
        {
            // Falls back to 0 when no user is signed in.
            var memberKey = _userService.getCurrentUser()?.MemberKey ?? 0;
            // Filtering on both the order key and the member key limits cancellation to the
            // member's own orders. AsNoTracking is used because the row is only read.
            var data = _context.OrderMaster.AsNoTracking().Where(e => e.OrderMasterKey == this.key && e.NumberInfoKey == memberKey).FirstOrDefault();
            if (data == null)
            {
                // The true argument forces a full page load instead of client-side navigation.
                _navigation.NavigateTo("/public/Member", true);
                return;
            }
            else
            {
                if (data.PayType == (int)BrabeTia.Models.Constant.EnumPayType.CreditCard)
                {
                    // If this fails, the service's message is shown and the order status is not
                    // touched.
                    var result = await _creditCardService.CancelPay(key);

                    if (!result.status)
                    {
                        _toastService.ShowError(result.msg);
                        return;
                    }
                }
                else if (data.PayType == (int)BrabeTia.Models.Constant.EnumPayType.LinePay)
                {
                    BrabeTia.Models.Core.LinePayRefundReturn result = await _linePayService.SendRefund(data.LineTransactionId);
                    // LINE Pay reports success as return code "0000". Any other code stops before
                    // the status change.
                    if (!"0000".Equals(result.returnCode))
                    {
                        _toastService.ShowError("取消訂單失敗");
                        return;
                    }

                }

                // Reached only when the refund step for the order's pay type succeeded, or when
                // the order used some other pay type.
                if (data.PayType != (int)BrabeTia.Models.Constant.EnumPayType.CreditCard || (data.PayType == (int)BrabeTia.Models.Constant.EnumPayType.CreditCard))
                {
                    // This Z.EntityFramework.Plus batch update sends one UPDATE to the database
                    // without loading the entity. StatusCode -1 is the cancelled state written
                    // here.
                    _context.OrderMaster.Where(e => e.OrderMasterKey == this.key).Update(e => new BrabeTia.Models.Orders.OrderMaster
                    {
                        StatusCode = -1,
                        LastUpdateTime = DateTime.Now
                    });

                    _context.SaveChanges();
                    // Hangfire runs SendCancelApply for this order about 20 seconds later, outside
                    // the current request.
                    Hangfire.BackgroundJob.Schedule<BrabeTia.Service.Orders.InterFaces.IOrderInfoService>(o => o.SendCancelApply(this.key), TimeSpan.FromSeconds(20));
                    if (_settingService.GetGiftVoucherSetting().BackUse)
                    {
                        var user = _userService.getCurrentUser();
                        // Re-reads the row after the update, and its OrderMasterId is passed to
                        // the voucher return.
                        data = _context.OrderMaster.AsNoTracking().Where(e => e.OrderMasterKey == this.key).FirstOrDefault();
                        if (data != null)
                        {
                            _giftVoucherService.BackGiftVoucher(data.OrderMasterId, 0);
                            if (user != null)
                            {
                                // Schedules the voucher recount for the member 20 seconds later.
                                // It is skipped when there is no current user.
                                Hangfire.BackgroundJob.Schedule<BrabeTia.Service.GiftVoucher.GiftVoucherService>(p => p.ReCountGiftVoucher(user.MemberKey.Value), TimeSpan.FromSeconds(20));
                            }
                        }
                    }
                    _navigation.NavigateTo("/public/Member", true);
                }

            }
        }
        /// <summary>
        /// Runs after every render, not only the first. Both checks apply only when WebEnable is
        /// set.
        /// </summary>
        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            await base.OnAfterRenderAsync(firstRender);
            if (BrabeTia.Common.Constants.WebEnable)
            {
                // Authenticated users whose MemberId is null or empty are sent to the login page
                // with a full reload.
                if (_userService.IsAuth() && (_userService.getCurrentUser().MemberId == Guid.Empty || _userService.getCurrentUser().MemberId == null))
                {

                    _navigation.NavigateTo("/public/login", true);

                }
                try
                {
                    // Only the first JsOnInit row is used. Its named function is called through JS
                    // interop with no arguments, and any failure is logged rather than rethrown.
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
                    Log.Logger.Error(ex, "");
                }
            }
        }
    }
}
