/*
 * Backs an editor page for one HTML content block of a page, with its linked product and news
 * lists. OnInitialized loads the block by Id into the shared field data, or builds an unsaved one
 * under the page content PId. After the first render the TinyMCE editors are loaded. OnSend reads
 * the editor text through JS interop, makes sure a row exists, batch-updates it and reloads data
 * from the store. The product and news handlers then use data.PageHtmlContentKey to link rows and
 * refresh the two server-paged tables, and they refuse to add while that key is still 0, so the
 * block must be saved first.
 */
using BrabeTia.Context;
using BrabeTia.Exts;
using BrabeTia.Models.Core;
using BrabeTia.Models.WebSites;
using BrabeTia.Shares.Shared;
using BootstrapBlazor.Components;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.EntityFrameworkCore;
using Microsoft.JSInterop;
using MudBlazor;
using Newtonsoft.Json;
using Serilog;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using Z.EntityFramework.Plus;

namespace BrabeTia.Public.Apps.Webmanagernet.Datas
{
    public class PageHtmlContentDataBase : BaseComponent
    {
        [Parameter]
        public Guid Id { get; set; } = Guid.Empty;

        [Parameter]
        public Guid PId { get; set; } = Guid.Empty;

        protected List<MudBlazor.BreadcrumbItem> items = new List<MudBlazor.BreadcrumbItem>();

        protected MudForm form;

        protected bool success;

        protected PageHtmlContent data { get; set; } = new PageHtmlContent();

        protected string[] errors = { };

        /// <summary>
        /// Holds the banner Guid as lowercase text for binding; OnSend parses it back into
        /// data.BannerId only when it is not empty.
        /// </summary>
        protected string StrBannerID = "";

        /// <summary>
        /// Row whose SortBy SaveProduct writes; only its PageHtmlContentProtuctsKey and SortBy are
        /// read there.
        /// </summary>
        protected PageHtmlContentProtucts pageHtmlContentProtuct { get; set; } = new PageHtmlContentProtucts();

        protected string SearchProductNo { get; set; } = "";

        protected MudTable<PageHtmlContentProtucts> table;

        protected List<NewsTag> newsTagList = new List<NewsTag>();

        protected PageHtmlContentNews pageHtmlContentNews { get; set; } = new PageHtmlContentNews();
        /// <summary>
        /// Table refreshed after each news save, delete or add.
        /// </summary>
        protected MudTable<PageHtmlContentNews> Newstable;

        protected DialogOptions dialogOptions = new DialogOptions()
        {
            FullWidth = true,
            CloseButton = true
        };

        /// <summary>
        /// Value "0" lines up with the ProductClassKey and NewsTagKey of 0 that OnSectionTagChange
        /// sets, so a reset key selects this entry.
        /// </summary>
        protected CascaderItem defaultCascaderItem = new CascaderItem() { Value = "0", Text = "請選擇" };

        protected List<CascaderItem> ModuleOptions = new List<CascaderItem>();

        protected bool isShowTitleText = false;
        /// <summary>
        /// Turns the flag into a CSS display value: false gives "none", true gives "block".
        /// </summary>
        protected string isShowTitleTextString
        {
            get
            {
                if (isShowTitleText == false)
                    return "none";
                return "block";
            }
        }

        protected override void OnInitialized()
        {
            using var db = _dbContextFactory.CreateDbContext();
            {

                items = _commonService.GetBreadcrumbItem(64);
                // FirstOrDefault returns null when no row has this Id, which starts the new-record
                // branch.
                data = db.PageHtmlContent.Where(e => e.PageHtmlContentId == Id).FirstOrDefault();
                if (data == null)
                {
                    // Takes the key of the parent page content in the current culture; First
                    // throws if no PageContent row matches PId and the current LCID.
                    var PageContentKey = db.PageContent.Where(e => e.PageContentId == PId && e.LCID == CultureInfo.CurrentCulture.LCID).Select(e => e.PageContentKey).First();
                    // Places the new block after the page's existing blocks: with sort values 10
                    // and 20 already stored, the top value 20 plus 10 gives 30.
                    var SortBy = db.PageHtmlContent.Where(e => e.PageContentKey == PageContentKey).OrderByDescending(e => e.SortBy).Select(e => e.SortBy).FirstOrDefault() + 10;
                    data = new PageHtmlContent
                    {
                        PageHtmlContentId = Id,
                        PageContentKey = PageContentKey,
                        PageContentId = PId,
                        TitleColor = "#000000",
                        ContainerClass = "container",
                        SortBy = SortBy
                    };
                }
                else
                {
                    if (string.IsNullOrEmpty(data.ContainerClass))
                    {
                        // An empty container class on a stored row is shown as a single space;
                        // OnSend turns any whitespace-only value back into "" before saving.
                        data.ContainerClass = " ";
                    }
                }
                if (data.BannerId.HasValue)
                {
                    StrBannerID = data.BannerId.Value.ToString().ToLower();
                }

                // Only tags of the News data type are loaded into this list.
                newsTagList = db.NewsTag.Where(e => e.DataType == (int)NewsDataType.News).ToList();
                // Builds ModuleOptions from the loaded SectionTag, and it also sets whether the
                // title text is shown.
                GetSectionTagItems();
                base.OnInitialized();
            }
        }
        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            if (firstRender)
            {

                // Unloads and then reloads the editors, only on the first render, so later
                // re-renders do not set them up again.
                await _jSRuntime.InvokeVoidAsync("TinyMceUnLoad");
                await _jSRuntime.InvokeVoidAsync("TinyMceLoader");
            }
        }
        protected async Task OnSend()
        {
            using var context = new BrabeTiaContext(_dbOptions);
            {
                try
                {
                    // The editors hold their own text, so the current values are read by element
                    // id and copied into data before anything is written.
                    var result = await _jSRuntime.InvokeAsync<string>("TinyMceGetValue", "PageContentString");
                    data.PageContentString = result;

                    var rResult = await _jSRuntime.InvokeAsync<string>("TinyMceGetValue", "TitleTextString");
                    data.TitleText = rResult;



                    // The batch Update below only changes rows that already exist, so a new block
                    // first gets a minimal row with its Id, page content id and key.
                    if (context.PageHtmlContent.Where(e => e.PageHtmlContentId == Id).FirstOrDefault() == null)
                    {
                        var PageContent = context.PageContent.Where(e => e.PageContentId == PId && e.LCID == CultureInfo.CurrentCulture.LCID).First();
                        context.PageHtmlContent.Add(new PageHtmlContent
                        {
                            PageHtmlContentId = Id,
                            PageContentId = PId,
                            PageContentKey = PageContent.PageContentKey
                        });
                        context.SaveChanges();
                    }

                    if (!string.IsNullOrEmpty(StrBannerID))
                    {
                        data.BannerId = Guid.Parse(StrBannerID);
                    }

                    // Undoes the single-space value set in OnInitialized, so blank container
                    // classes are saved as "".
                    if (string.IsNullOrWhiteSpace(data.ContainerClass))
                    {
                        data.ContainerClass = "";
                    }

                    // Z.EntityFramework.Plus sends this as a direct UPDATE of the listed columns
                    // for rows with this Id, without loading them; columns not listed keep their
                    // stored values.
                    context.PageHtmlContent.Where(e => e.PageHtmlContentId == Id).Update(e => new PageHtmlContent
                    {
                        // 區塊類型
                        SectionTag = data.SectionTag,
                        // 排序
                        SortBy = data.SortBy,
                        // 頁面內容代碼
                        PageContentString = data.PageContentString,
                        // Banner Id
                        BannerId = data.BannerId,
                        // 標題文字 
                        TitleText = data.TitleText,
                        // 標題文字顏色
                        TitleColor = data.TitleColor,
                        //最大筆數
                        MaxCount = data.MaxCount,
                        //排序方式
                        SortType = data.SortType,

                        RowCount1 = data.RowCount1,
                        RowCount2 = data.RowCount2,


                        SectionDesc = data.SectionDesc,
                        ContainerClass = data.ContainerClass,

                        ShowType = data.ShowType,

                        NewsTagKey = data.NewsTagKey,
                        ProductClassKey = data.ProductClassKey
                    });
                    await context.SaveChangesAsync();

                    // Reloads the stored row so data carries the key the store holds; a nonzero
                    // PageHtmlContentKey is what AddProduct and AddNews check for.
                    data = context.PageHtmlContent.AsNoTracking().Where(e => e.PageHtmlContentId == Id).FirstOrDefault();
                    StateHasChanged();
                    await _dialogService.ShowMessageBox("", "完成", "OK");
                }
                catch (Exception e)
                {
                    // Any failure in reading the editors or writing is logged and reported in a
                    // message box, and it is not rethrown.
                    Log.Error(e, "");
                    await _dialogService.ShowMessageBox("", "失敗", "OK");
                }
            }
        }

        /// <summary>
        /// Inner-joins link rows to Product on ProductKey, so links whose product is missing are
        /// left out. It keeps only links of the current block, orders them by SortBy and adds the
        /// product name and number for display. The paging state is passed to ToMudTableDataAsync,
        /// and the query runs on the shared _context, not a factory context.
        /// </summary>
        protected async Task<TableData<PageHtmlContentProtucts>> ServerReload(TableState state)
        {

            var list = await _context.PageHtmlContentProtucts.Join(_context.Product,
                ph => ph.ProductKey,
                p => p.ProductKey,
                (ph, p) => new { ph, p }).Where(e => e.ph.PageHtmlContentKey == data.PageHtmlContentKey).OrderBy(e => e.ph.SortBy).Select(e => new PageHtmlContentProtucts
                {
                    SortBy = e.ph.SortBy,
                    ProductKey = e.ph.ProductKey,
                    ProductName = e.p.ProductName,
                    ProductNo = e.p.ProductNo,
                    PageHtmlContentKey = e.ph.PageHtmlContentKey,
                    PageHtmlContentProtuctsKey = e.ph.PageHtmlContentProtuctsKey
                }).AsQueryable().ToMudTableDataAsync(state);

            return list;

        }

        protected async Task AddProduct(string ProductNo)
        {

            var user = _userService.getCurrentUser();
            using var context = _dbContextFactory.CreateDbContext();
            {
                // Looks the product up by its number in the current culture; when none is found,
                // only the not-found message is shown.
                var product = context.Product.Where(e => e.ProductNo == ProductNo && e.LCID == CultureInfo.CurrentCulture.LCID).FirstOrDefault();
                if (product != null)
                {

                    // A block that is not yet saved still has key 0, so nothing is linked and the
                    // user is asked to save first.
                    if (data.PageHtmlContentKey == 0)
                    {
                        await _dialogService.ShowMessageBox("", "請先儲存後再新增", "OK");
                        return;
                    }


                    // Appends after the current last product: a top SortBy of 20 gives 30, and
                    // with no links FirstOrDefault gives 0, so the first link gets 10.
                    var SortBy = context.PageHtmlContentProtucts
                        .Where(e => e.PageHtmlContentKey == data.PageHtmlContentKey)
                        .OrderByDescending(e => e.SortBy)
                        .Select(e => e.SortBy)
                        .FirstOrDefault();
                    context.PageHtmlContentProtucts.Add(new PageHtmlContentProtucts
                    {
                        CreatedBy = user.UserInfoId,
                        CreatedTime = DateTime.Now,
                        LastUpdatedTime = DateTime.Now,
                        LastUpdatedBy = user.UserInfoId,
                        SortBy = SortBy + 10,
                        ProductKey = product.ProductKey,
                        ProductNo = product.ProductNo,
                        PageHtmlContentKey = data.PageHtmlContentKey
                    });
                    context.SaveChanges();
                    await table.ReloadServerData();
                }
                else
                {
                    await _dialogService.ShowMessageBox("", "查無品項", "OK");

                }
            }

        }

        /// <summary>
        /// The parameter named data hides the field; only its PageHtmlContentProtuctsKey is used,
        /// and the delete runs directly without asking for confirmation.
        /// </summary>
        protected void DelProduct(PageHtmlContentProtucts data)
        {
            using var context = _dbContextFactory.CreateDbContext();
            {
                context.PageHtmlContentProtucts.Where(e => e.PageHtmlContentProtuctsKey == data.PageHtmlContentProtuctsKey).Delete();
                context.SaveChanges();

                // Reloads the table so the removed row disappears from the list.
                table.ReloadServerData();
            }
        }

        protected async Task SaveProduct(MouseEventArgs mouseEventArgs)
        {
            var user = _userService.getCurrentUser();

            using var context = _dbContextFactory.CreateDbContext();
            {
                // Only SortBy and the update audit fields are written, so the table order changes
                // on the next reload.
                context.PageHtmlContentProtucts.Where(e => e.PageHtmlContentProtuctsKey == pageHtmlContentProtuct.PageHtmlContentProtuctsKey).Update(e => new PageHtmlContentProtucts
                {
                    SortBy = pageHtmlContentProtuct.SortBy,
                    LastUpdatedTime = DateTime.Now,
                    LastUpdatedBy = user.UserInfoId,
                   
                });
                context.SaveChanges();
                await table.ReloadServerData();
            }

        }
        // News 

        protected async Task<TableData<PageHtmlContentNews>> NewsServerReload(TableState state)
        {

            // Works like ServerReload, but joins news links to News on the news key and adds
            // NewsTitle for display.
            var list = await _context.PageHtmlContentNews.Join(_context.News,
                ph => ph.Newskey,
                p => p.NewsKey,
                (ph, p) => new { ph, p }).Where(e => e.ph.PageHtmlContentKey == data.PageHtmlContentKey).OrderBy(e => e.ph.SortBy).Select(e => new PageHtmlContentNews
                {
                    SortBy = e.ph.SortBy,
                    Newskey = e.ph.Newskey,
                    NewsTitle = e.p.NewsTitle,
                    PageHtmlContentKey = e.ph.PageHtmlContentKey,
                    PageHtmlContentNewsKey = e.ph.PageHtmlContentNewsKey
                }).AsQueryable().ToMudTableDataAsync(state);

            return list;

        }
        protected async Task SaveNews(MouseEventArgs mouseEventArgs)
        {
            
            var user = _userService.getCurrentUser();

            using var context = _dbContextFactory.CreateDbContext();
            {
                // Writes SortBy and the audit fields for the link row held in pageHtmlContentNews.
                context.PageHtmlContentNews.Where(e => e.PageHtmlContentNewsKey == pageHtmlContentNews.PageHtmlContentNewsKey).Update(e => new PageHtmlContentNews
                {
                    SortBy = pageHtmlContentNews.SortBy,
                    LastUpdatedTime = DateTime.Now,
                    LastUpdatedBy = user.UserInfoId,

                });
                context.SaveChanges();
                await Newstable.ReloadServerData();
            }

        }

        protected async Task DelNews(PageHtmlContentNews data)
        {

            // A cancelled confirmation returns before any context is created, so nothing is
            // deleted.
            var result = await _dialogService.Show<DeleteConfirmDialog>().Result;
            if (result.Canceled)
                return;

            using var context = _dbContextFactory.CreateDbContext();
            {
                context.PageHtmlContentNews.Where(e => e.PageHtmlContentNewsKey == data.PageHtmlContentNewsKey).Delete();
                context.SaveChanges();

                await Newstable.ReloadServerData();
            }
        }

        /// <summary>
        /// Opens the news picker with the block and its section tag as parameters. After a
        /// confirmed choice, each picked item that is not yet linked is added after the current
        /// last sort value, all in one save.
        /// </summary>
        protected async Task AddNews()
        {
            var options = new DialogParameters();
            options.Add("data", data);
            options.Add("sectionTag", data.SectionTag);

            var dioptions = new DialogOptions();
            dioptions.FullWidth = true;
            dioptions.CloseButton = true;
            var dialog = _dialogService.Show<NewsSeleceDialog>("Selected", options, dioptions);
            var result = await dialog.Result;

            if (!result.Canceled)
            {
                // The check runs after the picker closes, so a selection made for an unsaved block
                // is thrown away.
                if (data.PageHtmlContentKey == 0)
                {
                    await _dialogService.ShowMessageBox("", "請先儲存後再新增", "OK");
                    return;
                }

                // The picker result is expected to be a set of News entities.
                var nd = result.Data as HashSet<News>;

                using (BrabeTiaContext _dbContext = new BrabeTiaContext(_dbOptions))
                {
                    foreach (var item in nd)
                    {
                        // Skips news that is already linked to this block, so picking it again
                        // does not create a second link.
                        if (_dbContext.PageHtmlContentNews.Where(e => e.Newskey == item.NewsKey && e.PageHtmlContentKey == data.PageHtmlContentKey).Any())
                        {
                            continue;

                        }
                        var SortBy = 0;
                        // The query only sees rows that are already saved, and the adds in this
                        // loop are saved together at the end. With a top value of 5, every new
                        // item in the batch gets 6.
                        var LastPageHtmlContentNews = _dbContext.PageHtmlContentNews.Where(e => e.PageHtmlContentKey == data.PageHtmlContentKey).OrderByDescending(e => e.SortBy).FirstOrDefault();
                        if (LastPageHtmlContentNews != null)
                        {
                            SortBy = LastPageHtmlContentNews.SortBy;
                        }
                        _dbContext.PageHtmlContentNews.Add(new PageHtmlContentNews
                        {
                            PageHtmlContentKey = data.PageHtmlContentKey,
                            SortBy = SortBy + 1,
                            Newskey = item.NewsKey
                        });
                    }
                    // One save writes every link added in the loop.
                    _dbContext.SaveChanges();
                }

                await Newstable.ReloadServerData();
            }
        }


        /// <summary>
        /// Switching the type clears the product class and news tag keys so a choice made for the
        /// old type is not kept. It then hides the title text until GetSectionTagItems shows it
        /// again for News, Topic or Product.
        /// </summary>
        protected void OnSectionTagChange(string Value)
        {
            data.SectionTag = Value;
            data.ProductClassKey = 0;
            data.NewsTagKey = 0;
            isShowTitleText = false;
            GetSectionTagItems();
        }

        /// <summary>
        /// Starts with the "0" placeholder, then adds news tag options for News, topic tag options
        /// for Topic or product class options for Product; any other tag leaves only the
        /// placeholder.
        /// </summary>
        protected void GetSectionTagItems()
        {
            List<CascaderItem> Items = new List<CascaderItem>();
            Items.Add(defaultCascaderItem);

            switch (data.SectionTag)
            {
                case "News":
                    Items.AddRange(_optionsService.GetNewsTagOptions((int)NewsDataType.News));
                    isShowTitleText = true;
                    break;
                case "Topic":
                    Items.AddRange(_optionsService.GetNewsTagOptions((int)NewsDataType.Topic));
                    isShowTitleText = true;
                    break;
                case "Product":
                    Items.AddRange(_optionsService.GetProductClassOptions());
                    isShowTitleText = true;
                    break;
                default:

                    break;
            }

            // Replaces the list instead of changing it in place, so the bound options are swapped
            // whole.
            ModuleOptions = Items;
        }
    }
}
