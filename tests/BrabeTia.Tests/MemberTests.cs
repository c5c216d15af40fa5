/*
 * MemberBrowser is a bunit context that renders the public member pages on the running site's
 * services. Anything it does not register itself comes from a scope of the site, it is signed in
 * as the seeded member, and it renders a toast host whose markup tests read. The tests use it,
 * together with plain HTTP clients on the site, to cover password reset through the mail pickup
 * folder, the member centre, the cart service and cart page, sign-up checkout with promotions, the
 * order actions, cancelling, voucher cash-out and the ECPay logistics callbacks. They share one
 * SiteFactory, so each test puts back what it changes: the password, a session's limit,
 * promotions, coupon use and the voucher setting.
 */
using System.Net;
using System.Security.Claims;
using System.Text;
using System.Text.RegularExpressions;
using Blazored.LocalStorage;
using Blazored.Toast;
using Blazored.Toast.Configuration;
using BrabeTia.Context;
using BrabeTia.Models.Orders;
using BrabeTia.Models.WebSites;
using BrabeTia.Public.PublicApp.Cart;
using BrabeTia.Public.PublicApp.ForgetPwd;
using BrabeTia.Public.PublicApp.Members;
using BrabeTia.Public.PublicApp.Members.Datas;
using BrabeTia.Service.Core;
using BrabeTia.Service.WebSites.InterFaces;
using Bunit;
using FluentEcpay;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Server.ProtectedBrowserStorage;
using Microsoft.AspNetCore.DataProtection;
using Microsoft.JSInterop;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using MudBlazor.Services;
using static BrabeTia.Tests.Waits;

namespace BrabeTia.Tests;

/// <summary>
/// The seeded member's browser on the running site: pages render with the site's own services,
/// bunit stands in for the browser's script, storage and sign-in.
/// </summary>
public class MemberBrowser : BunitContext
{
    /// <summary>
    /// Rendered once in the constructor, so toasts raised by any page rendered later in this
    /// context show in its markup.
    /// </summary>
    public IRenderedComponent<BlazoredToasts> Toasts { get; }

    public MemberBrowser(SiteFactory site)
    {
        // In loose mode a JS call that has no setup returns a default value instead of failing the
        // render.
        JSInterop.Mode = JSRuntimeMode.Loose;
        Services.AddMudServices();
        Services.AddBlazoredToast();
        Services.AddBlazoredLocalStorage();
        Services.AddBlazoredSessionStorage();
        // The site scope provides the database context, data protection and the services the pages
        // inject.
        var scope = site.Services.CreateScope();
        // Storage is protected with the site's own data protection provider, through bunit's JS
        // runtime.
        Services.AddScoped(e => new ProtectedLocalStorage(e.GetRequiredService<IJSRuntime>(), scope.ServiceProvider.GetRequiredService<IDataProtectionProvider>()));
        Services.AddScoped(e => new UserService(e, scope.ServiceProvider.GetRequiredService<IDbContextFactory<BrabeTiaContext>>()));
        // Services not registered above are resolved from the site's scope.
        Services.AddFallbackServiceProvider(scope.ServiceProvider);
        // The seeded member is found by email; its user name and id become the signed-in identity.
        var member = scope.ServiceProvider.GetRequiredService<BrabeTiaContext>().Users.First(e => e.Email == "member@brabetia.local");
        var auth = AddAuthorization();
        auth.SetAuthorized(member.UserName);
        auth.SetRoles("Member");
        // The NameIdentifier claim holds the user's id; the pages use it to find the member's own
        // rows.
        auth.SetClaims(new Claim(ClaimTypes.NameIdentifier, member.Id.ToString()));
        Toasts = Render<BlazoredToasts>();
    }

    /// <summary>
    /// The full URI of the last navigation, which tests compare with EndsWith.
    /// </summary>
    public string Location => Services.GetRequiredService<NavigationManager>().Uri;
}

/// <summary>
/// One SiteFactory is shared by these tests through the class fixture.
/// </summary>
public class MemberTests(SiteFactory site) : IClassFixture<SiteFactory>
{
    // The mails in the pickup folder whose subject is the given one.
    string[] Mails(string subject) => Directory.Exists(Path.Combine(site.Folder, "mail"))
        ? Directory.GetFiles(Path.Combine(site.Folder, "mail")).Select(File.ReadAllText)
            .Where(e => Regex.Matches(e, @"=\?utf-8\?B\?([^?]+)\?=").Any(m => Encoding.UTF8.GetString(Convert.FromBase64String(m.Groups[1].Value)) == subject)).ToArray()
        : [];

    [Fact]
    public async Task ForgottenPasswordMailLinksToAResetThatSetsANewPassword()
    {
        using var browser = new MemberBrowser(site);
        var forget = browser.Render<Forget>();
        forget.Find("#remind-email").Change("member@brabetia.local");
        forget.Find("button.general").Click();
        string mail = null;
        // Polls up to 60 times, 500 ms apart, so about 30 seconds, until the reset mail is
        // written.
        for (var i = 0; i < 60 && mail == null; i++, await Task.Delay(500))
            mail = Mails("BrabeTia 密碼重設信件").FirstOrDefault();
        // The body follows the first blank line and is base64 with line breaks, so whitespace is
        // removed before decoding.
        var body = Encoding.UTF8.GetString(Convert.FromBase64String(Regex.Replace(mail.Split("\r\n\r\n", 2)[1], @"\s", "")));
        // The reset code is the 36-character Guid in the link.
        var code = Regex.Match(body, @"/public/reset/([0-9a-f-]{36})").Groups[1].Value;
        // The link is built on the site's own address, not on the one the page was opened at.
        Assert.Contains("href='http://localhost:5000/public/reset/" + code, body);

        // The reset page takes the code as its guid parameter, as the link would give it.
        var reset = browser.Render<Reset>(p => p.Add(e => e.guid, code));
        reset.Find("#reset-password").Change("Fresh#2026");
        reset.Find("#reset-password2").Change("Fresh#2026");
        reset.Find("button.general").Click();
        // A successful reset sends the browser to the login page.
        Eventually(() => Assert.EndsWith("/public/login", browser.Location));

        // Signing in with the new password redirects to the member page.
        var signIn = await site.Browser().PostAsync("/public/login", new FormUrlEncodedContent(new Dictionary<string, string>
        {
            ["account"] = "member@brabetia.local", ["password"] = "Fresh#2026",
        }));
        Assert.Equal("/Public/Member", signIn.Headers.Location?.OriginalString);
        // The link works once; the old password is gone.
        var used = browser.Render<Reset>(p => p.Add(e => e.guid, code));
        used.WaitForAssertion(() => Assert.Contains("連結已失效", used.Markup));
        // The first reset form is submitted again with its code already used, and refused with a
        // toast.
        reset.Find("button.general").Click();
        browser.Toasts.WaitForAssertion(() => Assert.Contains("連結已失效", browser.Toasts.Markup));
        using var scope = site.Services.CreateScope();
        var users = scope.ServiceProvider.GetRequiredService<Microsoft.AspNetCore.Identity.UserManager<Models.Core.UserInfo>>();
        var member = await users.FindByEmailAsync("member@brabetia.local");
        // The old password no longer works after the reset.
        Assert.False(await users.CheckPasswordAsync(member, "Member#2026"));
        // The seeded password is put back so other tests can still sign in with it.
        member.PasswordHash = users.PasswordHasher.HashPassword(member, "Member#2026");
        await users.UpdateAsync(member);
    }

    [Fact]
    public async Task MemberCentreShowsProfileOrdersWithTheirDetailsRegistrationsAndVouchers()
    {
        // The /orders path opens the member centre with the orders tab active.
        var html = await SiteFactory.Page(await site.Member(), "/Public/Member/orders");
        Assert.Contains("value=\"王小明\"", html);
        Assert.Contains("202501100001", html);
        Assert.Contains("ATM轉帳", html);
        Assert.Contains("宅配", html);
        Assert.Contains("有機綠茶", html);
        Assert.Contains("<span>小計:</span>$960", html);
        Assert.Contains("7-ELEVEN -7-ELEVEN 建成門市", html);
        Assert.Contains("採茶體驗營", html);
        Assert.Contains("購物金餘額", html);
        Assert.Contains("class=\"tab-pane fade show active\" id=\"tab-orders\"", html);

        // A new password typed in the profile is saved; the old one is refused, and saving it
        // back works again.
        using var browser = new MemberBrowser(site);
        // Signing in redirects, so the Location header tells success from failure.
        async Task<string> SignIn(string password) => (await site.Browser().PostAsync("/public/login", new FormUrlEncodedContent(new Dictionary<string, string>
        {
            ["account"] = "member@brabetia.local", ["password"] = password,
        }))).Headers.Location?.OriginalString;
        // The second round changes the password back, so the member ends with the seeded password.
        foreach (var (password, old) in new[] { ("Centre#2026", "Member#2026"), ("Member#2026", "Centre#2026") })
        {
            // The profile is loaded fresh each round, so the second round works on the saved
            // state.
            var profile = browser.Render<MemberData>(p => p.Add(e => e.data, site.Db(c => c.NumberInfo.AsNoTracking().Single(e => e.NumberInfoKey == 1))));
            profile.Find("#changePassword").Change(password);
            profile.Find("form").Submit();
            profile.WaitForAssertion(() => Assert.Contains("儲存成功", profile.Markup));
            Assert.Equal("/Public/Member", await SignIn(password));
            Assert.NotEqual("/Public/Member", await SignIn(old));
        }
    }

    [Fact]
    public void CartEditsChangeOnlyTheMembersLinesAndABundleGoesAsAWhole()
    {
        var bundle = Guid.NewGuid();
        var lines = site.Db(c =>
        {
            // Three lines are member 1's and one is member 2's; the second and third share one
            // bundle id and each has its own ProductGroupId.
            var rows = new[] { 1, 1, 1, 2 }.Select((member, i) => new ShopCar
            {
                MemberId = member, ProductKey = 1, ProductDetailKey = 1, Qty = 1, SpecialPrice = 480,
                ShopCarGroupId = i is 1 or 2 ? bundle : null, ProductGroupId = i is 1 or 2 ? Guid.NewGuid() : null,
            }).ToList();
            c.ShopCar.AddRange(rows);
            return rows;
        });
        using var scope = site.Services.CreateScope();
        var cart = scope.ServiceProvider.GetRequiredService<ICartService>();
        cart.Update(new ShopCar { ShopCarKey = lines[0].ShopCarKey, Qty = 3, ColorDesc = "綠", Size = "150g", ProductDetailKey = 1, SpecialPrice = 480 }, 1);
        // This line belongs to member 2, so an update made as member 1 leaves its quantity at 1.
        cart.Update(new ShopCar { ShopCarKey = lines[3].ShopCarKey, Qty = 9 }, 1);
        // The bundle's quantity is set on both of its lines, giving {3, 2, 2, 1} across the four.
        cart.UpdateGroupQty(new ShopCar { ShopCarGroupId = bundle, Qty = 2 }, 1);
        var qty = site.Db(c => c.ShopCar.AsNoTracking().ToDictionary(e => e.ShopCarKey, e => e.Qty));
        Assert.Equal(new decimal[] { 3, 2, 2, 1 }, lines.Select(e => qty[e.ShopCarKey]));

        // Deleting one bundle line with its group id removes the whole bundle, both the second and
        // third lines.
        cart.Delete(new ShopCar { ShopCarKey = lines[1].ShopCarKey, ShopCarGroupId = bundle }, 1);
        // Member 2's line is not deleted by member 1, so the first and fourth lines are left.
        cart.Delete(new ShopCar { ShopCarKey = lines[3].ShopCarKey }, 1);
        var left = site.Db(c => c.ShopCar.Select(e => e.ShopCarKey).ToList());
        Assert.Equal(new[] { lines[0].ShopCarKey, lines[3].ShopCarKey }, lines.Select(e => e.ShopCarKey).Intersect(left));
    }

    [Fact]
    public void TheCartPageChangesALinesColourAndQuantityAndDropsADeletedLine()
    {
        var lines = site.Db(c =>
        {
            var rows = new[]
            {
                new ShopCar { MemberId = 1, ProductKey = 1, ProductDetailKey = 1, ProductName = "有機綠茶", ColorDesc = "綠", Size = "150g", Qty = 1, StandardPrice = 600, SpecialPrice = 480, CreatedTime = DateTime.Now },
                new ShopCar { MemberId = 1, ProductKey = 2, ProductDetailKey = 2, ProductName = "手工果醬", ColorDesc = "紅", Size = "250g", Qty = 1, StandardPrice = 350, SpecialPrice = 300, CreatedTime = DateTime.Now },
            };
            c.ShopCar.AddRange(rows);
            return rows;
        });
        using var browser = new MemberBrowser(site);
        var cart = browser.Render<Check>();
        // Each line's li is found from its #shopcart-{key} element, so cells are looked up per
        // line.
        AngleSharp.Dom.IElement Row(int key) => cart.Find($"#shopcart-{key}").Closest("li");
        // The colour select shows after the cart loads, so the change is retried until it exists.
        cart.WaitForAssertion(() => Row(lines[0].ShopCarKey).QuerySelector("select[name=color]").Change("金"));
        // After the colour change the size list is reloaded and offers 300g.
        cart.WaitForAssertion(() => Assert.Contains("300g", Row(lines[0].ShopCarKey).QuerySelector("select[name=size]").TextContent));
        Assert.Contains("小計:$880", Row(lines[0].ShopCarKey).TextContent);
        // The colour change saves the line with the product detail of the new colour.
        Eventually(() => Assert.Equal(3, site.Db(c => c.ShopCar.Single(e => e.ShopCarKey == lines[0].ShopCarKey).ProductDetailKey)));
        // A cleared quantity leaves the line as it is; a number is saved.
        Row(lines[0].ShopCarKey).QuerySelector("input[type=number]").Change("");
        cart.WaitForAssertion(() => Row(lines[0].ShopCarKey).QuerySelector("input[type=number]").Change("3"));
        Eventually(() => Assert.Equal(3, site.Db(c => c.ShopCar.Single(e => e.ShopCarKey == lines[0].ShopCarKey).Qty)));

        Row(lines[1].ShopCarKey).QuerySelector(".btn-remove").Click();
        // The removed line leaves the page and then the database.
        cart.WaitForAssertion(() => Assert.Empty(cart.FindAll($"#shopcart-{lines[1].ShopCarKey}")));
        Eventually(() => Assert.False(site.Db(c => c.ShopCar.Any(e => e.ShopCarKey == lines[1].ShopCarKey))));
        // The other line is deleted so later cart tests start from their own rows.
        site.Db(c => c.ShopCar.Where(e => e.ShopCarKey == lines[0].ShopCarKey).ExecuteDelete());
    }

    int NewSignUp() => site.Db(c =>
    {
        var signUp = new SignUp { ActivityKey = 1, ActivitySettingKey = 1, ContactName = "王小明", StatusCode = 0 };
        c.SignUp.Add(signUp);
        // Saving first gives the sign-up its generated key, which the two detail rows refer to.
        c.SaveChanges();
        c.SignUpDetail.AddRange(new SignUpDetail { SignUpKey = signUp.SignUpKey, ActivityChargeKey = 1 }, new SignUpDetail { SignUpKey = signUp.SignUpKey, ActivityChargeKey = 1 });
        return signUp.SignUpKey;
    });

    [Fact]
    public void SignUpCheckoutAppliesPromotionsAndRefusesACouponThatConflicts()
    {
        var (auto, coupon) = site.Db(c =>
        {
            // An automatic promotion: 100 off at 1000, counted on the total before discounts.
            var a = new Promotion { PromotionId = Guid.NewGuid(), PromotionName = "滿千折百", CouponType = 0, TargetNumber = 1000, DiscountNumber = 100, ExcuteSeq = 1, CountWithDiscountBefore = true, SDate = DateTime.Today.AddDays(-1), EDate = DateTime.Today.AddDays(1) };
            // A coupon of 50 off, usable once, applied after the automatic one by ExcuteSeq.
            var b = new Promotion { PromotionId = Guid.NewGuid(), PromotionName = "茶友折50", CouponType = 7, CouponNo = "TEA50", IsCoupon = true, DiscountNumber = 50, LimitedCount = 1, ExcuteSeq = 2, SDate = DateTime.Today, EDate = DateTime.Today };
            c.Promotion.AddRange(a, b);
            return (a, b);
        });
        string Checkout(string total)
        {
            using var browser = new MemberBrowser(site);
            var pay = browser.Render<PaymentActivityForm>(p => p.Add(e => e.OrderNo, NewSignUp().ToString()));
            // The coupon box shows after the form loads, so typing into it is retried.
            pay.WaitForAssertion(() => pay.Find("#coupon").Input("TEA50"));
            pay.FindAll("button").First(e => e.TextContent == "使用").Click();
            // The coupon's handler ends by clearing the box; the page renders once it returns.
            Eventually(() => browser.JSInterop.VerifyInvoke("clearData"));
            pay.WaitForAssertion(() => Assert.Contains(total, pay.Find(".detail-info").TextContent));
            return pay.Find(".detail-info").TextContent;
        }
        // With both promotions applied the total is $850.
        var applied = Checkout("$850");
        Assert.Contains("滿千折百", applied);
        Assert.Contains("茶友折50", applied);

        // The conflict row links the automatic promotion to the coupon; the checkout then keeps
        // the automatic one, so the total is $900, 50 more.
        site.Db(c => c.PromotionConflict.Add(new PromotionConflict { PromotionKey = auto.PromotionKey, ToPromotionKey = coupon.PromotionKey, ExcludeType = 0 }));
        Assert.DoesNotContain("茶友折50", Checkout("$900"));

        // Entered by leaving the box, a coupon the member has used up is refused as by the button.
        var used = site.Db(c =>
        {
            // Member 1 has already used this coupon once, its LimitedCount.
            c.CouponUsed.Add(new CouponUsed { CouponNo = "TEA30", NumberInfoId = 1 });
            return c.Promotion.Add(new Promotion { PromotionId = Guid.NewGuid(), PromotionName = "茶友折30", CouponType = 0, CouponNo = "TEA30", IsCoupon = true, DiscountNumber = 30, LimitedCount = 1, CountWithDiscountBefore = true, SDate = DateTime.Today, EDate = DateTime.Today }).Entity;
        });
        using (var browser = new MemberBrowser(site))
        {
            var pay = browser.Render<PaymentActivityForm>(p => p.Add(e => e.OrderNo, NewSignUp().ToString()));
            // A change event on the box, not the button, is what sends the code here.
            pay.WaitForAssertion(() => pay.Find("#coupon").Change("TEA30"));
            browser.Toasts.WaitForAssertion(() => Assert.Contains("優惠代碼使用次數已達上限", browser.Toasts.Markup));
        }
        // The use and the three promotions are removed so other tests on this site are not
        // affected.
        site.Db(c => c.CouponUsed.Where(e => e.CouponNo == "TEA30").ExecuteDelete());
        site.Db(c => c.Promotion.Where(e => e.PromotionKey == auto.PromotionKey || e.PromotionKey == coupon.PromotionKey || e.PromotionKey == used.PromotionKey).ExecuteDelete());
    }

    [Fact]
    public void AFullSessionRefusesTheSignUpOrder()
    {
        var paid = site.Db(c => c.SignUp.Count(e => e.ActivitySettingKey == 1 && e.StatusCode == 1));
        // The limit is set to the number already paid, so the session has no place left.
        site.Db(c => c.ActivitySetting.Where(e => e.ActivitySettingKey == 1).ExecuteUpdate(s => s.SetProperty(e => e.LimitCount, paid)));
        var orders = site.Db(c => c.OrderMaster.Count());
        using var browser = new MemberBrowser(site);
        var signUp = NewSignUp();
        var pay = browser.Render<PaymentActivityForm>(p => p.Add(e => e.OrderNo, signUp.ToString()));
        pay.WaitForAssertion(() => pay.FindAll("button").First(e => e.TextContent == "確認報名付款").Click());
        browser.Toasts.WaitForAssertion(() => Assert.Contains("此時段報名人數已滿", browser.Toasts.Markup));
        // The refused sign-up creates no order.
        Assert.Equal(orders, site.Db(c => c.OrderMaster.Count()));
        // The sign-up stays at status 0.
        Assert.Equal(0, site.Db(c => c.SignUp.First(e => e.SignUpKey == signUp).StatusCode));
        // The limit is put back to 20 for the other tests.
        site.Db(c => c.ActivitySetting.Where(e => e.ActivitySettingKey == 1).ExecuteUpdate(s => s.SetProperty(e => e.LimitCount, 20)));
    }

    [Fact]
    public void OrdersOfferCancelUntilShippedThenReturnWithinTheWindow()
    {
        using var browser = new MemberBrowser(site);
        string Action(int status, DateTime? shipped = null, DateTime? paper = null)
            => browser.Render<OrderItem>(p => p.Add(e => e.data, new OrderMaster { OrderNo = "X", StatusCode = status, ShipToDate = shipped, CreateShipPaperDate = paper }))
                .FindAll(".pd-rtable-cell.td")[6].TextContent;
        Assert.Contains("取消", Action(0));
        Assert.Contains("取消", Action(1));
        // Status 2 offers neither cancel nor return, only the label.
        Assert.Equal("取消/退貨:", Action(2));
        // Six days after shipping a return can still be asked; eight days is too late, so the
        // window ends between the two.
        Assert.Contains("申請退貨", Action(4, shipped: DateTime.Now.AddDays(-6)));
        Assert.Contains("已過退貨期限", Action(4, shipped: DateTime.Now.AddDays(-8)));
        // Without a ship date, the shipping paper's date is used for the window.
        Assert.Contains("申請退貨", Action(3, paper: DateTime.Now.AddDays(-8)));
        // With both dates set, the ship date decides, so a recent paper date does not reopen the
        // window.
        Assert.Contains("已過退貨期限", Action(3, shipped: DateTime.Now.AddDays(-8), paper: DateTime.Now.AddDays(-1)));
        Assert.Equal("取消/退貨:", Action(5, shipped: DateTime.Now));
    }

    [Fact]
    public async Task CancellingAnUnpaidOrderMarksItCancelledAndSchedulesItsMail()
    {
        using var scope = site.Services.CreateScope();
        var settings = scope.ServiceProvider.GetRequiredService<SettingService>();
        var voucher = settings.GetGiftVoucherSetting();
        // BackUse is turned off for this test and turned back on in the finally block, even if an
        // assertion fails.
        voucher.BackUse = false;
        await settings.SaveGiftVoucherSetting(voucher);
        try
        {
            using var browser = new MemberBrowser(site);
            var cancel = browser.Render<CancelApply>(p => p.Add(e => e.key, 4));
            cancel.WaitForAssertion(() => cancel.FindAll("a.cancel").Single().Click());
            // The page goes back to the member centre once the order is cancelled.
            Eventually(() => Assert.EndsWith("/public/Member", browser.Location));
            // The cancelled order gets status -1.
            Assert.Equal(-1, site.Db(c => c.OrderMaster.First(e => e.OrderMasterKey == 4).StatusCode));
            // The cancel mail is queued as a Hangfire scheduled job, with the order key as its
            // first argument.
            Assert.Contains(Hangfire.JobStorage.Current.GetMonitoringApi().ScheduledJobs(0, 1000),
                e => e.Value.Job.Method.Name == "SendCancelApply" && (int)e.Value.Job.Args[0] == 4);

            // Another customer's order is not cancelled.
            var other = site.Db(c => c.OrderMaster.Add(new OrderMaster { OrderMasterId = Guid.NewGuid(), OrderNo = "202612170099", NumberInfoKey = 2, PayType = 4, CreatedTime = DateTime.Now }).Entity);
            using var stranger = new MemberBrowser(site);
            var foreign = stranger.Render<CancelApply>(p => p.Add(e => e.key, other.OrderMasterKey));
            foreign.WaitForAssertion(() => foreign.FindAll("a.cancel").Single().Click());
            Eventually(() => Assert.EndsWith("/public/Member", stranger.Location));
            // The other customer's order stays at status 0.
            Assert.Equal(0, site.Db(c => c.OrderMaster.First(e => e.OrderMasterKey == other.OrderMasterKey).StatusCode));
        }
        finally
        {
            voucher.BackUse = true;
            await settings.SaveGiftVoucherSetting(voucher);
        }
    }

    [Fact]
    public void VoucherCashOutIsRequestedAndMailedOnceAtATime()
    {
        // The member's balance becomes 300 for this test.
        site.Db(c => c.GiftVoucher.Add(new GiftVoucher { MemberKey = 1, GiftVoucherAmount = 300 }));
        using var browser = new MemberBrowser(site);
        void Apply(int amount, string answer)
        {
            var page = browser.Render<GiftVoucherDatas>();
            // The page shows the 300 balance before the form is filled.
            page.WaitForAssertion(() => Assert.Contains("$300", page.Find(".voucher-total").TextContent));
            foreach (var (id, value) in new[] { ("#BankNo", "812"), ("#BankName", "台新銀行"), ("#AccountNo", "12345678901234"), ("#AccountName", "王小明") })
                page.Find(id).Change(value);
            page.Find("#ApplyGiftVoucherApply").Change(amount.ToString());
            page.FindAll("button").First(e => e.TextContent == "送出申請").Click();
            browser.Toasts.WaitForAssertion(() => Assert.Contains(answer, browser.Toasts.Markup));
        }
        // 400 is more than the 300 left, so it is refused.
        Apply(400, "金額超過目前剩餘");
        Apply(200, "成功送出申請");
        // The 200 request is still pending, so a second one of 100 is refused.
        Apply(100, "目前有一筆購物金轉現尚未通過。");
        var requests = site.Db(c => c.GiftVoucherApplyMaster.ToList());
        Assert.Equal(200, Assert.Single(requests).ApplyGiftVoucherApply);
        // Only one cash-out mail is sent, for the accepted request.
        Eventually(() => Assert.Single(Mails("BrabeTia 購物金轉現申請")));
    }

    static FormUrlEncodedContent Signed(Dictionary<string, string> values, string key = "5294y06JbISpM5x9")
    {
        // FluentEcpay's CheckMac computes the MD5 MAC over the values with the hash key and IV; a
        // test passes another key to get a MAC the site refuses.
        values["CheckMacValue"] = CheckMac.GetValue(values, key, "v77hoKGq4kWxNNIS", EHashAlgorithm.MD5);
        return new FormUrlEncodedContent(values);
    }

    [Fact]
    public async Task LogisticsCallbacksCheckTheirMacAndRecordTheShipment()
    {
        var client = site.Browser();
        Dictionary<string, string> Created() => new()
        {
            ["AllPayLogisticsID"] = "1900001", ["BookingNote"] = "", ["CVSPaymentNo"] = "C1900001", ["CVSValidationNo"] = "0001", ["MerchantTradeNo"] = "202501050001", ["RtnCode"] = "300",
        };
        // A wrong MAC gets 400, and order 5 gets no logistics id.
        Assert.Equal(HttpStatusCode.BadRequest, (await client.PostAsync("/Payment/LogisticsResultStore", Signed(Created(), "wrong-key"))).StatusCode);
        Assert.Null(site.Db(c => c.OrderMaster.First(e => e.OrderMasterKey == 5).AllPayLogisticsID));

        var created = await client.PostAsync("/Payment/LogisticsResultStore", Signed(Created()));
        // The answer page is HTML-encoded, so it is decoded before the text is checked.
        Assert.Contains("已建立超商物流訂單", WebUtility.HtmlDecode(await created.Content.ReadAsStringAsync()));
        // RtnCode 2067 on the logistics status callback marks the parcel as at the store.
        var arrived = await client.PostAsync("/Payment/LogisticsInfo", Signed(new() { ["MerchantTradeNo"] = "202501050001", ["RtnCode"] = "2067", ["RtnMsg"] = "到店" }));
        Assert.Equal("1|OK", await arrived.Content.ReadAsStringAsync());
        var order = site.Db(c => c.OrderMaster.AsNoTracking().First(e => e.OrderMasterKey == 5));
        // The two callbacks together record the logistics id, the payment number, status 3 and the
        // status message.
        Assert.Equal(("1900001", "C1900001", 3, "到店"), (order.AllPayLogisticsID, order.CVSPaymentNo, order.StatusCode, order.ShipStatusName));
        // The ship date is set at the time of the status callback.
        Assert.True(order.ShipToDate > DateTime.Now.AddMinutes(-1));
    }

    [Fact]
    public async Task TheStorePickedOnTheMapGoesBackToTheCheckout()
    {
        var response = await site.Browser().PostAsync("/Payment/ChooseStore", new FormUrlEncodedContent(new Dictionary<string, string>
        {
            ["LogisticsSubType"] = "UNIMARTC2C", ["CVSStoreID"] = "991182", ["CVSStoreName"] = "大安門市", ["CVSAddress"] = "台北市大安區",
        }));
        var html = await response.Content.ReadAsStringAsync();
        // The answer page writes the store into sessionStorage under logisticsMapReturn, which the
        // checkout page reads back.
        Assert.Matches("sessionStorage.setItem\\('logisticsMapReturn', JSON.stringify\\(\\{[^}]*\"cvsStoreID\":\"991182\"", html);
        // location.replace sends the browser on to the checkout, with the map page left out of its
        // history.
        Assert.Contains("location.replace('/public/cart/pay')", html);
    }
}
