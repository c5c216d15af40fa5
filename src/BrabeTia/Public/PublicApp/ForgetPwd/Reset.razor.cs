/*
 * Lets a member who followed a reset link set a new password. On load, the route code is looked up
 * among open requests less than a day old. The result decides whether the page shows the two
 * password fields or an expired-link notice. OnSend checks the input and looks the request up
 * again on a fresh context. It then writes the new hash through UserManager, clears the request so
 * the same link fails next time, and sends the member to the login page.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using BrabeTia.Models.ViewModel;
using Microsoft.AspNetCore.Authorization;
using BrabeTia.Public.Shared;
using BrabeTia.Context;
using Microsoft.AspNetCore.Identity;
using BrabeTia.Models.Core;
using BrabeTia.Models.WebSites;
using Microsoft.EntityFrameworkCore;

namespace BrabeTia.Public.PublicApp.ForgetPwd;

/// <summary>
/// The page the reset mail of Forget links to: the code it wrote into NumberInfo (ResetCAPTCHA,
/// ResetDateTime, isReset) opens a form that sets the member's new password, once, within a day.
/// </summary>
public class ResetBase : PublicBase
{
    /// <summary>
    /// Filled from the last segment of the /public/reset route.
    /// </summary>
    [Parameter]
    public string guid { get; set; } = "";
    [Inject]
    private UserManager<UserInfo> _userManager { get; set; }

    protected List<ViewBreadcrumb> viewBreadcrumbs { get; set; } = new List<ViewBreadcrumb>();
    protected NumberInfo numberInfo { get; set; }
    protected string Password { get; set; } = "";
    protected string Password2 { get; set; } = "";

    protected override void OnInitialized()
    {
        viewBreadcrumbs.Add(new ViewBreadcrumb() { Name = "首頁", Url = "/public/index" });
        viewBreadcrumbs.Add(new ViewBreadcrumb() { Name = "重設密碼", Url = "/public/forget" });
        Title = "重設密碼 " + _settingService.GetSetting().systemname;
        // Runs once when the page initializes. A null result renders the expired-link notice
        // instead of the form.
        numberInfo = FindRequest(_context, guid);
    }

    /// <summary>The reset request of this code, if it is still open and less than a day old.</summary>
    static NumberInfo FindRequest(BrabeTiaContext context, string code)
    {
        // The cutoff is exactly 24 hours before now: a request made 23 hours ago matches, and one
        // made 25 hours ago does not.
        var since = DateTime.Now.AddDays(-1);
        // All three conditions must hold, so once isReset is false or the code is cleared, the
        // same link no longer matches.
        return context.NumberInfo.AsNoTracking().Where(e => e.ResetCAPTCHA == code && e.isReset && e.ResetDateTime >= since).FirstOrDefault();
    }

    protected async Task OnSend()
    {
        // Counts characters, so a 7-character password is refused. The match check runs only for
        // input that is long enough.
        if (Password.Length < 8)
        {
            _toastService.ShowWarning("請輸入至少8位數以上的密碼");
            return;
        }
        if (Password != Password2)
        {
            _toastService.ShowWarning("兩次輸入的密碼不同");
            return;
        }
        using BrabeTiaContext context = _dbContextFactory.CreateDbContext();
        // Looked up again so that a link which expired or was used after the page loaded is
        // refused.
        var request = FindRequest(context, guid);
        // The account is the one whose MemberId equals the request's NumberInfoId. No request and
        // no account both give the same expired-link warning.
        var user = request == null ? null : _userManager.Users.FirstOrDefault(e => e.MemberId == request.NumberInfoId);
        if (user == null)
        {
            _toastService.ShowWarning("連結已失效，請重新申請");
            return;
        }
        // The hash comes from Identity's password hasher and is saved by UpdateAsync; the old
        // password is not asked for.
        user.PasswordHash = _userManager.PasswordHasher.HashPassword(user, Password);
        await _userManager.UpdateAsync(user);
        // ExecuteUpdate writes at once, outside the change tracker. Clearing both fields is what
        // makes the link work only once.
        context.NumberInfo.Where(e => e.NumberInfoKey == request.NumberInfoKey).ExecuteUpdate(s => s
            .SetProperty(e => e.isReset, false)
            .SetProperty(e => e.ResetCAPTCHA, (string)null));
        _toastService.ShowInfo("密碼已重設，請重新登入");
        // Forces a full page load onto the login page.
        _navigation.NavigateTo("/public/login", true);
    }
}

/// <summary>
/// AllowAnonymous lets the page open without a signed-in user.
/// </summary>
[Route("/public/reset/{guid}")]
[Layout(typeof(PublicLayout))]
[AllowAnonymous]
public class Reset : ResetBase
{
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<PageTitle>(0);
        builder.AddAttribute(1, "ChildContent", new RenderFragment(titleBuilder => titleBuilder.AddContent(2, Title)));
        builder.CloseComponent();
        builder.OpenElement(3, "div");
        builder.OpenComponent<Header>(4);
        builder.CloseComponent();
        builder.OpenElement(5, "main");
        builder.AddAttribute(6, "class", "main");
        builder.OpenComponent<Breadcrumb>(7);
        builder.AddAttribute(8, "Datas", viewBreadcrumbs);
        builder.CloseComponent();
        builder.OpenElement(9, "div");
        builder.AddAttribute(10, "class", "page-content");
        builder.OpenElement(11, "div");
        builder.AddAttribute(12, "class", "dashboard faq");
        builder.OpenElement(13, "div");
        builder.AddAttribute(14, "class", "container");
        builder.OpenElement(15, "div");
        builder.AddAttribute(16, "class", "remind-form");
        builder.AddMarkupContent(17, "<div class=\"remind-sub\"><h5>重設密碼</h5></div>");
        if (numberInfo == null)
        {
            builder.AddMarkupContent(18, "<p>連結已失效，請<a href=\"/public/forget\">重新申請</a>。</p>");
        }
        else
        {
            builder.OpenElement(19, "div");
            builder.AddAttribute(20, "class", "form-group");
            builder.AddMarkupContent(21, "<label for=\"reset-password\">新密碼 <span style=\"color: #b52727;\">*</span>請輸入至少8位數以上</label>");
            builder.OpenElement(22, "input");
            builder.AddAttribute(23, "type", "password");
            builder.AddAttribute(24, "class", "form-control");
            builder.AddAttribute(25, "id", "reset-password");
            builder.AddAttribute(26, "minlength", "8");
            // Two-way binding: the field shows Password, the binder copies the new value back on
            // change, and SetUpdatesAttributeName tells the renderer that the browser changes
            // value itself.
            builder.AddAttribute(27, "value", BindConverter.FormatValue(Password));
            builder.AddAttribute(28, "onchange", EventCallback.Factory.CreateBinder(this, value => Password = value, Password));
            builder.SetUpdatesAttributeName("value");
            builder.CloseElement();
            builder.CloseElement();
            builder.OpenElement(29, "div");
            builder.AddAttribute(30, "class", "form-group");
            builder.AddMarkupContent(31, "<label for=\"reset-password2\">確認新密碼 <span style=\"color: #b52727;\">*</span></label>");
            builder.OpenElement(32, "input");
            builder.AddAttribute(33, "type", "password");
            builder.AddAttribute(34, "class", "form-control");
            builder.AddAttribute(35, "id", "reset-password2");
            builder.AddAttribute(36, "value", BindConverter.FormatValue(Password2));
            builder.AddAttribute(37, "onchange", EventCallback.Factory.CreateBinder(this, value => Password2 = value, Password2));
            builder.SetUpdatesAttributeName("value");
            builder.CloseElement();
            builder.CloseElement();
            builder.OpenElement(38, "button");
            builder.AddAttribute(39, "type", "submit");
            builder.AddAttribute(40, "class", "btn general");
            // Clicking runs OnSend, which reads Password and Password2 as last set by their change
            // events.
            builder.AddAttribute(41, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OnSend));
            builder.AddMarkupContent(42, "<span>送出</span>");
            builder.CloseElement();
        }
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
        builder.OpenComponent<Footer>(43);
        builder.CloseComponent();
        builder.CloseElement();
    }
}
