/*
 * Serves the anonymous password-reset request page at /public/forget. On init, ForgetBase builds
 * the breadcrumb trail and prefixes the page title, description and keywords with the FAQ setting
 * that matches the current culture. After each render it calls a JavaScript function named by the
 * first JsOnInit record. When the button is clicked, OnSend finds the account by email or user
 * name, stores a new GUID reset code on the member's NumberInfo row and queues a Hangfire job that
 * mails a link containing that GUID. Forget draws the markup, binding the input to Email and the
 * button to OnSend.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using BrabeTia.Models.ViewModel;
using BrabeTia.Service.Commons;
using Microsoft.AspNetCore.Authorization;
using BrabeTia.Public.Shared;
using Serilog;
using Microsoft.JSInterop;
using BrabeTia.Models.Parameters;
using Hangfire;
using BrabeTia.Context;
using Microsoft.AspNetCore.Identity;
using BrabeTia.Models.Core;

namespace BrabeTia.Public.PublicApp.ForgetPwd;


/// <summary>
/// Holds the page state and logic; the Forget subclass below only builds the render tree from these
/// members.
/// </summary>
public class ForgetBase : PublicBase
{
    protected List<ViewBreadcrumb> viewBreadcrumbs { get; set; } = new List<ViewBreadcrumb>();
    [Inject]
    private UserManager<UserInfo> _userManager { get; set; }

    /// <summary>
    /// Holds whatever the input contains, either an email or a user name. It starts empty, so
    /// clicking before typing shows the warning toast in OnSend.
    /// </summary>
    protected string Email { get; set; } = "";
    protected override void OnInitialized()
    {
        viewBreadcrumbs.Add(new ViewBreadcrumb() { Name = "首頁", Url = "/public/index" });
        viewBreadcrumbs.Add(new ViewBreadcrumb() { Name = "忘記密碼", Url = "/public/forget" });
        Title = _settingService.GetSetting().systemname;
        // Takes the first FaqSetting whose LCID equals the current culture's. If none matches, an
        // empty FaqSetting is used so the checks below skip every prefix. For example, FaqTitle
        // "A" with systemname "B" gives the Title "A B".
        var faq = _settingService.GetSetting().FaqSetting.Where(e => e.LCID == System.Globalization.CultureInfo.CurrentCulture.LCID).FirstOrDefault();
        if (faq == null)
        {
            faq = new FaqSetting();
        }
        if (!string.IsNullOrEmpty(faq.FaqTitle))
        {
            Title = faq.FaqTitle + " " + Title;
        }
        if (!string.IsNullOrEmpty(faq.FaqDesc))
        {
            // Prefixes whatever Meta and Keywords already hold, so any existing values are kept
            // after the FAQ text.
            Meta = faq.FaqDesc + " " + Meta;
        }
        if (!string.IsNullOrEmpty(faq.FaqKeyWords))
        {
            Keywords = faq.FaqKeyWords + " " + Keywords;
        }
    }
    /// <summary>
    /// Any exception from the lookup or the JS interop call is logged with Serilog and swallowed,
    /// so a failing script does not break the page.
    /// </summary>
    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        try
        {
            var js = _context.JsOnInit.FirstOrDefault();
            if(js != null)
            {
                if (!string.IsNullOrEmpty(js.JsOnInitName))
                {
                    var meta = await JSRuntime.InvokeAsync<string>(js.JsOnInitName);
                }
                else
                {
                    var meta = await JSRuntime.InvokeAsync<string>(js.JsOnInitName);
                }
            }
            
        }
        catch (Exception e)
        {

            Log.Logger.Error(e, "");
        }
    }

    protected async Task OnSend()
    {
        if (!string.IsNullOrEmpty(Email))
        {
            using BrabeTiaContext _appcontext = _dbContextFactory.CreateDbContext();
            UserInfo check = null;
            if (Email.IndexOf("@") > -1)
            {
                check = await _userManager.FindByEmailAsync(Email);
            }
            else
            {
                check = await _userManager.FindByNameAsync(Email);
            }
            if (check != null)
            {
                // The reset data lives on the NumberInfo row whose id equals the user's MemberId.
                // If that row is missing, the method returns without showing any toast.
                var resetcode = _appcontext.NumberInfo.Where(e => e.NumberInfoId == check.MemberId).FirstOrDefault();
                if (resetcode == null)
                {
                    return;
                }
                // The same GUID is written to ResetCAPTCHA and put in the mailed link, so the
                // reset page can match the link to this row. ResetDateTime records when the code
                // was issued.
                Guid guid = Guid.NewGuid();
                resetcode.ResetCAPTCHA = guid.ToString();
                resetcode.ResetDateTime = DateTime.Now;
                resetcode.isReset = true;
                // Saves before the job is queued, so the code is stored before the mail can go
                // out.
                _appcontext.SaveChanges();
                // Trimming the trailing '/' keeps a domain like "host/" from producing
                // "host//public/reset/..." when joined below.
                var host = _settingService.GetSetting().domain.TrimEnd('/');
                var viewEmailParameter = new ViewEmailParameter();
                // The recipient is the Email stored on the NumberInfo row, not the address held by
                // Identity.
                viewEmailParameter.Tos.Add(resetcode.Email);
                viewEmailParameter.Subject = _settingService.GetSetting().systemname + " 密碼重設信件";
                viewEmailParameter.HtmlContent = $"<div>\n親愛的範例商店會員，您好\n忘記密碼? 請點擊此<a href='{host}/public/reset/{guid}' style='text-decoration: none;'>網址</a> 重設密碼 進行設定使用新密碼。謝謝。\n請盡快前往連結設定，以免失效。\n提醒您！如無法開啟連結，請務必將於本信件點選為「非垃圾郵件」，並於一般收件夾開啟。\n</div>";
                // Hangfire serializes the parameter and runs MailService.SendMail later on a
                // worker, so the click does not wait for delivery.
                BackgroundJob.Enqueue<MailService>(e => e.SendMail(viewEmailParameter));
            }
            // Runs whenever a non-empty value was entered and the method did not return early,
            // including when no user matched.
            _toastService.ShowInfo("已寄出重設信件，請至註冊信箱確認");
        }
        else
        {
            _toastService.ShowWarning("請輸入E-Mail");
        }
    }
}

/// <summary>
/// Routed page that uses the public layout and can be opened without signing in.
/// </summary>
[Route("/public/forget")]
[Layout(typeof(PublicLayout))]
[AllowAnonymous]
public class Forget : ForgetBase
{
    /// <summary>
    /// The sequence numbers are fixed constants so Blazor's diffing can match frames between
    /// renders.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<PageTitle>(0);
        builder.AddAttribute(1, "ChildContent", new RenderFragment(titleBuilder =>
        {
            // Title is rendered as raw markup, not as encoded text.
            titleBuilder.AddContent(2, new MarkupString(Title));
        }));
        builder.CloseComponent();
        builder.AddMarkupContent(3, "\n");
        builder.OpenComponent<HeadContent>(4);
        builder.AddAttribute(5, "ChildContent", new RenderFragment(headBuilder =>
        {
            // Sends these meta tags into the document head through HeadContent.
            headBuilder.AddContent(6, new MarkupString($"\n           <meta property=\"description\" content=\"{Meta}\">\n           <meta property=\"keywords\" content=\"{Keywords}\">\n            <meta property=\"og:url\" content=\"{OGURL}\">\n            <meta property=\"og:type\" content=\"{OGTYPE}\">\n            <meta property=\"og:title\" content=\"{OGTITLE}\">\n            <meta property=\"og:description\" content=\"{OGDESC}\">\n            <meta property=\"og:image\" content=\"{OGIMG}\">"));
        }));
        builder.CloseComponent();
        builder.AddMarkupContent(7, "\n\n\n");
        builder.OpenElement(8, "div");
        builder.OpenComponent<Header>(9);
        builder.CloseComponent();
        builder.AddMarkupContent(10, "\n\n    ");
        builder.OpenElement(11, "main");
        builder.AddAttribute(12, "class", "main");
        builder.OpenComponent<Breadcrumb>(13);
        builder.AddAttribute(14, "Datas", viewBreadcrumbs);
        builder.CloseComponent();
        builder.AddMarkupContent(15, "\n\n        ");
        builder.OpenElement(16, "div");
        builder.AddAttribute(17, "class", "page-content");
        builder.OpenElement(18, "div");
        builder.AddAttribute(19, "class", "dashboard faq");
        builder.OpenElement(20, "div");
        builder.AddAttribute(21, "class", "container");
        builder.OpenElement(22, "div");
        builder.AddAttribute(23, "class", "remind-form");
        builder.AddMarkupContent(24, "<div class=\"remind-sub\"><h5>忘記密碼?</h5></div>\n                        \n                        \n                        ");
        builder.OpenElement(25, "div");
        builder.AddAttribute(26, "class", "form-group");
        builder.OpenElement(27, "label");
        builder.AddAttribute(28, "for", "remind-email");
        // The label text is HTML taken from the content settings, not a fixed string.
        builder.AddContent(29, new MarkupString(_settingService.GetContentSettings().ForgetContent));
        builder.CloseElement();
        builder.AddMarkupContent(30, "\n                            ");
        builder.OpenElement(31, "input");
        builder.AddAttribute(32, "type", "email");
        builder.AddAttribute(33, "class", "form-control");
        builder.AddAttribute(34, "id", "remind-email");
        builder.AddAttribute(35, "name", "remind-email");
        builder.AddAttribute(36, "required");
        builder.AddAttribute(37, "value", BindConverter.FormatValue(Email));
        // Writes the input's value to Email on change. SetUpdatesAttributeName tells the renderer
        // that the browser updates "value" itself.
        builder.AddAttribute(38, "onchange", EventCallback.Factory.CreateBinder(this, value => Email = value, Email));
        builder.SetUpdatesAttributeName("value");
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(39, "\n\n                        ");
        builder.OpenElement(40, "button");
        builder.AddAttribute(41, "type", "submit");
        builder.AddAttribute(42, "class", "btn general");
        // The click calls OnSend directly; no form element encloses the button.
        builder.AddAttribute(43, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OnSend));
        builder.AddMarkupContent(44, "<span>送出</span>");
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(45, "\n\n    ");
        builder.OpenComponent<Footer>(46);
        builder.CloseComponent();
        builder.CloseElement();
    }
}
