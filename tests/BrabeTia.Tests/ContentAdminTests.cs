/*
 * Drives the back-office content pages through their rendered markup and then checks, through
 * fresh contexts, what reached the site database. Helpers find inputs by their label text and
 * buttons by their exact text, optionally inside the first table row that contains a given text.
 * Said closes the message box that a save shows, and Image seeds a library image that Pick then
 * chooses in the file dialog. Every test uses new Guids and names with their own prefix (A15, A17,
 * CC and so on), because all tests in the class share one site and its database. Most database
 * checks that follow a click go through Eventually from Waits.
 */
using System.Globalization;
using BrabeTia.Context;
using BrabeTia.Models.WebSites;
using BrabeTia.Public.Apps;
using BrabeTia.Public.Apps.Investors.Datas;
using BrabeTia.Public.Apps.Webmanagernet;
using BrabeTia.Public.Apps.Webmanagernet.Datas;
using BrabeTia.Public.Apps.Webmanagernet.Topics;
using BrabeTia.Service.WebSites;
using BrabeTia.Service.WebSites.InterFaces;
using Bunit;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.DependencyInjection;
using MudBlazor;
using static BrabeTia.Tests.Waits;

namespace BrabeTia.Tests;

/// <summary>
/// The content pages rendered by bunit on the running site's services with its admin
/// signed in; the dialogs they open show in a dialog provider beside them.
/// </summary>
public class ContentAdminTests : AdminPageTests, IClassFixture<SiteFactory>
{
    /// <summary>
    /// Kept for its Folder, under which the site writes outgoing mail as files; the contact reply
    /// test reads them there.
    /// </summary>
    readonly SiteFactory site;

    public ContentAdminTests(SiteFactory site) : base(site)
    {
        this.site = site;
    }

    // MudBlazor's services dispose only asynchronously.

    static void Set<T>(IRenderedComponent<T> page, string label, object value) where T : IComponent
        => page.FindAll(".mud-input-control").First(e => e.QuerySelector("label")?.TextContent.Trim() == label)
            .QuerySelector("input, textarea").Change(value.ToString());

    /// <summary>
    /// With row set, only buttons in the first body row whose text contains row are searched, so
    /// row names must not be contained in an earlier row's text. First throws while the row or
    /// button is not yet rendered, which is why callers often wrap this in WaitForAssertion.
    /// </summary>
    static void Press<T>(IRenderedComponent<T> page, string text, string row = null) where T : IComponent
        => (row == null ? page.FindAll("button") : page.FindAll("tbody tr").First(e => e.TextContent.Contains(row)).QuerySelectorAll("button"))
            .First(e => e.TextContent.Trim() == text).Click();

    /// <summary>Waits for a message box with the text and closes it.</summary>
    void Said(string text)
    {
        // Closing assumes that the box's last button dismisses it.
        dialogs.WaitForAssertion(() => Assert.Contains(text, dialogs.Find(".mud-dialog").TextContent));
        dialogs.FindAll(".mud-dialog button").Last().Click();
    }

    /// <summary>An uploaded image of its own for one test, picked in the file dialog.</summary>
    string Image(string name)
    {
        // The row gets LoadPath /images/name, the path that the banner HTML is later expected to
        // hold. Names should be unique, because Pick matches on the name with Contains.
        using var db = Db();
        db.ResourceImagesFiles.Add(new ResourceImagesFiles
        {
            ResourceImagesFilesId = Guid.NewGuid(), FileName = name, LoadPath = "/images/" + name, Alt = name, Title = name,
        });
        db.SaveChanges();
        return name;
    }

    void Pick(string file)
    {
        // Waits until the dialog has loaded the file, clicks the first card whose text contains
        // the name, and then confirms with 確定.
        dialogs.WaitForAssertion(() => Assert.Contains(file, dialogs.Markup));
        dialogs.FindAll(".mud-dialog .mud-paper").First(e => e.TextContent.Contains(file)).Click();
        dialogs.FindAll("button").First(e => e.TextContent.Trim() == "確定").Click();
    }

    [Fact]
    public void BannerIsNamedAndItsImageItemsAreAddedCopiedAndGetTheirHtml()
    {
        // The page is given the new id, so the banner row it saves can be found by BannerId.
        var id = Guid.NewGuid();
        var page = Render<BannersData>(p => p.Add(e => e.Id, id));
        Set(page, "BannerName", "A39輪播");
        Press(page, "儲存");
        Said("完成");
        Image("a39.png");
        Press(page, "加入圖片");
        Pick("a39.png");
        page.WaitForAssertion(() => Assert.Contains("a39.png", page.Find("tbody").TextContent));
        // Copies the image row, so two items are expected: the original and its copy.
        Press(page, "複製", "a39.png");
        Eventually(() => Assert.Equal(2, Db().BannerItems.Count(e => e.BannerId == id)));
        Assert.Equal("A39輪播", Db().Banners.Single(e => e.BannerId == id).BannerName);
        // Both the original and the copy must carry the image path in their HTML.
        Assert.All(Db().BannerItems.Where(e => e.BannerId == id), e => Assert.Contains("<img src=\"/images/a39.png\"", e.BannerHtml));
    }

    [Fact]
    public void PageBannerGroupIsNamedAndItsItemEditedIntoTheBannerHtml()
    {
        var id = Guid.NewGuid();
        var page = Render<PageBannersData>(p => p.Add(e => e.Id, id));
        Set(page, "BannerName", "A14橫幅");
        Press(page, "儲存");
        Said("完成");
        Image("a14.png");
        Press(page, "加入圖片");
        Pick("a14.png");
        // Clicking the first cell puts the row into edit mode; its inputs are reached by position,
        // index 1 for the title and index 3 for the link, so a change in column order breaks this.
        page.WaitForAssertion(() => page.Find("tbody tr td").Click());
        page.WaitForAssertion(() => page.FindAll("tbody tr input")[1].Change("A14標題"));
        page.FindAll("tbody tr input")[3].Change("/Public/Page/1");
        // The row's last button commits the edit.
        page.FindAll("tbody tr button").Last().Click();
        // The item's HTML wraps the image in the link; alt keeps the file name, and title takes
        // the edited title.
        Eventually(() => Assert.Contains("<a href=\"/Public/Page/1\"><img src=\"/images/a14.png\" alt=\"a14.png\" title=\"A14標題\">",
            Db().BannerItems.Single(e => e.BannerId == id).BannerHtml));
        var banner = Db().Banners.Single(e => e.BannerId == id);
        // A page banner is expected to get group type 1 and the zh-TW LCID.
        Assert.Equal(("A14橫幅", 1, 1028), (banner.BannerName, banner.PageGroupType, banner.LCID));
    }

    [Fact]
    public void GroupBannerPagesKeepOneBannerOfTheirGroupInTheCurrentCulture()
    {
        // Each group page owns one PageGroupType; Single demands exactly one banner with one item
        // for that group in zh-TW, and that item must show the image just added.
        void AddOn<T>(IRenderedComponent<T> page, int group, string image) where T : IComponent
        {
            Press(page, "加入圖片");
            Pick(image);
            using var db = Db();
            Eventually(() => Assert.Contains(image, db.Banners.Where(e => e.PageGroupType == group && e.LCID == 1028)
                .Join(db.BannerItems, a => a.BannerId, b => b.BannerId, (a, b) => b.BannerHtml).Single()));
        }
        foreach (var image in new[] { "a16.png", "a20.png", "a23.png", "a25.png" })
            Image(image);
        // Group types traced: topics 3, investors 7, contact us 6 and FAQ 5.
        AddOn(Render<TopicBannerManagement>(), 3, "a16.png");
        AddOn(Render<BrabeTia.Public.Apps.Investors.InvestorsBannerManagement>(), 7, "a20.png");
        AddOn(Render<ContactUsBannerManagement>(), 6, "a23.png");
        AddOn(Render<QABannerManagement>(), 5, "a25.png");
    }

    [Fact]
    public void PageWithASectionShowsInThePageHtmlAndIsDuplicatedWithIt()
    {
        var pid = Guid.NewGuid();
        var form = Render<PagemanagementData>(p => p.Add(e => e.Id, pid));
        Set(form, "頁面標題(建議27個中文字 或是 54個英文字)", "A15頁面");
        Press(form, "儲存");
        Said("完成");
        // The section page takes its HTML from the editor through JS interop; without this setup
        // the loose interop would return a default in place of the content.
        JSInterop.Setup<string>("TinyMceGetValue", "PageContentString").SetResult("<p>A15內容</p>");
        var section = Render<PageHtmlContentData>(p => p.Add(e => e.Id, Guid.NewGuid()).Add(e => e.PId, pid));
        Press(section, "儲存");
        Said("完成");
        // The page's key is generated by the database, so it is read back here once the page has
        // been saved.
        var key = Db().PageContent.Single(e => e.PageContentId == pid).PageContentKey;
        Assert.Contains("<p>A15內容</p>", scope.ServiceProvider.GetRequiredService<IHtmlService>().GetMainContent(key, true));

        var list = Render<Pagemanagement>();
        // The copy is expected to be titled with " 複製" appended.
        list.WaitForAssertion(() => Press(list, "複製", "A15頁面"));
        Eventually(() =>
        {
            var copy = Db().PageContent.Single(e => e.PageTitle == "A15頁面 複製");
            // The copy's section is found by the copy's own key and must keep the original HTML.
            Assert.Equal("<p>A15內容</p>", Db().PageHtmlContent.Single(e => e.PageContentKey == copy.PageContentKey).PageContentString);
        });

        // A topic section with nothing picked lists the current culture's topics only.
        using (var db = Db())
        {
            db.News.AddRange(new News { NewsId = Guid.NewGuid(), NewsTitle = "A15消息", DataType = 0, NewsTagKey = 1, LCID = 1028, IsActive = true },
                new News { NewsId = Guid.NewGuid(), NewsTitle = "A15主題", DataType = 1, NewsTagKey = 2, LCID = 1028, IsActive = true },
                new News { NewsId = Guid.NewGuid(), NewsTitle = "A15 topic", DataType = 1, NewsTagKey = 2, LCID = 1033, IsActive = true });
            // The section has SectionTag Topic and no picked news rows; MaxCount 100 leaves room
            // for every match.
            db.PageHtmlContent.Add(new PageHtmlContent { PageHtmlContentId = Guid.NewGuid(), PageContentKey = key, SectionTag = "Topic", MaxCount = 100 });
            db.SaveChanges();
        }
        var topics = scope.ServiceProvider.GetRequiredService<IHtmlService>().GetMainContent(key, false);
        // The DataType 1 zh-TW row is listed, while the DataType 0 row and the en-US (1033) row
        // are left out.
        Assert.Contains("A15主題", topics);
        Assert.DoesNotContain("A15消息", topics);
        Assert.DoesNotContain("A15 topic", topics);
    }

    [Fact]
    public void TheHomePageIsNotDeletedOtherPagesAre()
    {
        using (var db = Db())
        {
            db.PageContent.Add(new PageContent { PageContentId = Guid.NewGuid(), PageTitle = "A15刪除", LCID = 1028 });
            db.SaveChanges();
        }
        var list = Render<Pagemanagement>();
        // The home page row's icon button must open no confirm dialog, which the next line checks.
        list.WaitForAssertion(() => list.FindAll("tbody tr").First(e => e.TextContent.Contains("首頁")).QuerySelector("button.mud-icon-button").Click());
        Assert.Empty(dialogs.FindAll(".mud-dialog"));
        list.FindAll("tbody tr").First(e => e.TextContent.Contains("A15刪除")).QuerySelector("button.mud-icon-button").Click();
        // Deleting another page asks first, and 刪除 confirms.
        dialogs.WaitForAssertion(() => dialogs.FindAll("button").First(e => e.TextContent.Trim() == "刪除").Click());
        Eventually(() => Assert.False(Db().PageContent.Any(e => e.PageTitle == "A15刪除")));
        // The home page row, found by its fixed id, still exists.
        Assert.True(Db().PageContent.Any(e => e.PageContentId == BrabeTia.Common.Constants.預設首頁ID));
    }

    [Fact]
    public void CategoryIsSavedInTheCurrentCulture()
    {
        var id = Guid.NewGuid();
        // The category's description comes from the editor's ContentString through JS interop.
        JSInterop.Setup<string>("TinyMceGetValue", "ContentString").SetResult("<p>A17</p>");
        var page = Render<TopicTagData>(p => p.Add(e => e.Id, id).Add(e => e.DataType, 0));
        Set(page, "分類名稱", "A17分類");
        Press(page, "儲存");
        Said("完成");
        var tag = Db().NewsTag.Single(e => e.NewsTagId == id);
        // DataType follows the page parameter, and LCID is the zh-TW culture.
        Assert.Equal(("A17分類", 0, 1028, "<p>A17</p>"), (tag.NewsTagName, tag.DataType, tag.LCID, tag.ContentString));
    }

    [Fact]
    public void CategoryDeleteIsRefusedWithChildrenOrArticlesAndTheDefaultHasNone()
    {
        Guid parent = Guid.NewGuid(), used = Guid.NewGuid();
        using (var db = Db())
        {
            db.NewsTag.AddRange(
                new NewsTag { NewsTagId = parent, NewsTagName = "A17上層", LCID = 1028 },
                new NewsTag { NewsTagId = Guid.NewGuid(), NewsTagName = "A17下層", LCID = 1028, ParaentId = parent },
                new NewsTag { NewsTagId = used, NewsTagName = "A17有文章", LCID = 1028 },
                new NewsTag { NewsTagId = Guid.NewGuid(), NewsTagName = "A17空的", LCID = 1028 });
            db.SaveChanges();
            // NewsTagKey is generated by the database, so the tags are saved first and the key is
            // read back.
            db.News.Add(new News { NewsId = Guid.NewGuid(), NewsTitle = "A17文章", LCID = 1028, NewsTagKey = db.NewsTag.Single(e => e.NewsTagId == used).NewsTagKey });
            db.SaveChanges();
        }
        var list = Render<TopicTag>(p => p.Add(e => e.DataType, 0));
        list.WaitForAssertion(() => Assert.Contains("A17空的", list.Markup));
        // The 全部 row has no icon buttons, so that category cannot be deleted.
        Assert.Empty(list.FindAll("tbody tr").First(e => e.TextContent.Contains("全部")).QuerySelectorAll("button.mud-icon-button"));
        // The top-level list leaves child categories out.
        Assert.DoesNotContain("A17下層", list.Markup);
        void Delete(string name) => list.FindAll("tbody tr").First(e => e.TextContent.Contains(name)).QuerySelector("button.mud-icon-button").Click();
        Delete("A17上層");
        Said("底下尚有分類，不可刪除");
        Delete("A17有文章");
        Said("底下尚有項目，不可刪除");
        Delete("A17空的");
        dialogs.WaitForAssertion(() => dialogs.FindAll("button").First(e => e.TextContent.Trim() == "刪除").Click());
        Eventually(() => Assert.False(Db().NewsTag.Any(e => e.NewsTagName == "A17空的")));
        // Four A17 tags were seeded and one was deleted, leaving 3; A17分類 is left out because
        // another test in this class may have saved it.
        Assert.Equal(3, Db().NewsTag.Count(e => e.NewsTagName.StartsWith("A17") && e.NewsTagName != "A17分類"));

        // ParaentId goes in as a string, and the list then shows that parent's children.
        var children = Render<TopicTag>(p => p.Add(e => e.DataType, 0).Add(e => e.ParaentId, parent.ToString()));
        children.WaitForAssertion(() => Assert.Contains("A17下層", children.Markup));
    }

    [Fact]
    public void ArticleIsSavedInTheDefaultCategoryAndDuplicatedWithItsContent()
    {
        var id = Guid.NewGuid();
        var page = Render<TopicData>(p => p.Add(e => e.Id, id).Add(e => e.DataType, 0));
        Set(page, "標題", "A18文章");
        Press(page, "儲存");
        Said("完成");
        using (var db = Db())
        {
            var news = db.News.Single(e => e.NewsId == id);
            // Without a category picked, the article takes the key of the default news category.
            Assert.Equal(db.NewsTag.Single(e => e.NewsTagId == BrabeTia.Common.Constants.預設最新消息分類).NewsTagKey, news.NewsTagKey);
            // The content row is added straight to the database, so the copy is checked for
            // duplicating rows it did not create itself.
            db.NewItemContent.Add(new NewItemContent { NewItemContentId = Guid.NewGuid(), NewsKey = news.NewsKey, NewsItemConternt = "<p>A18</p>" });
            db.SaveChanges();
        }
        var list = Render<Topic>(p => p.Add(e => e.DataType, 0));
        list.WaitForAssertion(() => Press(list, "複製", "A18文章"));
        News copy = null;
        Eventually(() =>
        {
            copy = Db().News.Single(e => e.NewsTitle == "A18文章 複製");
            Assert.Equal("<p>A18</p>", Db().NewItemContent.Single(e => e.NewsKey == copy.NewsKey).NewsItemConternt);
        });
        // The older news list's view link for the copy is expected to point at the article page
        // with DataType 0 and the copy's own id.
        Assert.Equal($"/topic/data/0/{copy.NewsId}", ViewLink(Render<BrabeTia.Public.Apps.Webmanagernet.Legacy.News>(), "A18文章 複製"));

        // Removing an image picked from the library takes it off the article only; the library keeps it.
        page.WaitForAssertion(() => page.FindAll(".mud-tab").First(e => e.TextContent.Trim() == "文章圖片上傳").Click());
        Image("a18.png");
        page.WaitForAssertion(() => Press(page, "加入圖片"));
        Pick("a18.png");
        // The icon button in the image row removes the image from the article.
        page.WaitForAssertion(() => page.FindAll("tbody tr").First(e => e.TextContent.Contains("a18.png")).QuerySelector(".mud-icon-button").Click());
        Eventually(() => Assert.False(Db().NewsImage.Any(e => e.NewsId == id)));
        Assert.True(Db().ResourceImagesFiles.Any(e => e.FileName == "a18.png"));
    }

    /// <summary>
    /// Remembers the current address, presses 檢視 in the row, waits until navigation changes the
    /// address, and returns only its path, without query or host.
    /// </summary>
    string ViewLink<T>(IRenderedComponent<T> list, string row) where T : IComponent
    {
        var navigation = Services.GetRequiredService<NavigationManager>();
        var before = navigation.Uri;
        list.WaitForAssertion(() => Press(list, "檢視", row));
        Eventually(() => Assert.NotEqual(before, navigation.Uri));
        return new Uri(navigation.Uri).AbsolutePath;
    }

    [Fact]
    public void TheOlderCategoryListOpensTheFullerCategoryPage()
    {
        var id = Guid.NewGuid();
        using (var db = Db())
        {
            db.NewsTag.Add(new NewsTag { NewsTagId = id, NewsTagName = "A19分類", DataType = 1, LCID = 1028 });
            db.SaveChanges();
        }
        // StartsWith is used because the path goes on after the id.
        Assert.StartsWith($"/topictag/data/1/{id}/", ViewLink(Render<BrabeTia.Public.Apps.Webmanagernet.Legacy.NewsTag>(), "A19分類"));
    }

    [Fact]
    public void InvestorCategoryAndItemAreSaved()
    {
        Guid classId = Guid.NewGuid(), id = Guid.NewGuid();
        var form = Render<InvestorsClassData>(p => p.Add(e => e.Id, classId));
        Set(form, "分類名稱", "A21財報");
        Press(form, "儲存");
        Said("完成");
        var saved = Db().InvestorsClass.Single(e => e.InvestorsClassId == classId);
        Assert.Equal(("A21財報", 1028), (saved.InvestorsClassName, saved.LCID));

        var item = Render<InvestorsData>(p => p.Add(e => e.Id, id));
        Set(item, "項目名稱", "A22年報");
        // The Open Graph type is set through its labelled input and is expected back in
        // InvestorsMetaOGType.
        Set(item, "FB類型", "website");
        Press(item, "儲存");
        Said("完成");
        var investor = Db().Investors.Single(e => e.InvestorsId == id);
        Assert.Equal(("A22年報", "website"), (investor.InvestorsName, investor.InvestorsMetaOGType));
    }

    [Fact]
    public void ContactReplyIsSavedAndMailedToTheSender()
    {
        var id = Guid.NewGuid();
        using (var db = Db())
        {
            // A contact message (QAType 1) with the sender's address, for the reply to go to.
            db.QAndARecord.Add(new QAndARecord { QAndARecordId = id, QAType = 1, QATitle = "A24詢問", QAContent = "何時到貨", Email = "a24@example.com", ContactorName = "王小明" });
            db.SaveChanges();
        }
        // The reply text is read from the editor's ReplayQAContent through JS interop.
        JSInterop.Setup<string>("TinyMceGetValue", "ReplayQAContent").SetResult("<p>A24下週到貨</p>");
        var page = Render<ContactUsManagerentData>(p => p.Add(e => e.Id, id));
        Press(page, "回覆");
        Said("完成");
        var record = Db().QAndARecord.Single(e => e.QAndARecordId == id);
        // Replying is expected to set ReplyType to 2 and store the reply.
        Assert.Equal((2, "<p>A24下週到貨</p>"), (record.ReplyType, record.ReplayQAContent));
        // The mail has been written once some file in the mail folder holds a To: header with the
        // sender's address.
        Eventually(() => Assert.Contains(Directory.GetFiles(Path.Combine(site.Folder, "mail")).Select(File.ReadAllText),
            e => e.Contains("To: a24@example.com")));
    }

    [Fact]
    public void FaqCategoryAndItemAreSavedInTheCurrentCulture()
    {
        Guid classId = Guid.NewGuid(), id = Guid.NewGuid();
        var form = Render<QAClassManagerentData>(p => p.Add(e => e.Id, classId));
        Set(form, "分類名稱", "A26訂購");
        Press(form, "儲存");
        Said("完成");
        var qaClass = Db().QAndARecordClass.Single(e => e.QAndARecordClassId == classId);

        var item = Render<QAManagerentData>(p => p.Add(e => e.Id, id));
        Set(item, "問題", "A27如何付款");
        Set(item, "回答", "信用卡");
        Press(item, "儲存");
        Said("完成");
        var saved = Db().QAndARecord.Single(e => e.QAndARecordId == id);
        // A FAQ item saved from this page gets QAType 0 and the current culture.
        Assert.Equal((0, 1028, "信用卡"), (saved.QAType, saved.LCID, saved.QAContent));
        // The class row was read before the item was saved, and its LCID must be zh-TW as well.
        Assert.Equal(1028, qaClass.LCID);
    }

    [Fact]
    public void CopyToAnotherCultureCopiesChildRowsWithIdsOfTheirOwn()
    {
        var copier = scope.ServiceProvider.GetRequiredService<CopyCultureService>();
        var english = new CultureInfo("en-US");
        Guid pageId = Guid.NewGuid(), parentId = Guid.NewGuid(), childId = Guid.NewGuid();
        using (var db = Db())
        {
            db.PageContent.Add(new PageContent { PageContentId = pageId, PageTitle = "CC頁面", LCID = 1028 });
            db.NewsTag.AddRange(new NewsTag { NewsTagId = parentId, NewsTagName = "CC上層", LCID = 1028 },
                new NewsTag { NewsTagId = childId, NewsTagName = "CC下層", LCID = 1028, ParaentId = parentId });
            db.SaveChanges();
            var page = db.PageContent.Single(e => e.PageContentId == pageId);
            db.PageHtmlContent.Add(new PageHtmlContent { PageHtmlContentId = Guid.NewGuid(), PageContentKey = page.PageContentKey, PageContentId = pageId, SectionTag = "News" });
            db.SaveChanges();
            db.PageHtmlContentNews.Add(new PageHtmlContentNews { PageHtmlContentKey = db.PageHtmlContent.Single(e => e.PageContentKey == page.PageContentKey).PageHtmlContentKey, Newskey = 7 });
            db.SaveChanges();
        }
        // The message counts the copied rows (1 here) and names the target culture by its display
        // name.
        Assert.Equal("已複製 1 筆資料到 English (United States)",
            copier.CopyPages(english, Db().PageContent.Where(e => e.PageContentId == pageId).ToHashSet()).DefaultMessage);
        // Parent and child go in one call, so the child's copy can be linked to the parent's copy,
        // which is checked below.
        copier.CopyNewsTag(english, Db().NewsTag.Where(e => e.NewsTagName.StartsWith("CC")).ToHashSet());
        // An empty set copies nothing and yields the 複製失敗 header.
        Assert.Equal("複製失敗", copier.CopyQAClass(english, new HashSet<QAndARecordClass>()).Header);

        using var check = Db();
        // The copy is the row with the same title and LCID 1033, en-US.
        var copy = check.PageContent.Single(e => e.PageTitle == "CC頁面" && e.LCID == 1033);
        Assert.NotEqual(pageId, copy.PageContentId);
        var section = check.PageHtmlContent.Single(e => e.PageContentKey == copy.PageContentKey);
        // The copied section points at the copied page and keeps its news link with Newskey 7.
        Assert.Equal((copy.PageContentId, 7), (section.PageContentId, check.PageHtmlContentNews.Single(e => e.PageHtmlContentKey == section.PageHtmlContentKey).Newskey));
        var tags = check.NewsTag.Where(e => e.NewsTagName.StartsWith("CC") && e.LCID == 1033).ToDictionary(e => e.NewsTagName);
        Assert.Equal(tags["CC上層"].NewsTagId, tags["CC下層"].ParaentId);
        // The copied parent got a new id, neither of the originals.
        Assert.DoesNotContain(tags["CC上層"].NewsTagId, new[] { parentId, childId });
    }
}
