/*
 * Starts a second web application on an in-memory TestServer that maps the reCAPTCHA and LINE Pay
 * endpoints the site calls. The site's OutsideServices setting points at it, and its default
 * HttpClient is routed to that server. The tests then run the member's checkout in a
 * MemberBrowser, post ECPay callbacks with site.Browser, send a return request that needs a
 * reCAPTCHA token fetched from the outside app, and try a LINE Pay confirm and cancel. All tests
 * share one site through the class fixture, so rows they seed stay for later tests unless a test
 * deletes them, as it does with the promotions.
 */
using System.Net;
using BrabeTia.Context;
using BrabeTia.Models.Orders;
using BrabeTia.Models.WebSites;
using BrabeTia.Public.PublicApp.Cart;
using BrabeTia.Public.PublicApp.Members;
using BrabeTia.Service.Core;
using BrabeTia.Service.ECPay;
using Bunit;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.TestHost;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Options;
using static BrabeTia.Tests.Waits;

namespace BrabeTia.Tests;

/// <summary>
/// The site with its outside-service address answered by the stand-ins (reCAPTCHA, LINE Pay) on a
/// test server of their own.
/// </summary>
public class SiteWithStandIns : SiteFactory
{
    /// <summary>
    /// This second application is built and started in the constructor and disposed after the site
    /// in Dispose.
    /// </summary>
    readonly WebApplication outside;

    public SiteWithStandIns()
    {
        var builder = WebApplication.CreateBuilder();
        // UseTestServer keeps the app in memory with no socket; it is reached only through
        // GetTestClient and the server's handler.
        builder.WebHost.UseTestServer();
        outside = builder.Build();
        outside.MapReCaptcha();
        outside.MapLinePay();
        // Constructors cannot await, so the start is waited on synchronously, before the site can
        // make its first call.
        outside.StartAsync().GetAwaiter().GetResult();
    }

    /// <summary>
    /// Tests use this client to get a reCAPTCHA token straight from the outside app, as a browser
    /// would.
    /// </summary>
    public HttpClient Outside() => outside.GetTestClient();

    protected override void ConfigureWebHost(IWebHostBuilder builder)
    {
        base.ConfigureWebHost(builder);
        builder.UseSetting("OutsideServices", "http://outside");
        // Only clients made under the default name get this handler; every request they send goes
        // to the outside TestServer.
        builder.ConfigureServices(s => s.AddHttpClient(Options.DefaultName).ConfigurePrimaryHttpMessageHandler(() => new OffRenderer(outside.GetTestServer().CreateHandler())));
    }

    // A component that waits on a call (the LINE notice of a new order) waits on the renderer of
    // its test; the test server answers off it, as a real outside service would.
    class OffRenderer(HttpMessageHandler inner) : DelegatingHandler(inner)
    {
        /// <summary>
        /// The token is also passed to Task.Run, so a request cancelled before it starts ends as a
        /// cancelled task.
        /// </summary>
        protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken token)
            => Task.Run(() => base.SendAsync(request, token), token);
    }

    protected override void Dispose(bool disposing)
    {
        // The site is disposed first, so it stops calling the outside app before that app goes
        // away.
        base.Dispose(disposing);
        outside.DisposeAsync().AsTask().GetAwaiter().GetResult();
    }
}

/// <summary>
/// The class fixture shares one site across these tests, so seeded rows such as orders and cart
/// lines are left for later tests.
/// </summary>
public class MemberPaymentTests(SiteWithStandIns site) : IClassFixture<SiteWithStandIns>
{
    [Fact]
    public async Task ProductCheckoutKeepsTheVoucherCapPlacesTheOrderAndTheSignedCallbackPaysIt()
    {
        // The cart line is 2 at 480, a total of 960. The coupon takes off 60 once, and the member
        // holds 300 in vouchers.
        var line = site.Db(c =>
        {
            c.Promotion.Add(new Promotion { PromotionId = Guid.NewGuid(), PromotionName = "茶友折60", CouponType = 7, CouponNo = "TEA60", IsCoupon = true, DiscountNumber = 60, LimitedCount = 1, SDate = DateTime.Today, EDate = DateTime.Today });
            c.GiftVoucherHistory.Add(new GiftVoucherHistory { GiftVoucherHistoryId = Guid.NewGuid(), MemberKey = 1, GiftVoucherAmount = 300, HistoryType = (short)GiftVoucherType.Give, sDate = DateTime.Today, eDate = DateTime.Today.AddDays(30) });
            c.GiftVoucher.Add(new GiftVoucher { MemberKey = 1, GiftVoucherAmount = 300 });
            var l = new ShopCar { MemberId = 1, ProductKey = 1, ProductDetailKey = 1, ProductName = "有機綠茶", ProductNo = "P0001", ColorDesc = "綠", Size = "150g", Qty = 2, StandardPrice = 600, SpecialPrice = 480, CreatedTime = DateTime.Now };
            c.ShopCar.Add(l);
            return l;
        });
        using (var scope = site.Services.CreateScope())
        {
            var settings = scope.ServiceProvider.GetRequiredService<SettingService>();
            var voucher = settings.GetGiftVoucherSetting();
            (voucher.DiscountType, voucher.MaxDiscount) = (2, 0.1m);
            await settings.SaveGiftVoucherSetting(voucher);
        }

        using var browser = new MemberBrowser(site);
        // The form reads the member's cart from the local storage key shopcart, so it is set to
        // hold only this line's key.
        browser.JSInterop.Setup<string>("localStorage.getItem", "shopcart").SetResult($"[{line.ShopCarKey}]");
        var pay = browser.Render<PaymentForm>();
        pay.WaitForAssertion(() => Assert.Contains("本次最多折抵 $96", pay.Markup));
        pay.Find("#coupon").Input("TEA60");
        pay.FindAll("button").First(e => e.TextContent == "使用").Click();
        // The second pickup option is chosen; the order below then carries a shipping fee of 80.
        pay.FindAll("input[name=PickupType]")[1].Change(true);
        pay.FindAll("label").First(e => e.TextContent.Contains("同訂購人")).QuerySelector("input").Change(true);
        // Each call types an amount, applies it and presses checkout, so an amount over the cap is
        // refused at checkout time.
        void Voucher(int amount)
        {
            pay.Find("#giftvoucher").Change(amount.ToString());
            pay.FindAll("button").First(e => e.TextContent == "折抵").Click();
            pay.FindAll("button").First(e => e.TextContent == "確認結帳").Click();
        }
        Voucher(200);
        browser.Toasts.WaitForAssertion(() => Assert.Contains("購物金最多可折抵$96", browser.Toasts.Markup));
        // The refused amount of 200 wrote no card-paid order.
        Assert.Equal(0, site.Db(c => c.OrderMaster.Count(e => e.CreatedTime > DateTime.Today && e.PayType == 2)));
        Voucher(90);

        // The checkout goes on to the card payment once the order is written.
        Eventually(() => Assert.Contains("/Payment/CreditCard/", browser.Location));
        // Only the order made by this checkout is paid by card and was created after midnight
        // today.
        var order = site.Db(c => c.OrderMaster.AsNoTracking().Single(e => e.CreatedTime > DateTime.Today && e.PayType == 2));
        Assert.EndsWith("/Payment/CreditCard/" + order.OrderMasterId, browser.Location);
        // 960 less the coupon's 60 and the 90 in vouchers, plus 80 shipping, gives 890. Status 0
        // means the order is not paid yet.
        Assert.Equal((960m, 60m, 90m, 80m, 890m, "台北市", 0), (order.Total, order.Discount, order.GiftVoucher, order.ShipPay, order.FTotal, order.City, order.StatusCode));
        Assert.Equal(2, site.Db(c => c.OrderDetail.Single(e => e.OrderMasterId == order.OrderMasterId).Qty));
        Assert.Equal("TEA60", site.Db(c => c.CouponUsed.Single(e => e.OrderMasterId == order.OrderMasterId).CouponNo));
        // The voucher use is written as a negative history row tied to the order.
        Assert.Equal(-90, site.Db(c => c.GiftVoucherHistory.Single(e => e.OrderMasterId == order.OrderMasterId).GiftVoucherAmount));
        // Placing the order removes its line from the cart.
        Assert.False(site.Db(c => c.ShopCar.Any(e => e.ShopCarKey == line.ShopCarKey)));

        // ECPay's paid answer counts only with the CheckMacValue of the shop's keys.
        HttpContent Answer(string key)
        {
            var fields = new Dictionary<string, string>
            {
                ["MerchantID"] = "2000132", ["MerchantTradeNo"] = order.OrderNo, ["RtnCode"] = "1", ["RtnMsg"] = "交易成功", ["TradeNo"] = "2612130000001",
                ["TradeAmt"] = "960", ["SimulatePaid"] = "0", ["CustomField1"] = order.OrderMasterKey.ToString(), ["gwsr"] = "12345678",
            };
            // The MAC is built over every field with the given hash key, so any other key gives a
            // value the site refuses.
            fields["CheckMacValue"] = new ECPayService().BuildCheckMacValue(key, "v77hoKGq4kWxNNIS", fields, 1);
            return new FormUrlEncodedContent(fields);
        }
        var ecpay = site.Browser();
        // Each of the four ECPay callback paths refuses a wrong MAC with 400.
        foreach (var callback in new[] { "CreditCardResult", "Result", "TransferResultInfoFromEcpay", "TransferResult" })
            Assert.Equal(HttpStatusCode.BadRequest, (await ecpay.PostAsync("/Payment/" + callback, Answer("wrong-key"))).StatusCode);
        // None of the refused callbacks marked the order as paid.
        Assert.False(site.Db(c => c.OrderMaster.Single(e => e.OrderMasterKey == order.OrderMasterKey).IsPay));
        // With the shop's key the callback is accepted and answered with 1|OK.
        Assert.Equal("1|OK", await (await ecpay.PostAsync("/Payment/CreditCardResult", Answer("5294y06JbISpM5x9"))).Content.ReadAsStringAsync());
        var paid = site.Db(c => c.OrderMaster.AsNoTracking().Single(e => e.OrderMasterKey == order.OrderMasterKey));
        // The paid callback sets status 1, marks the order paid and stores ECPay's trade number.
        Assert.Equal((1, true, "2612130000001"), (paid.StatusCode, paid.IsPay, paid.TradeNo));

        // Home delivery is free once the total after the discount reaches the level.
        var (promotion, again) = site.Db(c =>
        {
            var l = new ShopCar { MemberId = 1, ProductKey = 1, ProductDetailKey = 1, ProductName = "有機綠茶", ProductNo = "P0001", Qty = 2, StandardPrice = 600, SpecialPrice = 480, CreatedTime = DateTime.Now };
            c.ShopCar.Add(l);
            // With CountWithDiscountBefore set and a target of 900, the 960 line qualifies; after
            // the 100 discount the total is 860.
            return (c.Promotion.Add(new Promotion { PromotionId = Guid.NewGuid(), PromotionName = "滿九百折百", CouponType = 0, TargetNumber = 900, DiscountNumber = 100, CountWithDiscountBefore = true, SDate = DateTime.Today, EDate = DateTime.Today }).Entity, l);
        });
        using (var scope = site.Services.CreateScope())
        {
            var ship = scope.ServiceProvider.GetRequiredService<SettingService>().GetShipSettings();
            (ship.NormalSDate, ship.NormalEDate, ship.FreeShipNormal) = (DateTime.Today, DateTime.Today, 850);
        }
        using var next = new MemberBrowser(site);
        next.JSInterop.Setup<string>("localStorage.getItem", "shopcart").SetResult($"[{again.ShopCarKey}]");
        var free = next.Render<PaymentForm>();
        // The automatic promotion is applied without any code being entered.
        free.WaitForAssertion(() => Assert.Contains("滿九百折百", free.Markup));
        free.FindAll("input[name=PickupType]")[1].Change(true);
        free.WaitForAssertion(() => Assert.Contains("運費(免運)", free.Markup));
        // The promotion is deleted so it does not change the totals of the other tests on this
        // shared site.
        site.Db(c => c.Promotion.Where(e => e.PromotionKey == promotion.PromotionKey).ExecuteDelete());
    }

    [Fact]
    public async Task AReturnRequestNeedsAReCaptchaTokenAndMarksTheOrder()
    {
        // Order 5 shipped two days ago is within the return window, so the return form is offered.
        site.Db(c => c.OrderMaster.Where(e => e.OrderMasterKey == 5).ExecuteUpdate(s => s.SetProperty(e => e.ShipToDate, DateTime.Now.AddDays(-2))));
        var member = await site.Member();
        // The return page hooks its form submit into the reCAPTCHA script.
        Assert.Contains("onFormSubmit(event)", await SiteFactory.Page(member, "/Public/backapply/5"));
        // The controller redirects, and the redirect target tells the outcome.
        async Task<string> Send(string token, int key = 5) => (await member.PostAsync("/Order/BackApply", new FormUrlEncodedContent(new Dictionary<string, string>
        {
            ["BackReason"] = "包裝破損", ["Retreat1"] = "on", ["OrderMasterKey"] = key.ToString(), ["g-recaptcha-response"] = token,
        }))).Headers.Location?.OriginalString;

        // A token the outside app never issued sends the member to the error page, and the order
        // keeps status 4.
        Assert.Equal("/public/error", await Send("not-issued"));
        Assert.Equal(4, site.Db(c => c.OrderMaster.Single(e => e.OrderMasterKey == 5).StatusCode));
        // The outside app issues a token that its verify endpoint then accepts.
        var token = await (await site.Outside().PostAsync("/recaptcha/api2/token", null)).Content.ReadAsStringAsync();
        Assert.Equal("/Public/backapply/result/5", await Send(token));
        var order = site.Db(c => c.OrderMaster.AsNoTracking().Single(e => e.OrderMasterKey == 5));
        // An accepted request sets status 5, stores the reason and marks the order for return.
        Assert.Equal((5, "包裝破損", true), (order.StatusCode, order.BackReason, order.Retreat));
        Assert.Contains("已收到您的退貨申請", await SiteFactory.Page(member, "/Public/backapply/result/5"));

        // Another customer's order is left as it was.
        var other = site.Db(c => c.OrderMaster.Add(new OrderMaster { OrderMasterId = Guid.NewGuid(), OrderNo = "202612170098", NumberInfoKey = 2, StatusCode = 4, CreatedTime = DateTime.Now }).Entity);
        token = await (await site.Outside().PostAsync("/recaptcha/api2/token", null)).Content.ReadAsStringAsync();
        await Send(token, other.OrderMasterKey);
        order = site.Db(c => c.OrderMaster.AsNoTracking().Single(e => e.OrderMasterKey == other.OrderMasterKey));
        Assert.Equal((4, null, false), (order.StatusCode, order.BackReason, order.Retreat));
    }

    [Fact]
    public void LinePayRefusesTheConfirmAndTheRefundAndTheOrderStaysAsItWas()
    {
        var id = site.Db(c =>
        {
            // PayType 6 with a LINE transaction id makes this a LINE Pay order for the confirm and
            // cancel pages below.
            var o = new OrderMaster { OrderMasterId = Guid.NewGuid(), OrderNo = "202612130099", NumberInfoKey = 1, PayType = 6, LineTransactionId = "2026121300000099", FTotal = 300, CreatedTime = DateTime.Now };
            c.OrderMaster.Add(o);
            return o;
        });
        using var browser = new MemberBrowser(site);
        var confirm = browser.Render<ConfirmLinePay>(p => p.Add(e => e.OrderMasterId, id.OrderMasterId));
        // A refused confirm sends the browser to the cart error page.
        confirm.WaitForAssertion(() => Assert.EndsWith("/public/cart/error", browser.Location));
        var cancel = browser.Render<CancelApply>(p => p.Add(e => e.key, id.OrderMasterKey));
        cancel.Find("a.cancel").Click();
        // A refused refund shows a failure toast instead of cancelling.
        cancel.WaitForAssertion(() => Assert.Contains("取消訂單失敗", browser.Toasts.Markup));
        var order = site.Db(c => c.OrderMaster.AsNoTracking().Single(e => e.OrderMasterKey == id.OrderMasterKey));
        // Both refusals leave the order unpaid at status 0.
        Assert.Equal((0, false), (order.StatusCode, order.IsPay));
    }
}
