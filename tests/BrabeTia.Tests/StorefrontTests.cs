/*
 * Requests storefront pages through the fixture's non-redirecting client and checks their
 * prerendered HTML, their redirects, and the script or JSON text returned by the newsletter and
 * header tool endpoints. Rows are seeded with Db, which saves each batch in a scope of its own, so
 * keys generated by one call can be used by the next. The contact test starts a second web app on
 * a TestServer that maps the reCAPTCHA and LINE Notify routes. A SiteFactory subclass routes the
 * site's default HttpClient to that server, so the contact form's outside calls stay in process.
 */
using System.Net;
using System.Text.Json;
using BrabeTia.Context;
using BrabeTia.Models.ProductionArea;
using BrabeTia.Models.SignUp;
using BrabeTia.Models.WebSites;
using BrabeTia.Service.WebSites.InterFaces;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.TestHost;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Options;

namespace BrabeTia.Tests;

/// <summary>
/// The storefront pages as a visitor's browser first gets them, and the controllers its forms and
/// scripts call.
/// </summary>
public class StorefrontTests(SiteFactory site) : IClassFixture<SiteFactory>
{
    /// <summary>
    /// Each call saves its own work, so keys generated for new entities can be read on those
    /// entities afterwards.
    /// </summary>
    void Db(Action<BrabeTiaContext> work)
    {
        using var scope = site.Services.CreateScope();
        var context = scope.ServiceProvider.GetRequiredService<BrabeTiaContext>();
        work(context);
        context.SaveChanges();
    }

    [Fact]
    public async Task HomeContentPagesAnd404ShowTheirContentBetweenHeaderAndFooter()
    {
        var client = site.Browser();
        var home = await SiteFactory.Page(client, "/");
        Assert.Contains("歡迎光臨 BrabeTia", home);
        Assert.Contains("<title>首頁 BrabeTia</title>", home);
        Assert.Contains("/public/products/", home);
        Assert.Contains("訂閱電子報", home);
        Assert.Contains("歡迎光臨 BrabeTia", await SiteFactory.Page(client, "/Public/Page/1"));
        Assert.Contains("頁面找不到", await SiteFactory.Page(client, "/404"));
    }

    [Fact]
    public async Task NewsAndTopicsListTheActiveItemsOfTheirKind()
    {
        // An item's DataType tells news (0) from topics (1), and LCID picks its language.
        News Item(string title, int type, int tag, bool active, int lcid = 1028) => new()
        {
            NewsTitle = title, DataType = type, NewsTagKey = tag, IsActive = active,
            NewsId = Guid.NewGuid(), CreatedTime = DateTime.Now, LCID = lcid,
        };
        // A category made in the admin has no image.
        var autumn = new NewsTag { NewsTagId = Guid.NewGuid(), NewsTagName = "秋季", LCID = 1028, IsActive = true };
        // The tag is saved on its own so that its generated key exists when the news item below
        // takes it.
        Db(e => e.NewsTag.Add(autumn));
        var news = Item("秋茶上市", 0, autumn.NewsTagKey, true);
        var topic = Item("茶園採訪", 1, 2, true);
        var image = new ResourceImagesFiles { ResourceImagesFilesId = Guid.NewGuid(), LoadPath = "/images/p3-list.png" };
        // The list must leave out the inactive item, the LCID 1033 item and the topic, and keep
        // only active news in LCID 1028.
        Db(e => { e.News.AddRange(news, Item("舊消息", 0, 1, false), Item("Autumn tea", 0, 1, true, 1033), topic); e.ResourceImagesFiles.Add(image); });
        // The article editor keeps the body in NewItemContent and the images in NewsImage.
        Db(e =>
        {
            e.NewItemContent.AddRange(new NewItemContent { NewItemContentId = Guid.NewGuid(), NewsKey = news.NewsKey, NewsItemConternt = "<p>秋茶上市內文</p>" },
                new NewItemContent { NewItemContentId = Guid.NewGuid(), NewsKey = topic.NewsKey, NewsItemConternt = "<p>茶園採訪內文</p>" });
            // Marked as the main image, this is the picture the list page shows.
            e.NewsImage.Add(new NewsImage { NewsImageId = Guid.NewGuid(), NewsKey = news.NewsKey, ResourceImagesFilesId = image.ResourceImagesFilesId, IsMain = true });
        });
        var client = site.Browser();

        // The list shows the active LCID 1028 news item with its main image, and none of the
        // others.
        var list = await SiteFactory.Page(client, "/public/newses/1/全部");
        Assert.Contains("秋茶上市", list);
        Assert.Contains("/images/p3-list.png", list);
        Assert.DoesNotContain("舊消息", list);
        Assert.DoesNotContain("Autumn tea", list);
        Assert.DoesNotContain("茶園採訪", list);
        // The detail page shows the body stored in NewItemContent.
        Assert.Contains("秋茶上市內文", await SiteFactory.Page(client, $"/public/news/{news.NewsKey}/x"));
        // The topic appears on the topic index, on its own detail page and in the topic list for
        // tag 2.
        Assert.Contains("茶園採訪", await SiteFactory.Page(client, "/public/topic/"));
        Assert.Contains("茶園採訪內文", await SiteFactory.Page(client, $"/public/topic/{topic.NewsKey}/x"));
        Assert.Contains("茶園採訪", await SiteFactory.Page(client, "/public/topics/2/主題報導"));
    }

    [Fact]
    public async Task ProductListShowsTheDefaultClassAndTheProductPageItsDetails()
    {
        // This product is active but sits outside the default class, so the list must not show it.
        var other = new BrabeTia.Models.Products.Product { ProductId = Guid.NewGuid(), ProductName = "別類商品", IsActive = true, SugesstPrice = 1 };
        Db(e => e.Product.Add(other));
        var client = site.Browser();

        var list = await SiteFactory.Page(client, "/public/products/");
        Assert.Contains("草莓果醬", list);
        Assert.DoesNotContain("別類商品", list);
        // 8 a page, newest first: the first product is on page 2.
        Assert.DoesNotContain("有機綠茶", list);

        // The product page puts the name in the title and shows the detail's price, description
        // and image.
        var product = await SiteFactory.Page(client, "/public/product/1/有機綠茶");
        Assert.Contains("<title>有機綠茶 BrabeTia</title>", product);
        Assert.Contains("$480", product);
        Assert.Contains("產自海拔一千公尺茶園", product);
        Assert.Contains("/images/products/tea-gold.svg", product);
        // The longer route with two extra segments must also render the bundle.
        Assert.Contains("茶點禮盒", await SiteFactory.Page(client, "/public/product/1/茶點禮盒/0/1"));
    }

    [Fact]
    public async Task AnInactiveOrUnknownProductSendsTheVisitorHome()
    {
        var hidden = new BrabeTia.Models.Products.Product { ProductId = Guid.NewGuid(), ProductName = "停售商品", IsActive = false };
        Db(e => e.Product.Add(hidden));
        // An inactive product, an unknown key, and an unknown key on the longer route must each
        // redirect to the storefront index.
        foreach (var url in new[] { $"/public/product/{hidden.ProductKey}/x", "/public/product/9999/x", "/public/product/9999/x/0/1" })
        {
            var response = await site.Browser().GetAsync(url);
            Assert.Equal(HttpStatusCode.Redirect, response.StatusCode);
            Assert.EndsWith("/public/index", response.Headers.Location?.OriginalString);
        }
    }

    [Fact]
    public async Task ActivitiesListOnlyThoseWithAnOpenSession()
    {
        // An activity whose only setting has StatusCode 0 must be left off the list, while seeded
        // activity 1 is listed with its link.
        var closed = new Activity { ActivityId = Guid.NewGuid(), ActivityName = "已額滿活動", LCID = 1028 };
        Db(e => e.Activity.Add(closed));
        Db(e => e.ActivitySetting.Add(new ActivitySetting { ActivityKey = closed.ActivityKey, StatusCode = 0 }));
        var html = await SiteFactory.Page(site.Browser(), "/public/registers");
        Assert.Contains("採茶體驗營", html);
        Assert.Contains("/public/register/1/", html);
        Assert.DoesNotContain("已額滿活動", html);
    }

    [Fact]
    public async Task ProductionAreaClassListsItsAreasAndAnAreaItsActivities()
    {
        var area = new ProductionArea { ProductionAreaId = Guid.NewGuid(), ProductionAreaName = "坪林茶園", ProductionAreaClassKey = 1, LCID = 1028 };
        Db(e => e.ProductionArea.Add(area));
        // Moving activity 1 onto the new area makes it appear on the area's page.
        Db(e => e.Activity.Single(a => a.ActivityKey == 1).ProductionAreaKey = area.ProductionAreaKey);
        var client = site.Browser();
        // The class page links to the new area.
        Assert.Contains($"/public/productionarea/{area.ProductionAreaKey}/", await SiteFactory.Page(client, "/public/productionareaclass/1/北部產區"));
        var page = await SiteFactory.Page(client, $"/public/productionarea/{area.ProductionAreaKey}/坪林茶園");
        Assert.Contains("<title>坪林茶園 BrabeTia</title>", page);
        Assert.Contains("採茶體驗營", page);
    }

    [Fact]
    public async Task NewsletterTakesAnAddressOnceAndThenSaysItIsThere()
    {
        var client = site.Browser();
        // The first request stores the address. The second, which differs only in letter case, is
        // reported as already present.
        Assert.Equal("alert('新增成功');", await client.GetStringAsync("/AddEpaper/?OrderMail=Reader@Example.com"));
        Assert.Equal("alert('已有此Email');", await client.GetStringAsync("/AddEpaper/?OrderMail=reader@example.com"));
        // A single stored row in lower case shows that the address is lowercased before it is
        // compared and saved.
        Db(e => Assert.Equal(1, e.OrderEpaper.Count(o => o.OrderMail == "reader@example.com")));
    }

    [Fact]
    public async Task HeaderToolsGiveTheSignInLinksAndTheMembersCartCount()
    {
        var visitor = site.Browser();
        Assert.Contains("會員登入", await visitor.GetStringAsync("/Tool/Index"));
        // A visitor has a cart count of 0.
        Assert.Equal(0, Cars(await visitor.GetStringAsync("/Tool/GetUserData")));

        var member = await site.Member();
        Assert.Contains("購物車", await member.GetStringAsync("/Tool/Index"));
        var before = Cars(await member.GetStringAsync("/Tool/GetUserData"));
        using (var scope = site.Services.CreateScope())
        {
            var context = scope.ServiceProvider.GetRequiredService<BrabeTiaContext>();
            var cart = scope.ServiceProvider.GetRequiredService<ICartService>();
            var memberKey = context.Users.Single(e => e.UserName == "member@brabetia.local").MemberKey.Value;
            // The product is read without tracking, and its detail key is set before it is handed
            // to the cart.
            var jam = context.Product.AsNoTracking().Single(e => e.ProductKey == 2);
            jam.ProductDetailKey = 2;
            cart.Add(jam, 1, memberKey);
            // A second add of the same product and detail merges into the first line, giving 1 + 2
            // = 3.
            cart.Add(jam, 2, memberKey);
            var bundle = new BrabeTia.Models.Products.Product { ProductKey = 1, ProductName = "茶點禮盒", SugesstPrice = 699, ProductDetails = new()
            {
                new() { ProductGroupItemKey = 1, ProductKey = 1, ProductDetailKey = 1 },
                new() { ProductGroupItemKey = 2, ProductKey = 2, ProductDetailKey = 0 },
            } };
            // The bundle is refused while one of its items has detail key 0, and is accepted once
            // that item has a real detail.
            Assert.False(cart.Add(bundle, 1, memberKey));
            bundle.ProductDetails[1].ProductDetailKey = 2;
            Assert.True(cart.Add(bundle, 1, memberKey));
            // The jam's own line is the one with no ShopCarGroupId, which sets it apart from the
            // bundle's lines.
            Assert.Equal(3, context.ShopCar.Single(e => e.MemberId == memberKey && e.ProductKey == 2 && e.ShopCarGroupId == null).Qty);
        }
        // The jam line once, the bundle's two lines once.
        Assert.Equal(before + 2, Cars(await member.GetStringAsync("/Tool/GetUserData")));
    }

    /// <summary>
    /// Reads the cars count from the JSON returned by GetUserData.
    /// </summary>
    static int Cars(string json) => JsonDocument.Parse(json).RootElement.GetProperty("cars").GetInt32();

    [Fact]
    public async Task ContactFormNeedsAReCaptchaTokenAndLeavesARecordAndALineNotice()
    {
        var folder = Directory.CreateTempSubdirectory("outside-").FullName;
        var builder = WebApplication.CreateBuilder();
        builder.WebHost.UseTestServer();
        // The notify route writes its messages as lines to this file.
        builder.Configuration["LineNotify:File"] = Path.Combine(folder, "line.jsonl");
        await using var outside = builder.Build();
        outside.MapReCaptcha();
        outside.MapLineNotify();
        await outside.StartAsync();
        // This site sends its outside calls to the app above.
        using var shop = new SiteWithOutsideServices(outside.GetTestServer());
        var outsideClient = outside.GetTestClient();

        async Task<string> Send(string token)
        {
            var response = await shop.Browser().PostAsync("/ContactUs/ReciveContactUs", new FormUrlEncodedContent(new Dictionary<string, string>
            {
                ["QATitle"] = "詢問禮盒", ["ContactorName"] = "陳小姐", ["SexTitle"] = "小姐", ["ContactPhone"] = "0911222333",
                ["Email"] = "chen@example.com", ["QAContent"] = "可以客製卡片嗎", ["g-recaptcha-response"] = token,
            }));
            return response.Headers.Location?.OriginalString;
        }

        // The token is issued by the app's reCAPTCHA route.
        var token = await (await outsideClient.PostAsync("/recaptcha/api2/token", null)).Content.ReadAsStringAsync();
        Assert.Equal("/public/contactus/result/ok", await Send(token));
        // The same token is refused the second time, and an empty token is refused outright.
        Assert.Equal("/public/contactus/result/error", await Send(token));
        Assert.Equal("/public/contactus/result/error", await Send(""));
        using (var scope = shop.Services.CreateScope())
        {
            // Only the accepted message is stored, as one record with QAType 1.
            var record = scope.ServiceProvider.GetRequiredService<BrabeTiaContext>().QAndARecord.Single();
            Assert.Equal(("陳小姐", "可以客製卡片嗎", 1), (record.ContactorName, record.QAContent, record.QAType));
        }
        // The accepted message must also have been sent on to the notify route.
        Assert.Contains("可以客製卡片嗎", await outsideClient.GetStringAsync("/line/api/notify"));
        Assert.Contains("感謝您的來信", await SiteFactory.Page(shop.Browser(), "/public/contactus/result/ok"));
        Assert.Contains("g-recaptcha", await SiteFactory.Page(shop.Browser(), "/public/contactus"));
    }

    /// <summary>
    /// The site with its outside-service address answered by the stand-ins' test server.
    /// </summary>
    class SiteWithOutsideServices(TestServer outside) : SiteFactory
    {
        protected override void ConfigureWebHost(IWebHostBuilder builder)
        {
            // The base setup keeps the fixture's own database and mail folder.
            base.ConfigureWebHost(builder);
            builder.UseSetting("OutsideServices", "http://outside");
            // The default-named HttpClient's primary handler is the test server's handler, so
            // requests to the configured outside address go to that server in process.
            builder.ConfigureServices(s => s.AddHttpClient(Options.DefaultName).ConfigurePrimaryHttpMessageHandler(() => outside.CreateHandler()));
        }
    }
}
