/*
 * Drives the admin Blazor pages through bunit and checks what each one wrote to the database, the
 * site's mail folder or the JS interop log. The pages covered are gift vouchers, order export,
 * promotions, e-paper templates and send jobs, production areas and order replies. Small helpers
 * find inputs by their label text, pick MudSelect values by raising ValueChanged, press buttons by
 * their text (optionally inside one table row) and confirm the last dialog in the dialog provider.
 * Test rows are written through Add before rendering, and results are read back through contexts
 * from Db(). Work that finishes after the click, such as recounts and mail, is polled with
 * Eventually. Checkout subclasses the payment form so a promotion saved on the admin page can be
 * priced against cart lines.
 */
using BrabeTia.Context;
using BrabeTia.Models.Core;
using BrabeTia.Models.EPaper;
using BrabeTia.Models.Orders;
using AreaModel = BrabeTia.Models.ProductionArea.ProductionArea;
using AreaClassModel = BrabeTia.Models.ProductionArea.ProductionAreaClass;
using BrabeTia.Models.WebSites;
using BrabeTia.Public.Apps.EPaper.Datas;
using BrabeTia.Public.Apps.GiftVoucher;
using BrabeTia.Public.Apps.Orders;
using BrabeTia.Public.Apps.ProductionArea;
using BrabeTia.Public.PublicApp.Cart;
using BrabeTia.Service.Commons.Interface;
using BrabeTia.Service.Core;
using Bunit;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.JSInterop;
using MudBlazor;
using static BrabeTia.Tests.Waits;

namespace BrabeTia.Tests;

/// <summary>
/// The checkout's own discount count over the given cart lines, with the promotions running today.
/// </summary>
public class Checkout : PaymentForm
{
    /// <summary>
    /// Overwrites shopCars with the given lines, then loads promotions and runs the form's discount
    /// count. The answer is whatever CountDisCount leaves in OrderMaster.Discount. The test calls
    /// it through the rendered component's InvokeAsync, so it runs on the renderer's dispatcher.
    /// </summary>
    public decimal Discount(params ShopCar[] cars)
    {
        shopCars = cars.ToList();
        SetPromotions();
        CountDisCount();
        return OrderMaster.Discount;
    }
}

/// <summary>
/// Vouchers, export, promotions, e-papers and production areas rendered by bunit on
/// the running site's services with its admin signed in; dialogs show in a provider beside them.
/// </summary>
public class OrderAdminPageTests : AdminPageTests, IClassFixture<SiteFactory>
{
    /// <summary>
    /// Kept for its Folder, which MailsTo reads, and for opening a MemberBrowser on the same site.
    /// </summary>
    readonly SiteFactory site;

    public OrderAdminPageTests(SiteFactory site) : base(site)
    {
        this.site = site;
    }

    /// <summary>
    /// Saves the row in its own disposed context and returns it, so keys the store generates on
    /// SaveChanges (NumberInfoKey, PromotionKey and so on) can be used by the test.
    /// </summary>
    T Add<T>(T row) where T : class
    {
        using var db = Db();
        db.Add(row);
        db.SaveChanges();
        return row;
    }

    /// <summary>
    /// Takes the last input control whose label matches, so when two tabs render the same label the
    /// later one is filled. The value goes in as value.ToString(), so 200 is sent as "200".
    /// </summary>
    static void Set<T>(IRenderedComponent<T> page, string label, object value) where T : IComponent
        => page.FindAll(".mud-input-control").Last(e => e.QuerySelector("label")?.TextContent.Trim() == label)
            .QuerySelector("input, textarea").Change(value.ToString());

    /// <summary>
    /// Forwards to the IComponent overload so one lookup serves every page type.
    /// </summary>
    static void Choose<T, TValue>(IRenderedComponent<T> page, string label, TValue value) where T : IComponent
        => Choose((IRenderedComponent<IComponent>)page, label, value);

    static void Choose<TValue>(IRenderedComponent<IComponent> page, string label, TValue value)
    {
        // TValue must match the select's item type exactly. That is why callers pass (short)5 or
        // int keys: a select of another type is not found, and First throws.
        var select = page.FindComponents<MudSelect<TValue>>().First(e => e.Instance.Label == label).Instance;
        // Raises ValueChanged directly instead of opening the popover and clicking an item.
        page.InvokeAsync(() => select.ValueChanged.InvokeAsync(value));
    }

    /// <summary>
    /// With row given, only buttons in the first body row containing that text are searched. Text
    /// "" matches a button whose trimmed text is empty, such as an icon button, and the first one
    /// in the row is taken.
    /// </summary>
    static void Press<T>(IRenderedComponent<T> page, string text, string row = null) where T : IComponent
        => (row == null ? page.FindAll("button") : page.FindAll("tbody tr").First(e => e.TextContent.Contains(row)).QuerySelectorAll("button"))
            .First(e => e.TextContent.Trim() == text).Click();

    /// <summary>
    /// Clicking and checking both sit inside WaitForAssertion, so a tab that renders late or
    /// ignores a click is clicked again until the active tab starts with text.
    /// </summary>
    static void Tab<T>(IRenderedComponent<T> page, string text) where T : IComponent
        => page.WaitForAssertion(() =>
        {
            page.FindAll(".mud-tab").First(e => e.TextContent.Trim().StartsWith(text)).Click();
            Assert.StartsWith(text, page.Find(".mud-tab-active").TextContent.Trim());
        });

    /// <summary>
    /// Waits until the newest dialog shows text, then clicks its last button to close it. Each call
    /// follows one action, so the next check reads that action's dialog.
    /// </summary>
    void Said(string text)
    {
        dialogs.WaitForAssertion(() => Assert.Contains(text, dialogs.FindAll(".mud-dialog").Last().TextContent));
        dialogs.FindAll(".mud-dialog").Last().QuerySelectorAll("button").Last().Click();
    }

    /// <summary>
    /// Keeps every mail file containing a "To: " header for the address. Before any mail has been
    /// written the folder is absent, and the result is an empty array rather than an exception.
    /// </summary>
    string[] MailsTo(string address) => Directory.Exists(Path.Combine(site.Folder, "mail"))
        ? Directory.GetFiles(Path.Combine(site.Folder, "mail")).Select(File.ReadAllText).Where(e => e.Contains("To: " + address)).ToArray() : [];

    [Fact]
    public void GiftVoucherSettingIsSaved()
    {
        var page = Render<BrabeTia.Public.Apps.GiftVoucher.Setting>();
        Set(page, "購物金可使用天數", 200);
        Press(page, "儲存");
        Said("完成");
        // Reads the value back through SettingService rather than the page, so the assertion
        // covers what was stored.
        Assert.Equal(200, scope.ServiceProvider.GetRequiredService<SettingService>().GetGiftVoucherSetting().GiftVoucherDay);
    }

    [Fact]
    public void GivenVoucherIsRecordedRecountedAndMailed()
    {
        var member = Add(new NumberInfo { NumberInfoId = Guid.NewGuid(), Name = "A30會員", Email = "a30@example.test" });
        // The user account's MemberId points back to the member just added.
        Add(new UserInfo { UserName = "a30@example.test", Email = "a30@example.test", MemberId = member.NumberInfoId });
        var page = Render<GiveGiftVoucher>();
        // The member list loads after the first render, so finding the row and ticking its
        // checkbox is retried together.
        page.WaitForAssertion(() => page.FindAll("tbody tr").First(e => e.TextContent.Contains("A30會員")).QuerySelector("input").Change(true));
        Press(page, "發送選擇");
        // The give dialog's inputs are found by position: the first takes the amount, the second
        // the note.
        dialogs.WaitForAssertion(() => dialogs.FindAll(".mud-dialog input")[0].Change("120"));
        dialogs.FindAll(".mud-dialog input")[1].Change("A30回饋");
        dialogs.FindAll(".mud-dialog button").First(e => e.TextContent.Trim() == "發送").Click();
        Said("發送成功");
        // The history row is checked at once, while the recounted balance and the mail are polled
        // because they land later.
        Assert.Equal(120, Db().GiftVoucherHistory.Single(e => e.MemberKey == member.NumberInfoKey).GiftVoucherAmount);
        Eventually(() => Assert.Equal(120, Db().GiftVoucher.Single(e => e.MemberKey == member.NumberInfoKey).GiftVoucherAmount), 250);
        Eventually(() => Assert.Single(MailsTo("a30@example.test")), 250);
    }

    [Fact]
    public void ExportHoldsTheOrdersOfTheFilters()
    {
        // Stubs the download call so the export's stream can be taken from the invocation's second
        // argument.
        JSInterop.SetupVoid("downloadFileFromStream", _ => true).SetVoidResult();
        var page = Render<OrderExport>();
        Choose(page, "付款方式", 6);
        Press(page, "匯出");
        Eventually(() => Assert.Single(JSInterop.Invocations["downloadFileFromStream"]));
        var file = (DotNetStreamReference)JSInterop.Invocations["downloadFileFromStream"].Single().Arguments[1];
        // The file is decoded as UTF-8 and split on '\n'. Two lines mean a header plus exactly one
        // order for the filter, and the byte-order mark is trimmed before the order number is
        // compared.
        var lines = System.Text.Encoding.UTF8.GetString(((MemoryStream)file.Stream).ToArray()).Trim().Split('\n');
        Assert.Equal(2, lines.Length);
        Assert.StartsWith("20260115000001,", lines[1].TrimStart('\uFEFF'));
    }

    [Fact]
    public void PromotionTabsWriteTheirRowsAndTheListDeletesThemAll()
    {
        var other = Add(new Promotion { PromotionId = Guid.NewGuid(), PromotionName = "A33其他" });
        var id = Guid.NewGuid();
        // A fresh Id with no stored row; after the first save a Promotion with this PromotionId
        // exists.
        var page = Render<PromotionListData>(p => p.Add(e => e.Id, id));
        Set(page, "優惠名稱", "A33組合");
        Choose(page, "優惠類型", (short)5);
        Press(page, "儲存");
        Said("完成");
        var key = Db().Promotion.Single(e => e.PromotionId == id).PromotionKey;
        Tab(page, "排除優惠");
        // On this tab the first int select names the promotion to exclude, here the one added
        // above.
        page.InvokeAsync(() => page.FindComponents<MudSelect<int>>().First().Instance.ValueChanged.InvokeAsync(other.PromotionKey));
        Press(page, "加入排除");
        Tab(page, "產品組合");
        // The group box is found by its text instead of Set, because the next tab repeats the
        // label and Set would fill the later input.
        page.FindAll(".mud-input-control").First(e => e.TextContent.Contains("輸入型號")).QuerySelector("input").Change("G0001");
        Tab(page, "排除商品或組合");
        Set(page, "輸入型號", "P0003");
        // The product name appearing shows the typed number was matched and added.
        page.WaitForAssertion(() => Assert.Contains("烏龍茶包", page.Markup));
        Eventually(() =>
        {
            using var db = Db();
            // The type saved as (short)5 is read back as its type name, and the conflict row must
            // point at the other promotion.
            Assert.Equal(("產品組合優惠", other.PromotionKey), (db.Promotion.Single(e => e.PromotionKey == key).CouponTypeName, db.PromotionConflict.Single(e => e.PromotionKey == key).ToPromotionKey));
            Assert.Equal("茶點禮盒", db.PromotinToProductGroup.Single(e => e.PromotionKey == key).ProductGroupName);
        });

        var list = Render<PromotionList>();
        // The row's last button opens the delete confirmation.
        list.WaitForAssertion(() => list.FindAll("tbody tr").First(e => e.TextContent.Contains("A33組合")).QuerySelectorAll("button").Last().Click());
        dialogs.WaitForAssertion(() => dialogs.FindAll("button").First(e => e.TextContent.Trim() == "刪除").Click());
        using var after = Db();
        Eventually(() => Assert.False(after.Promotion.Any(e => e.PromotionKey == key)));
        // Once the promotion is gone, its conflict, product-group and exclusion rows must be gone
        // as well.
        Assert.False(after.PromotionConflict.Any(e => e.PromotionKey == key) || after.PromotinToProductGroup.Any(e => e.PromotionKey == key)
            || after.PromotionExcludes.Any(e => e.PromotionKey == key));
    }

    [Fact]
    public async Task CheckoutAppliesTheConflictAndExclusionThePromotionPageWrites()
    {
        var day = DateTime.Today;
        // A fixed 50 coupon with sequence 2, valid only today, so the promotion below with
        // sequence 1 is counted first.
        var coupon = Add(new Promotion { PromotionId = Guid.NewGuid(), PromotionName = "折50", CouponType = 7, DiscountNumber = 50, ExcuteSeq = 2, SDate = day, EDate = day });
        var id = Guid.NewGuid();
        var page = Render<PromotionListData>(p => p.Add(e => e.Id, id));
        Set(page, "優惠名稱", "滿千折百");
        Set(page, "優惠順序(小=>大)", 1);
        Set(page, "目標金額", 1000);
        Set(page, "折扣金額", 100);
        // Every date picker on the page is set to today, so the promotion is running when the
        // checkout counts.
        foreach (var picker in page.FindComponents<MudDatePicker>())
            await page.InvokeAsync(() => picker.Instance.DateChanged.InvokeAsync(day));
        Press(page, "儲存");
        Said("完成");
        Tab(page, "排除優惠");
        var selects = page.FindComponents<MudSelect<int>>();
        await page.InvokeAsync(() => selects[0].Instance.ValueChanged.InvokeAsync(coupon.PromotionKey));
        await page.InvokeAsync(() => selects[1].Instance.ValueChanged.InvokeAsync(1));
        Press(page, "加入排除");
        Tab(page, "排除商品或組合");
        Set(page, "輸入型號", "P0001");
        page.WaitForAssertion(() => Assert.Contains("有機綠茶", page.Markup));
        Eventually(() =>
        {
            using var db = Db();
            var key = db.Promotion.Single(e => e.PromotionId == id).PromotionKey;
            Assert.True(db.PromotionConflict.Any(e => e.PromotionKey == key) && db.PromotionExcludes.Any(e => e.PromotionKey == key));
        });

        // Checkout is rendered in a member's session, not the admin's.
        using var member = new MemberBrowser(site);
        var checkout = member.Render<Checkout>();
        ShopCar Line(string no, int qty, decimal price) => new() { ProductNo = no, Qty = qty, SpecialPrice = price };
        try
        {
            // The excluded tea leaves 滿千折百 short of its amount, so 折50, which it excludes only
            // once applied, applies.
            Assert.Equal(50, await checkout.InvokeAsync(() => checkout.Instance.Discount(Line("P0001", 3, 480))));
            // P0002 is not excluded: 4 × 300 = 1200 reaches the 1000 target, so the 100 discount
            // applies, and the conflict row then keeps 折50 out.
            Assert.Equal(100, await checkout.InvokeAsync(() => checkout.Instance.Discount(Line("P0002", 4, 300))));
        }
        finally
        {
            // Both promotions run today, so they are deleted even when an assertion fails, keeping
            // them out of other checkouts.
            using var db = Db();
            db.Promotion.Where(e => e.PromotionId == id || e.PromotionKey == coupon.PromotionKey).ExecuteDelete();
        }
    }

    [Fact]
    public void EpaperTemplateKeepsItsHtmlAndAttachment()
    {
        var id = Guid.NewGuid();
        // The editor's HTML comes from this stubbed JS call when the page saves.
        JSInterop.Setup<string>("EpaperTinyMceGetValue", "HtmlContent").SetResult("<p>A35新品</p>");
        var page = Render<EPaperTemplateData>(p => p.Add(e => e.Id, id));
        Set(page, "標題", "A35月報");
        // The file name carries the Id, so the markup check cannot match another test's upload.
        page.FindComponent<InputFile>().UploadFiles(InputFileContent.CreateFromText("price list", "a35-" + id + ".txt"));
        page.WaitForAssertion(() => Assert.Contains("a35-" + id, page.Markup));
        Press(page, "儲存");
        Said("完成");
        using var db = Db();
        var template = db.EpaperTemplate.Single(e => e.EpaperTemplateId == id);
        Assert.Equal(("A35月報", "<p>A35新品</p>"), (template.TemplateName, template.HtmlContent));
        // RealyPath must point to a file on disk holding the uploaded text.
        Assert.Equal("price list", File.ReadAllText(db.EPaperTemplateAtt.Single(e => e.EpaperTemplateKey == template.EpaperTemplateKey).RealyPath));
    }

    [Fact]
    public void SendJobMailsItsSubscriberMemberAndManualRecipientsAtItsTime()
    {
        var template = Add(new EpaperTemplate { EpaperTemplateId = Guid.NewGuid(), TemplateName = "A36樣板", HtmlContent = "<p>A36</p>" });
        // A subscriber row, picked up later by the add-subscribers button.
        Add(new OrderEpaper { OrderMail = "a36reader@example.test" });
        var id = Guid.NewGuid();
        var page = Render<SendJobData>(p => p.Add(e => e.Id, id));
        Set(page, "派送作業名稱", "A36電子報");
        Choose(page, "電子報樣板", template.EpaperTemplateKey);
        Press(page, "儲存");
        Said("完成");
        Press(page, "加入訂閱者");
        Said("完成");
        // The member table keeps to the chosen gender and group.
        Add(new NumberInfo { NumberInfoId = Guid.NewGuid(), Name = "A36路人", Email = "a36walker@example.test", Gender = 2 });
        string Members() => page.FindComponent<MudTable<NumberInfo>>().Markup;
        Choose(page, "性別", 2);
        Press(page, "查詢");
        page.WaitForAssertion(() => Assert.Contains("A36路人", Members()));
        // The gender filter must leave out a member who was already listed.
        Assert.DoesNotContain("王小明", Members());
        Choose(page, "性別", -1);
        Choose(page, "會員群", Guid.Parse("00000000-0000-0000-0000-000000000811"));
        Press(page, "查詢");
        page.WaitForAssertion(() => Assert.DoesNotContain("A36路人", Members()));
        Assert.Contains("王小明", Members());
        Tab(page, "選擇生日");
        // The birthday select takes several months, so its selected set is raised, not a single
        // value.
        page.InvokeAsync(() => page.FindComponents<MudSelect<int>>().First(e => e.Instance.Label == "生日月份").Instance
            .SelectedValuesChanged.InvokeAsync(new HashSet<int> { 5 }));
        Press(page, "增加名單");
        Said("成功");
        Tab(page, "手動輸入資料");
        Set(page, "E-Mail", "a36guest@example.test");
        Set(page, "聯絡人", "A36來賓");
        // The member tab also has an add button, so the last one on the page, the manual tab's, is
        // clicked.
        page.FindAll("button").Last(e => e.TextContent.Trim() == "增加名單").Click();
        Said("完成");
        Press(page, "寄送");
        Said("已排程");
        var key = Db().SendJob.Single(e => e.SendJobId == id).SendJobKey;
        // Mail is sent in the background, and each recipient row is marked IsExec once handled.
        Eventually(() => Assert.All(Db().SendJobTos.Where(e => e.SendJobKey == key), e => Assert.True(e.IsExec)), 300);
        // Sorted so the check does not depend on insertion order; a duplicate recipient would
        // appear twice and fail.
        Assert.Equal(new[] { "a36guest@example.test", "a36reader@example.test", "member@brabetia.local" },
            Db().SendJobTos.Where(e => e.SendJobKey == key).Select(e => e.ToEmail).OrderBy(e => e).ToArray());
        Assert.Single(MailsTo("a36guest@example.test"));
    }

    [Fact]
    public void ProductionAreaSavesItsFieldsProductsAndTopics()
    {
        var topic = Add(new News { NewsId = Guid.NewGuid(), NewsTitle = "A37巡禮", DataType = 1, LCID = 1028 });
        var id = Guid.NewGuid();
        var page = Render<ProductionAreaData>(p => p.Add(e => e.Id, id));
        Set(page, "產區名稱", "A37茶區");
        Set(page, "地點描述", "坪林");
        Choose(page, "產區分類", 1);
        Press(page, "儲存");
        Said("已儲存");
        Tab(page, "相關產品");
        Set(page, "輸入型號", "P0009");
        page.WaitForAssertion(() => Assert.Contains("文山包種茶", page.Markup));
        Tab(page, "相關文章");
        Choose(page, "主題文章", topic.NewsKey);
        Press(page, "加入");
        Eventually(() =>
        {
            using var db = Db();
            var area = db.ProductionArea.Single(e => e.ProductionAreaId == id);
            Assert.Equal(("A37茶區", "坪林", 1), (area.ProductionAreaName, area.ProductionAreaLocationDescription, area.ProductionAreaClassKey));
            Assert.Equal("文山包種茶", db.ProductToProductionArea.Single(e => e.ProductionAreaKey == area.ProductionAreaKey).ProductName);
            // RelationType 1 ties the news row to the area through RelationKey.
            Assert.Equal(topic.NewsKey, db.NewsRelated.Single(e => e.RelationType == 1 && e.RelationKey == area.ProductionAreaKey).NewsKey);
        });

        // A keyword typed on this area's tab is among those every area's keyword tab offers.
        Tab(page, "關鍵字");
        // The box is focused before typing and blurred afterwards, as a user would do.
        page.Find(".mud-autocomplete input").Focus();
        page.Find(".mud-autocomplete input").Input("A37高山");
        // The box takes the typed text into its value when its debounced search ends.
        Eventually(() => Assert.Equal("A37高山", page.FindComponent<MudAutocomplete<string>>().Instance.Value));
        page.Find(".mud-autocomplete input").Blur();
        Press(page, "加入");
        Said("加入成功");
        // Read through the option service, which lists keywords across all areas.
        Assert.Contains("A37高山", scope.ServiceProvider.GetRequiredService<IOptionService>().GetKeyWords());
    }

    [Fact]
    public void OrderReplyButtonsSaveTheirReplyAndMailIt()
    {
        var order = Add(new OrderMaster { OrderMasterId = Guid.NewGuid(), OrderNo = "A31000001", NumberInfoKey = 1, EMail = "a31@example.test", FTotal = 500, CreatedTime = DateTime.Now });
        var page = Render<AddOrderMasterForMember>(p => p.Add(e => e.Id, order.OrderMasterId));
        // Each editor id gets its own stubbed content, so the two replies can be told apart.
        JSInterop.Setup<string>("TinyMceGetValue", "ReplyContent1").SetResult("<p>A31申請回覆</p>");
        JSInterop.Setup<string>("TinyMceGetValue", "ReplyContent2").SetResult("<p>A31結果回覆</p>");
        Tab(page, "退貨申請回覆");
        Press(page, "寄信回復");
        Said("已回覆");
        Tab(page, "退貨結果回覆");
        Press(page, "退貨寄信回復");
        Said("已回覆");
        var saved = Db().OrderMaster.Single(e => e.OrderMasterId == order.OrderMasterId);
        Assert.Equal(("<p>A31申請回覆</p>", "<p>A31結果回覆</p>"), (saved.ReplyContent1, saved.ReplyContent2));
        // Saving replies must not create voucher history or complaint rows for the order.
        Assert.False(Db().GiftVoucherHistory.Any(e => e.OrderMasterId == order.OrderMasterId));
        Assert.False(Db().OrderComplaint.Any(e => e.OrderMasterId == order.OrderMasterId));
        // One mail per reply button, so two in all.
        Eventually(() => Assert.Equal(2, MailsTo("a31@example.test").Length), 250);
    }

    [Fact]
    public void AreaClassIsNotDeletedWhileItHasAreas()
    {
        var cls = Add(new AreaClassModel { ProductionAreaClassId = Guid.NewGuid(), ProductionAreaClassName = "A38東部", LCID = 1028, CreatedTime = DateTime.Now });
        var area = Add(new AreaModel { ProductionAreaId = Guid.NewGuid(), ProductionAreaName = "A38池上", ProductionAreaClassKey = cls.ProductionAreaClassKey, ProductionAreaClassId = cls.ProductionAreaClassId, LCID = 1028 });
        var list = Render<ProductionAreaClass>();
        // The list loads after render, so the press is retried; "" picks the row's first icon-only
        // button.
        list.WaitForAssertion(() => Press(list, "", "A38東部"));
        Said("底下尚有項目，不可刪除");
        Assert.True(Db().ProductionAreaClass.Any(e => e.ProductionAreaClassKey == cls.ProductionAreaClassKey));
        // The area is removed outside the page, so the same button now opens the delete
        // confirmation.
        Db().ProductionArea.Where(e => e.ProductionAreaKey == area.ProductionAreaKey).ExecuteDelete();
        Press(list, "", "A38東部");
        dialogs.WaitForAssertion(() => dialogs.FindAll("button").First(e => e.TextContent.Trim() == "刪除").Click());
        Eventually(() => Assert.False(Db().ProductionAreaClass.Any(e => e.ProductionAreaClassKey == cls.ProductionAreaClassKey)));
    }
}
