/*
 * Runs back-office behaviour against the shared site fixture: page tests fetch prerendered HTML
 * through the admin-signed-in client, and service tests open a scope, seed rows through the
 * scope's BrabeTiaContext, call a service from the same scope and read the outcome back through
 * that context. Where a service changes a row the test already holds, the tracker is cleared
 * first, because EF Core's default tracking query hands back the already tracked instance with its
 * old values. The mail assertions read files from the pickup folder that SiteFactory points the
 * site at.
 */
using BrabeTia.Context;
using BrabeTia.Models.EPaper;
using BrabeTia.Models.Orders;
using BrabeTia.Models.WebSites;
using BrabeTia.Service.ECPay;
using BrabeTia.Service.EPaper;
using BrabeTia.Service.GiftVoucher;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Primitives;

namespace BrabeTia.Tests;

/// <summary>Orders, vouchers, e-papers and production areas of the back office.</summary>
public class OrderVoucherTests(SiteFactory site) : IClassFixture<SiteFactory>
{
    /// <summary>
    /// Resolving from the test's own scope means the context and the services share the scope's
    /// lifetime and are disposed with it.
    /// </summary>
    T Get<T>(IServiceScope scope) => scope.ServiceProvider.GetRequiredService<T>();

    /// <summary>
    /// A negative amount is recorded as a ShopUse and any other amount as a Give, and CreatedTime
    /// is set to the start of validity. For example, -80 becomes a ShopUse dated at its sDate.
    /// </summary>
    static GiftVoucherHistory History(int member, decimal amount, DateTime from, DateTime to, Guid? order = null) => new()
    {
        GiftVoucherHistoryId = Guid.NewGuid(), MemberKey = member, GiftVoucherAmount = amount, sDate = from, eDate = to, CreatedTime = from,
        HistoryType = (int)(amount < 0 ? GiftVoucherType.ShopUse : GiftVoucherType.Give), OrderMasterId = order,
    };

    [Fact]
    public async Task OrderPageLoadsTheOrderOfItsRoute()
    {
        // The GUID in the route selects the seeded order, and the page must show that order's
        // number heading and its phone.
        var order = await SiteFactory.Page(await site.Admin(), "/addordermasterformember/data/00000000-0000-0000-0000-000000000902");
        Assert.Contains("訂單資料20260115000001", order);
        Assert.Contains("0912345678", order);
    }

    [Fact]
    public async Task SubscribersPageIsForTheAdminOnly()
    {
        // Without a sign-in the subscriber heading must be missing, and with the admin client it
        // must be there.
        Assert.DoesNotContain("訂閱會員", await SiteFactory.Page(site.Browser(), "/membersubscript"));
        Assert.Contains("訂閱會員", await SiteFactory.Page(await site.Admin(), "/membersubscript"));
    }

    [Fact]
    public async Task ProductionAreaClassOpensOnItsDataPage()
    {
        var html = await SiteFactory.Page(await site.Admin(), "/productionareaclass/data/00000000-0000-0000-0000-000000000601");
        Assert.Contains("北部產區", html);
    }

    [Fact]
    public void RecountSpendsTheSoonestExpiringCreditFirstAndDropsExpiredCredit()
    {
        using var scope = site.Services.CreateScope();
        var context = Get<BrabeTiaContext>(scope);
        // The member is saved before the histories are built, so that its generated NumberInfoKey
        // exists to be used as their MemberKey.
        var member = context.NumberInfo.Add(new NumberInfo { NumberInfoId = Guid.NewGuid(), Name = "測試" }).Entity;
        context.SaveChanges();
        var now = DateTime.Now;
        var late = History(member.NumberInfoKey, 100, now.AddDays(-10), now.AddDays(30));
        var soon = History(member.NumberInfoKey, 60, now.AddDays(-10), now.AddDays(5));
        var expired = History(member.NumberInfoKey, 40, now.AddDays(-20), now.AddDays(-1));
        // The use carries an order id, and its end of DateTime.MaxValue keeps it from ever
        // counting as expired.
        var use = History(member.NumberInfoKey, -80, now.AddDays(-2), DateTime.MaxValue, Guid.NewGuid());
        context.GiftVoucherHistory.AddRange(late, soon, expired, use);
        context.SaveChanges();

        var service = Get<GiftVoucherService>(scope);
        // Recounting spends credits in order of expiry: the 40 that ends yesterday was still valid
        // two days ago, then the 60 that ends in five days.
        service.ReCountGiftVoucher(member.NumberInfoKey);
        // The 40 that has expired since is spent first (valid on the day of use), then 40 of the
        // 60; what is left and still valid today is 100 + 20.
        Assert.Equal(120, service.GetGiftVoucherTotal(member.NumberInfoKey));
        // Two debit rows of 40 each, both tied back to the use's order.
        var debits = context.GiftVoucherDebitHistory.Where(e => e.MemberKey == member.NumberInfoKey).ToList();
        Assert.Equal(new[] { 40m, 40m }, debits.Select(e => e.GiftVoucherDebitAmount));
        Assert.All(debits, e => Assert.Equal(use.OrderMasterId, e.OrderMasterId));

        // After the order's use is taken back and the member is recounted, 100 + 60 = 160 remains.
        // The expired 40 stays out, and the member has no debit rows left.
        service.BackGiftVoucher(use.OrderMasterId.Value, 0);
        service.ReCountGiftVoucher(member.NumberInfoKey);
        Assert.Equal(160, service.GetGiftVoucherTotal(member.NumberInfoKey));
        Assert.Empty(context.GiftVoucherDebitHistory.Where(e => e.MemberKey == member.NumberInfoKey));
    }

    [Fact]
    public async Task CancellingAndReturningChangeTheOrderOnlyWhenAllowed()
    {
        using var scope = site.Services.CreateScope();
        var context = Get<BrabeTiaContext>(scope);
        var cards = Get<CreditCardService>(scope);
        // The seeded order is looked up by its number.
        var unpaid = context.OrderMaster.Single(e => e.OrderNo == "20260120000001");
        // An unpaid order has nothing to refund, so cancelling needs no call to ECPay.
        Assert.True((await cards.CancelPay(unpaid.OrderMasterKey)).status);

        var admin = context.Users.Single(e => e.UserName == "admin@brabetia.local");
        // The return is made as the admin with a reason, and it must succeed with an empty
        // message.
        var returned = await cards.CallBack(unpaid.OrderMasterKey, admin, "營業人退貨");
        Assert.True(returned.Result);
        Assert.Equal("", returned.Message);
        // Clearing the tracker makes the next query read the status that the return wrote, not the
        // copy loaded above.
        context.ChangeTracker.Clear();
        Assert.Equal(6, context.OrderMaster.Single(e => e.OrderNo == "20260120000001").StatusCode);
        // A second return on the same order is refused.
        Assert.False((await cards.CallBack(unpaid.OrderMasterKey, admin, "營業人退貨")).Result);
        // The return mails the admin, and the mail lands as a file in the pickup folder.
        var mails = Directory.GetFiles(Path.Combine(site.Folder, "mail")).Select(File.ReadAllText).ToList();
        Assert.Contains(mails, e => e.Contains("To: admin@brabetia.local"));
    }

    [Fact]
    public void SendJobMailsEachRecipientOnceAndCreditsMemberRecipients()
    {
        using var scope = site.Services.CreateScope();
        var context = Get<BrabeTiaContext>(scope);
        var template = context.EpaperTemplate.Add(new EpaperTemplate { EpaperTemplateId = Guid.NewGuid(), TemplateName = "月報", HtmlContent = "<p>本月新品</p>" }).Entity;
        context.SaveChanges();
        // Each member recipient of this job is to be credited 30.
        var job = context.SendJob.Add(new SendJob { SendJobId = Guid.NewGuid(), SendJobName = "一月電子報", EpaperTemplateKey = template.EpaperTemplateKey, GiftVoucherAmount = 30 }).Entity;
        context.SaveChanges();
        // The second recipient is linked to this member through CustomerId and uses the member's
        // email. The first recipient has an address only.
        var member = context.NumberInfo.First();
        context.SendJobTos.AddRange(
            new SendJobTos { SendJobTosId = Guid.NewGuid(), SendJobKey = job.SendJobKey, ToEmail = "reader@example.test", CustomerName = "讀者" },
            new SendJobTos { SendJobTosId = Guid.NewGuid(), SendJobKey = job.SendJobKey, ToEmail = member.Email, CustomerId = member.NumberInfoId });
        context.SaveChanges();
        var folder = Path.Combine(site.Folder, "mail");
        // The folder may not exist yet, and other tests of the class may already have written
        // mails, so the count is taken relative to what is there now.
        var before = Directory.Exists(folder) ? Directory.GetFiles(folder).Length : 0;

        Get<EPaperService>(scope).ProcessEpaper(job.SendJobKey);
        // A second run over the same job must send nothing more, since both recipients are already
        // marked as executed.
        Get<EPaperService>(scope).ProcessEpaper(job.SendJobKey);

        Assert.Equal(before + 2, Directory.GetFiles(folder).Length);
        context.ChangeTracker.Clear();
        Assert.All(context.SendJobTos.Where(e => e.SendJobKey == job.SendJobKey), e => Assert.True(e.IsExec));
        Assert.Equal("已寄送 2 封", context.SendJob.Single(e => e.SendJobKey == job.SendJobKey).JobStatus);
        // Exactly one credit with the job name as its reason means the member was not credited
        // again on the second run.
        Assert.Single(context.GiftVoucherHistory.Where(e => e.MemberKey == member.NumberInfoKey && e.GiveReason == "一月電子報"));
    }

    [Fact]
    public void CheckMacValueAcceptsItsOwnSignatureOnlyUntilAFieldChanges()
    {
        var ecpay = new ECPayService();
        var fields = new Dictionary<string, string> { ["MerchantID"] = "2000132", ["MerchantTradeNo"] = "20260110000001", ["RtnCode"] = "1", ["TradeAmt"] = "1020" };
        // The signature is computed over the fields before it is added to them.
        fields["CheckMacValue"] = ecpay.BuildCheckMacValue("5294y06JbISpM5x9", "v77htLQp2iWhOBAH", fields, 1);
        var request = new DefaultHttpContext().Request;
        // With this content type the request reports form content, so the form set below is what
        // gets read.
        request.ContentType = "application/x-www-form-urlencoded";
        request.Form = new FormCollection(fields.ToDictionary(e => e.Key, e => new StringValues(e.Value)));
        Assert.True(ecpay.CheckMacValue(request, "5294y06JbISpM5x9", "v77htLQp2iWhOBAH"));
        // Changing one field after signing must make the same signature fail.
        fields["TradeAmt"] = "1";
        request.Form = new FormCollection(fields.ToDictionary(e => e.Key, e => new StringValues(e.Value)));
        Assert.False(ecpay.CheckMacValue(request, "5294y06JbISpM5x9", "v77htLQp2iWhOBAH"));
    }
}
