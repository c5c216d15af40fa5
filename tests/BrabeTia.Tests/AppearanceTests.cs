/*
 * Drives the admin's appearance and file-manager pages through bunit on the running site's own
 * services, then checks the result in the database, on disk under the site's web root, or in the
 * public pages the site serves. The small helpers at the top do the UI work: they find an input by
 * its label, press a button by its exact caption, wait for text in the dialog provider, and pick a
 * list row's delete button. Each test renders a page, fills it, saves, and waits for the message
 * box before it checks anything. Saves that must refresh a cache are checked through
 * IHtmlService.GetWebPack or by fetching /public/login. Uploads whose handler stops on a message
 * box run on another task, so the test can answer the box while the upload is still waiting.
 */
using System.Net;
using System.Text.RegularExpressions;
using AngleSharp.Dom;
using BrabeTia.Context;
using BrabeTia.Models.WebSites;
using BrabeTia.Public.Apps.Advance;
using BrabeTia.Public.Apps.Advance.Datas;
using BrabeTia.Public.Apps.Webmanagernet;
using BrabeTia.Service.Core;
using BrabeTia.Service.WebSites.InterFaces;
using Bunit;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Hosting;
using Microsoft.Extensions.DependencyInjection;
using MudBlazor;
using static BrabeTia.Tests.Waits;

namespace BrabeTia.Tests;

/// <summary>The site with a web root of its own, where the uploads of these tests go.</summary>
public class AppearanceSite : SiteFactory
{
    /// <summary>
    /// Uploads land under this folder, for example uploads/files/images or uploads/files/others, so
    /// tests can check the files with plain File calls.
    /// </summary>
    public string WebRoot => Path.Combine(Folder, "wwwroot");

    protected override void ConfigureWebHost(IWebHostBuilder builder)
    {
        // The base settings go first, so that the web root key set below replaces any web root
        // they choose.
        base.ConfigureWebHost(builder);
        // Directory.CreateDirectory also returns an existing folder, so a second host built on the
        // same Folder does not fail, and FullName hands the host an absolute path.
        builder.UseSetting(WebHostDefaults.WebRootKey, Directory.CreateDirectory(WebRoot).FullName);
    }
}

/// <summary>
/// The site's appearance and file pages rendered by bunit on the running site's services
/// with its admin signed in; the dialogs they open show in a dialog provider beside them.
/// </summary>
public class AppearanceTests : AdminPageTests, IClassFixture<AppearanceSite>
{
    /// <summary>
    /// Kept to reach WebRoot and the Browser and Admin HTTP clients; scope, dialogs, Db, Render and
    /// JSInterop are inherited.
    /// </summary>
    readonly AppearanceSite site;
    /// <summary>
    /// These ids are used as the parent of new header and footer items, and to check that the
    /// defaults survive a delete.
    /// </summary>
    static readonly Guid DefaultHeader = BrabeTia.Common.Constants.預設頁首ID, DefaultFooter = BrabeTia.Common.Constants.預設頁腳ID;

    public AppearanceTests(AppearanceSite site) : base(site)
    {
        this.site = site;
    }

    /// <summary>
    /// Only the first input control whose trimmed label equals the text is used. While no such
    /// control is rendered, First throws, which is why the dialog forms call it inside
    /// WaitForAssertion. The value goes through ToString, so a number such as 5 is typed as "5".
    /// </summary>
    static void Set<T>(IRenderedComponent<T> page, string label, object value) where T : IComponent
        => page.FindAll(".mud-input-control").First(e => e.QuerySelector("label")?.TextContent.Trim() == label)
            .QuerySelector("input, textarea").Change(value.ToString());

    /// <summary>
    /// The caption must match exactly after trimming, so a button whose caption only contains the
    /// text is not pressed; with several matches the first wins.
    /// </summary>
    static void Press<T>(IRenderedComponent<T> page, string text) where T : IComponent
        => page.FindAll("button").First(e => e.TextContent.Trim() == text).Click();

    /// <summary>
    /// This is a substring check on the whole dialog provider, so text from a box that is still
    /// open from an earlier step also counts.
    /// </summary>
    void Said(string text) => dialogs.WaitForAssertion(() => Assert.Contains(text, dialogs.Markup));

    // The delete button of the list row that shows the text.
    static IElement DeleteOf<T>(IRenderedComponent<T> list, string text) where T : IComponent
    {
        // The list loads its rows after the first render, so the row's text is awaited before the
        // row is looked up.
        list.WaitForAssertion(() => Assert.Contains(text, list.Markup));
        // The first body row whose text contains the given text wins, and the first icon button in
        // that row is taken as its delete button.
        return list.FindAll("tbody tr").First(e => e.TextContent.Contains(text)).QuerySelector("button.mud-icon-button");
    }

    // An upload whose handler waits on a message box runs beside the test, which answers the box.
    Task UploadAside(IRenderedComponent<InputFile> input, InputFileContent file) => Task.Run(() => input.UploadFiles(file));

    /// <summary>
    /// Waits for the box's text, then closes it with its last button, so later Said calls do not
    /// find old text.
    /// </summary>
    void Answer(string text)
    {
        Said(text);
        // With several dialogs open, the last button in markup order belongs to the dialog
        // rendered last.
        dialogs.FindAll(".mud-dialog button").Last().Click();
    }

    /// <summary>
    /// Waits for the delete confirmation and presses its 刪除 button; the deletes and checks that
    /// follow run after this button is handled.
    /// </summary>
    void ConfirmDelete()
    {
        dialogs.WaitForAssertion(() => Assert.Contains("確定要刪除嗎", dialogs.Markup));
        dialogs.FindAll("button").First(e => e.TextContent.Trim() == "刪除").Click();
    }

    /// <summary>
    /// When size is above zero the content is that many zero bytes and is not a real image; the
    /// tests that pass a size only need the length, to go one byte over Constants.MaxUploadSize.
    /// Otherwise a small fixed PNG is used. The content type is image/png either way, even for the
    /// .mp4 names.
    /// </summary>
    static InputFileContent Png(string name, int size = 0)
        => InputFileContent.CreateFromBinary(size > 0 ? new byte[size] : Convert.FromBase64String(
            "iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAIAAACQd1PeAAAADElEQVR4nGP4z8AAAAMBAQDJ/pLvAAAAAElFTkSuQmCC"), name, null, "image/png");

    [Fact]
    public void BannerTemplateSavesItsWrapperHtml()
    {
        var html = scope.ServiceProvider.GetRequiredService<IHtmlService>();
        // Loading the cache before the save means the check at the end can only pass if the save
        // replaced the cached wrapper, not if it was first read after the save.
        html.GetWebPack();
        var page = Render<BrabeTia.Public.Apps.Advance.BannerTemplate>();
        Set(page, "HTML開始", "<div class=\"slider a1\">");
        Press(page, "儲存");
        Said("完成");
        // Single also shows that saving edits the one banner template row rather than adding
        // another.
        Assert.Equal("<div class=\"slider a1\">", Db().BannerTemplate.Single().BannerStart);
        // The site's cached wrapper is the saved one.
        Assert.Equal("<div class=\"slider a1\">", html.GetWebPack().bannertemp.BannerStart);
    }

    [Fact]
    public void BodyTemplateIsAddedAndAnEditOfTheActiveOneReachesTheSiteCache()
    {
        var id = Guid.NewGuid();
        // A new Guid is passed as Id, so the form saves a new template with that id.
        var page = Render<BodytemplateData>(p => p.Add(e => e.Id, id));
        Set(page, "描述", "A2樣板");
        Press(page, "儲存");
        Said("完成");
        Assert.Equal("A2樣板", Db().BodyTemplate.Single(e => e.BodyTemplateId == id).BodyTemplateDesc);

        // The second form edits the default body template, the one the site cache serves.
        var active = Render<BodytemplateData>(p => p.Add(e => e.Id, BrabeTia.Common.Constants.預設BODY樣板));
        Set(active, "內容共用開始:", "<div class=\"a2-content\">");
        Press(active, "儲存");
        // The first save's 完成 box was never closed, so two open dialogs mean the second save has
        // answered too.
        dialogs.WaitForAssertion(() => Assert.Equal(2, dialogs.FindAll(".mud-dialog").Count));
        Assert.Equal("<div class=\"a2-content\">", scope.ServiceProvider.GetRequiredService<IHtmlService>().GetWebPack().body.SubBodyTemplateHtmlStart);
    }

    [Fact]
    public void TheDefaultBodyTemplateHeaderAndFooterCannotBeDeletedOthersCan()
    {
        using (var db = Db())
        {
            // LCID 1028 matches the culture the header form saves under in the next test, so this
            // header shows in the same list as the default header.
            db.Header.Add(new BrabeTia.Models.WebSites.Header { HeaderId = Guid.NewGuid(), Desc = "另一頁首", LCID = 1028 });
            db.SaveChanges();
        }
        DeleteOf(Render<Bodytemplate>(), "預設Body樣板").Click();
        DeleteOf(Render<BrabeTia.Public.Apps.Advance.Header>(), "預設頁首").Click();
        DeleteOf(Render<BrabeTia.Public.Apps.Advance.Footer>(), "預設頁腳").Click();
        // The three default rows give no confirmation box at all, so the delete stops before it
        // asks.
        Assert.DoesNotContain("確定要刪除嗎", dialogs.Markup);
        Assert.True(Db().BodyTemplate.Any(e => e.BodyTemplateId == BrabeTia.Common.Constants.預設BODY樣板));

        // A header that is not the default one does get the confirmation box and is removed.
        DeleteOf(Render<BrabeTia.Public.Apps.Advance.Header>(), "另一頁首").Click();
        ConfirmDelete();
        // The row is removed after the dialog closes, so it is polled rather than checked once.
        Eventually(() => Assert.False(Db().Header.Any(e => e.Desc == "另一頁首")));
        Assert.True(Db().Header.Any(e => e.HeaderId == DefaultHeader));
    }

    [Fact]
    public async Task HeaderIsMadeInTheCurrentCultureAndItsNewItemShowsInThePublicHeader()
    {
        var id = Guid.NewGuid();
        var form = Render<HeaderData>(p => p.Add(e => e.Id, id));
        // A header that is not saved yet has no item table; the table shows only after the save,
        // as the wait below checks.
        Assert.Empty(form.FindAll("table"));
        Set(form, "描述", "A3頁首");
        Press(form, "儲存");
        Answer("完成");
        // The new header takes the session's LCID, 1028, not a value typed into the form.
        Assert.Equal(1028, Db().Header.Single(e => e.HeaderId == id).LCID);
        form.WaitForAssertion(() => Assert.Single(form.FindAll("table")));

        // The item form reads its content from the editor through JS interop, so the call is set
        // up to return the new text.
        JSInterop.Setup<string>("TinyMceGetValue", "HeaderContentString").SetResult("<p>A3公告</p>");
        var item = Render<HeaderItemData>(p => p.Add(e => e.Id, Guid.NewGuid()).Add(e => e.PId, DefaultHeader));
        Press(item, "儲存");
        Said("完成");
        // The public page serves the cached header, so the new item only shows if the save
        // refreshed the cache.
        Assert.Contains("<p>A3公告</p>", await site.Browser().GetStringAsync("/public/login"));
        var list = Render<HeaderData>(p => p.Add(e => e.Id, DefaultHeader));
        // The default header's list shows two rows once this item is saved.
        list.WaitForAssertion(() => Assert.Equal(2, list.FindAll("tbody tr").Count));
    }

    [Fact]
    public async Task FooterItemIsListedUnderItsFooterAndShowsInThePublicFooter()
    {
        // The footer item form reads its content the same way, through the TinyMceGetValue call.
        JSInterop.Setup<string>("TinyMceGetValue", "FooterContentString").SetResult("<p>A4客服專線</p>");
        var id = Guid.NewGuid();
        var item = Render<FooterItemData>(p => p.Add(e => e.Id, id).Add(e => e.PId, DefaultFooter));
        Press(item, "儲存");
        Said("完成");
        Assert.Contains("<p>A4客服專線</p>", await site.Browser().GetStringAsync("/public/login"));
        var form = Render<FooterData>(p => p.Add(e => e.Id, DefaultFooter));
        DeleteOf(form, "11").Click();
        ConfirmDelete();
        Eventually(() => Assert.False(Db().FooterHtmlContent.Any(e => e.FooterHtmlContentId == id)));
        // The delete refreshes the site's cache after it.
        Eventually(() => Assert.DoesNotContain("A4客服專線", site.Browser().GetStringAsync("/public/login").GetAwaiter().GetResult()));
    }

    [Fact]
    public async Task StaticImportIsUploadedEditedOnDiskAndDeletedWithItsFile()
    {
        var id = Guid.NewGuid();
        var form = Render<StaticimportData>(p => p.Add(e => e.Id, id));
        // The load order is typed as 5 and must come back as SortBy 5.
        Set(form, "載入順序", 5);
        form.FindComponent<InputFile>().UploadFiles(InputFileContent.CreateFromText("console.log(1);", "a5site.js"));
        Press(form, "儲存");
        Said("完成");
        var row = Db().StaticImports.Single(e => e.StaticImportsId == id);
        // The extension is stored without its dot, and ImportStrings is the site-relative URL of
        // the uploaded file.
        Assert.Equal(("a5site.js", "js", 5, "/uploads/files/others/a5site.js"), (row.FileName, row.Extenstion, row.SortBy, row.ImportStrings));
        // RealyPath is the absolute path under the site's web root, and the edit and delete steps
        // below use it to reach the file.
        Assert.Equal(Path.Combine(site.WebRoot, "uploads/files/others/a5site.js"), row.RealyPath);

        // An anonymous client is sent away from the file editor; only the signed-in admin client
        // below gets the page.
        Assert.Equal(HttpStatusCode.Redirect, (await site.Browser().GetAsync($"/Edit/{id}")).StatusCode);
        var admin = await site.Admin();
        var html = await admin.GetStringAsync($"/Edit/{id}");
        Assert.Contains("console.log(1);", html);
        // The Save handler checks the antiforgery token, so the token is read from the hidden
        // field of the page just fetched and posted back with the form.
        var token = Regex.Match(html, "name=\"__RequestVerificationToken\" type=\"hidden\" value=\"([^\"]+)\"").Groups[1].Value;
        var saved = await admin.PostAsync($"/Edit/{id}?handler=Save", new FormUrlEncodedContent(new Dictionary<string, string>
        {
            ["Id"] = id.ToString(), ["Input"] = "console.log(2);", ["__RequestVerificationToken"] = token,
        }));
        // After saving, the editor redirects back to this import's data page.
        Assert.Equal($"/staticimport/data/{id}", saved.Headers.Location?.OriginalString);
        // The edit is written into the file on disk, not only into the database.
        Assert.Equal("console.log(2);", File.ReadAllText(row.RealyPath));

        DeleteOf(Render<Staticimport>(), "a5site.js").Click();
        ConfirmDelete();
        // The assertion passes only when both the file and the row are gone.
        Eventually(() => Assert.False(File.Exists(row.RealyPath) || Db().StaticImports.Any(e => e.StaticImportsId == id)));
    }

    [Fact]
    public void ProductDisplaySettingsAreSaved()
    {
        var page = Render<ProductSettings>();
        Set(page, "每頁幾筆", 24);
        Press(page, "儲存");
        Said("完成");
        using var db = Db();
        // The product settings are stored as JSON in the Setting row named AppSetting, so the
        // check looks for the serialised PageNum.
        Assert.Contains("\"PageNum\":24", db.Setting.Single(e => e.Name == "AppSetting").Json);
    }

    [Fact]
    public void HomeListTemplatesAreSaved()
    {
        var page = Render<IndexListTemplate>();
        // The page's textareas have no labels to find them by; the first one holds the product
        // list's HTML start, as the assertions below show.
        page.FindAll("textarea")[0].Change("<div class=\"products a7\">");
        // The fourth textarea holds the news list's HTML end.
        page.FindAll("textarea")[3].Change("</div><!-- a7 -->");
        Press(page, "儲存");
        Said("完成");
        using var db = Db();
        Assert.Equal("<div class=\"products a7\">", db.ProductListTemplate.Single().HtmlStart);
        Assert.Equal("</div><!-- a7 -->", db.NewsListTemplate.Single().HtmlEnd);
    }

    [Fact]
    public void JsInitialiserIsSaved()
    {
        var id = Guid.NewGuid();
        var page = Render<JsInitsData>(p => p.Add(e => e.Id, id));
        Set(page, "名稱", "InitCarousel");
        Press(page, "儲存");
        Said("完成");
        Assert.Equal("InitCarousel", Db().JsOnInit.Single(e => e.JsOnInitId == id).JsOnInitName);
    }

    [Fact]
    public void FolderManagerMakesAFolderAndUploadsAnImageIntoIt()
    {
        var page = Render<BrabeTia.Public.Apps.Webmanagernet.Folders>();
        // The trigger is a function, so the element is found again on each retry, after every new
        // render.
        void Menu(Func<IElement> trigger, string item)
        {
            // ContextMenu raises the contextmenu event; while the element is not there it throws,
            // and WaitForAssertion tries again.
            page.WaitForAssertion(() => trigger().ContextMenu());
            page.WaitForAssertion(() => Assert.NotEmpty(page.FindAll(".blazor-context-menu li")));
            page.FindAll(".blazor-context-menu li").First(e => e.TextContent.Trim() == item).Click();
        }
        // Right-clicking the empty area of the grid opens the menu for the current level.
        Menu(() => page.Find("div.col-12"), "新增目錄");
        // The folder name box is in a dialog that renders after the menu click, so setting it is
        // retried until it exists.
        page.WaitForAssertion(() => Set(page, "目錄名稱", "A9相簿"));
        Press(page, "儲存");
        Eventually(() => Assert.Single(Db().Folders.Where(e => e.FolderName == "A9相簿")));
        var folder = Db().Folders.Single(e => e.FolderName == "A9相簿");
        // A folder made in this manager is typed image without the test choosing a type.
        Assert.Equal("image", folder.FolderType);
        // The folder's name sits in a div with no class attribute, which keeps the wider
        // containers that also contain the name from matching.
        Menu(() => page.FindAll(".mud-grid div").First(e => e.GetAttribute("class") == null && e.TextContent.Trim() == "A9相簿"), "檢視");
        page.FindComponent<InputFile>().UploadFiles(Png("a9red.png"));
        // The image row takes the key of the folder that was opened, so the upload went into it.
        Eventually(() => Assert.Equal(folder.FolderKey, Db().ResourceImagesFiles.Single(e => e.FileName == "a9red.png").FolderKey));
        Assert.True(File.Exists(Path.Combine(site.WebRoot, "uploads/files/images/a9red.png")));
        Menu(() => page.Find("div.col-12"), "返回上一層");
        // Back at the top level, the image uploaded inside the folder is not listed.
        page.WaitForAssertion(() => Assert.DoesNotContain("a9red.png", page.Markup));
    }

    [Fact]
    public void PickerUploadsAnImageAndHandsItToTheEditor()
    {
        var picker = Render<TinymceFolders>(p => p.Add(e => e.FileType, "image"));
        // An image uploaded in the picker is saved and then listed by file name.
        picker.FindComponent<InputFile>().UploadFiles(Png("a10blue.png"));
        picker.WaitForAssertion(() => Assert.Contains("a10blue.png", picker.Markup));
        // The check button hands the chosen file to the editor.
        picker.FindAll(".upload-item").First(e => e.TextContent.Contains("a10blue.png")).QuerySelector("button.check").Click();
        // The editor gets the site-relative URL of the image as the first argument of SelectImgJS.
        Eventually(() => Assert.Equal("/uploads/files/images/a10blue.png", JSInterop.VerifyInvoke("SelectImgJS").Arguments[0]));
    }

    [Fact]
    public async Task PickerRefusesAFolderDeeperThanTheSettingAndAFileOverTheSizeLimit()
    {
        var settings = scope.ServiceProvider.GetRequiredService<SettingService>();
        var manage = settings.GetImageManage();
        // With MaxFolderSize at 2, a folder at the first and at the second level is allowed and a
        // third level is refused.
        manage.MaxFolderSize = 2;
        await settings.SaveImageManage(manage);
        var picker = Render<TinymceFolders>(p => p.Add(e => e.FileType, "image"));
        void NewFolder(string name)
        {
            Press(picker, "新增目錄資料夾");
            picker.WaitForAssertion(() => Set(picker, "目錄名稱", name));
            Press(picker, "儲存");
        }
        // Opening a folder re-renders the list, so the link is looked up again until it exists.
        void Open(string name) => picker.WaitForAssertion(() => picker.FindAll(".upload-file a").First(e => e.TextContent == name).Click());
        NewFolder("第一層");
        Open("第一層");
        NewFolder("第二層");
        Open("第二層");
        NewFolder("第三層");
        Said("目錄最多2層");
        // Ordering by FolderKey shows the two allowed folders in the order they were made, and
        // nothing under the third name.
        Assert.Equal(new[] { "第一層", "第二層" }, Db().Folders.Where(e => e.FolderName.EndsWith("層")).OrderBy(e => e.FolderKey).Select(e => e.FolderName));

        // One byte over Constants.MaxUploadSize is enough to be refused. The upload runs on
        // another task because its handler waits on the box that Answer closes.
        var big = UploadAside(picker.FindComponent<InputFile>(), Png("a10big.png", (int)BrabeTia.Common.Constants.MaxUploadSize + 1));
        Answer("檔案限制大小為4MB");
        await big;
        // The refused image leaves no row behind.
        Assert.False(Db().ResourceImagesFiles.Any(e => e.FileName == "a10big.png"));
    }

    [Fact]
    public async Task PickerKeepsMediaAndFilesInTheirOwnFoldersAndTables()
    {
        // Folders are written straight to the database here, with the type each picker lists,
        // rather than made through the page.
        BrabeTia.Models.WebSites.Folders Folder(string name, string type)
        {
            using var db = Db();
            var folder = db.Folders.Add(new() { FolderId = Guid.NewGuid(), FolderName = name, FolderType = type, CreatedTime = DateTime.Now, LastUpdatedTime = DateTime.Now }).Entity;
            db.SaveChanges();
            return folder;
        }
        Folder("A10影音", "media");
        var picker = Render<TinymceFolders>(p => p.Add(e => e.FileType, "media"));
        // A file over the size limit skips only itself.
        var input = picker.FindComponent<InputFile>();
        // Both files go in one upload: the oversized one is refused with a box, and the small one
        // must still be saved after it.
        var upload = Task.Run(() => input.UploadFiles(Png("a10big.mp4", (int)BrabeTia.Common.Constants.MaxUploadSize + 1), Png("a10clip.mp4")));
        Answer("檔案限制大小為4MB");
        await upload;
        picker.WaitForAssertion(() => Assert.Contains("a10clip.mp4", picker.Markup));
        // No upload-in-progress text is left once the batch has finished.
        Assert.DoesNotContain("圖片上傳中", picker.Markup);
        // A media file uploaded into a folder is listed there and not at the root.
        picker.FindAll(".upload-file a").First(e => e.TextContent == "A10影音").Click();
        // After the folder is opened, uploads go into that folder.
        picker.FindComponent<InputFile>().UploadFiles(Png("a10inner.mp4"));
        picker.WaitForAssertion(() => Assert.Contains("a10inner.mp4", picker.Markup));
        Assert.DoesNotContain("a10clip.mp4", picker.Markup);
        picker.Find(".upload-back button").Click();
        picker.WaitForAssertion(() => Assert.Contains("a10clip.mp4", picker.Markup));
        Assert.DoesNotContain("a10inner.mp4", picker.Markup);
        // The folder still holds a file, so the delete is refused with a box.
        picker.FindAll(".upload-file").First(e => e.TextContent.Contains("A10影音")).QuerySelector("button.delete").Click();
        Answer("底下有文件無法刪除");
        // The search keeps to the names that hold the text.
        picker.Find(".upload-search input").Change("a10none");
        // The first search button runs the search; no name contains a10none, so the clip is
        // hidden.
        picker.FindAll(".upload-search button")[0].Click();
        picker.WaitForAssertion(() => Assert.DoesNotContain("a10clip.mp4", picker.Markup));
        // The second button brings the full list back, which the next step needs to find the clip
        // again.
        picker.FindAll(".upload-search button")[1].Click();
        picker.WaitForAssertion(() => picker.FindAll(".upload-item").First(e => e.TextContent.Contains("a10clip.mp4")).QuerySelector("button.delete").Click());
        ConfirmDelete();
        // Deleting a media file removes its row and its file under uploads/files/medias.
        Eventually(() => Assert.False(Db().ResourceMediaFiles.Any(e => e.FileName == "a10clip.mp4") || File.Exists(Path.Combine(site.WebRoot, "uploads/files/medias/a10clip.mp4"))));

        // Files picked in the file list move to the chosen folder.
        var target = Folder("A10文件", "file");
        var files = Render<TinymceFolders>(p => p.Add(e => e.FileType, "file"));
        files.FindComponent<InputFile>().UploadFiles(InputFileContent.CreateFromText("%PDF-1.4", "a10doc.pdf"));
        // The row's checkbox picks the document for the move, once the uploaded row has rendered.
        files.WaitForAssertion(() => files.FindAll(".upload-item").First(e => e.TextContent.Contains("a10doc.pdf")).QuerySelector("input").Change(true));
        files.WaitForAssertion(() => files.FindAll("button").First(e => e.TextContent.Trim() == "移動資料夾").Click());
        var cascader = files.FindComponent<BootstrapBlazor.Components.Cascader<int>>().Instance;
        // The cascader's value is set by invoking its ValueChanged callback on the renderer's
        // dispatcher, which is how the page learns the target folder's key.
        await files.InvokeAsync(() => cascader.ValueChanged.InvokeAsync(target.FolderKey));
        files.Find(".move-folder button").Click();
        Answer("變更成功");
        // The move changes the file row's FolderKey to the chosen folder's key.
        Assert.Equal(target.FolderKey, Db().ResourceFiles.Single(e => e.FileName == "a10doc.pdf").FolderKey);
    }

    [Fact]
    public void GeneralUploadIsSavedListedAndDeletedWithItsFile()
    {
        var page = Render<BrabeTia.Public.Apps.Webmanagernet.ResourceFiles>();
        page.FindComponent<InputFile>().UploadFiles(InputFileContent.CreateFromText("%PDF-1.4", "a11doc.pdf"));
        // General uploads go under uploads/files/others, and SavePath holds that absolute path.
        var path = Path.Combine(site.WebRoot, "uploads/files/others/a11doc.pdf");
        Eventually(() => Assert.Equal(path, Db().ResourceFiles.Single(e => e.FileName == "a11doc.pdf").SavePath));
        // The file is written byte for byte, so its text reads back unchanged.
        Assert.Equal("%PDF-1.4", File.ReadAllText(path));
        DeleteOf(page, "a11doc.pdf").Click();
        ConfirmDelete();
        Eventually(() => Assert.False(File.Exists(path) || Db().ResourceFiles.Any(e => e.FileName == "a11doc.pdf")));
    }

    [Fact]
    public async Task ImageUploadIsSavedAndASecondFileOfTheSameNameIsRefused()
    {
        var page = Render<ResouceImage>();
        page.FindComponent<InputFile>().UploadFiles(Png("a12green.png"));
        // LoadPath is the site-relative URL, while the file itself is under the web root.
        Eventually(() => Assert.Equal("/uploads/files/images/a12green.png", Db().ResourceImagesFiles.Single(e => e.FileName == "a12green.png").LoadPath));
        Assert.True(File.Exists(Path.Combine(site.WebRoot, "uploads/files/images/a12green.png")));
        // The second upload has the same name and stops on a box, so it runs on another task while
        // Answer closes the box.
        var second = UploadAside(page.FindComponent<InputFile>(), Png("a12green.png"));
        Answer("檔案名稱重複");
        await second;
        // The duplicate adds no second row.
        Assert.Single(Db().ResourceImagesFiles.Where(e => e.FileName == "a12green.png"));
    }

    [Fact]
    public void ImageAndCropperSettingsAreSaved()
    {
        var page = Render<BrabeTia.Public.Apps.Webmanagernet.ImageManage>();
        var select = page.FindComponent<MudSelect<BrabeTia.Models.ViewModel.ViewCroppie>>().Instance;
        // Choosing the first item in the select loads that cropper entry into the form below. The
        // value is set through ValueChanged on the dispatcher.
        page.InvokeAsync(() => select.ValueChanged.InvokeAsync(page.FindComponent<MudSelectItem<BrabeTia.Models.ViewModel.ViewCroppie>>().Instance.Value));
        // The card header's button opens the panel whose first input is set next; setting it is
        // retried until the panel has rendered.
        page.Find(".mud-card-header button").Click();
        page.WaitForAssertion(() => page.FindAll(".mud-expand-panel input")[0].Change("300"));
        Press(page, "儲存");
        Said("完成");
        using var db = Db();
        // The cropper settings are stored as JSON in the Setting row named ImageManage: width 300
        // as typed, height 0, FromType 0.
        Assert.Contains("\"viewport\":{\"height\":0,\"width\":300},\"FromType\":0", db.Setting.Single(e => e.Name == "ImageManage").Json);
    }
}
