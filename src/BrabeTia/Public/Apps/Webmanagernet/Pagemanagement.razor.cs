/*
 * Admin page that lists page records for the current culture in a server-paged table and lets the
 * user search, add, delete, duplicate them, or copy selected pages to another culture. Each time
 * the table asks for data it calls ServerReload, which builds a query from searchString and the
 * current culture. Search, delete and both copy actions change data or the filter and then ask the
 * table to reload, which runs ServerReload again. Delete and CopyData each open their own database
 * context instead of the injected one. CopyData copies a page together with its sections and their
 * news and product links inside one transaction.
 */
using BrabeTia.Common;
using BrabeTia.Context;
using BrabeTia.Exts;
using BrabeTia.Models.WebSites;
using BrabeTia.Service;
using BrabeTia.Shares.Shared;
using BlazorContextMenu;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.EntityFrameworkCore;
using Microsoft.JSInterop;
using MudBlazor;
using Serilog;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using Z.EntityFramework.Plus;

namespace BrabeTia.Public.Apps.Webmanagernet
{
    [Authorize(Roles = "Admin")]
    [Layout(typeof(MainLayout))]
    [Route("/pagemanagement")]
    public partial class Pagemanagement : BaseComponent
    {
        /// <summary>
        /// Breadcrumb trail for the page header, filled once in OnInitialized.
        /// </summary>
        List<BreadcrumbItem> items = new();

        /// <summary>
        /// Table reference used to trigger reloads after search, delete and copy; the methods that
        /// call it expect it to be set by then.
        /// </summary>
        MudTable<PageContent>? table;

        /// <summary>
        /// Current search text; null or empty means no text filter is applied in ServerReload.
        /// </summary>
        string searchString;

        /// <summary>
        /// Set of rows picked in the table; CopyCulture passes this whole set to the copy service.
        /// </summary>
        HashSet<PageContent> selectedItems1 = new HashSet<PageContent>();
        protected override void OnInitialized()
        {
            items = _commonService.GetBreadcrumbItem(64);

            base.OnInitialized();
        }

        /// <summary>
        /// Builds the query for one table request: rows whose LCID matches the current UI culture,
        /// optionally narrowed by search text, then paged and sorted from the table state by
        /// ToMudTableData.
        /// </summary>
        async Task<TableData<PageContent>> ServerReload(TableState state)
        {
            // The current culture is read on every reload, so switching culture changes which rows
            // appear without other changes here.
            IQueryable<PageContent> data = _context.PageContent.Where(a => a.LCID == CultureInfo.CurrentCulture.LCID).AsQueryable();

            if (!string.IsNullOrEmpty(searchString))
            {
                // Contains runs inside the database query, so matching follows the database's
                // comparison rules rather than .NET string comparison.
                data = data.Where(e => e.PageDesc.Contains(searchString));
            }

            await Task.Run(() => { });

            return data.ToMudTableData(state);
        }

        async Task Add()
        {
            await Task.Run(() =>
            {
                // Each click goes to a route with a freshly generated Guid; the two false
                // arguments keep navigation inside the app and add a history entry instead of
                // replacing the current one.
                _navigation.NavigateTo("/pagemanagement/data/" + Guid.NewGuid(), false, false);
            });
        }

        void OnSearch(string text)
        {
            // The text must be stored before the reload, because the reload calls ServerReload,
            // which reads searchString.
            searchString = text;
            table.ReloadServerData();
        }

        protected async Task Delete(PageContent data)
        {
            //不允許刪除預設首頁
            if (data.PageContentId != Constants.預設首頁ID)
            {
                var dialog = _dialogService.Show<DeleteConfirmDialog>();
                // The dialog result is awaited; only a result that is not cancelled counts as a
                // confirmed delete.
                var result = await dialog.Result;

                if (result.Canceled == false)
                {
                    using (BrabeTiaContext dbContext = new BrabeTiaContext(_dbOptions))
                    {
                        //刪除
                        dbContext.PageContent.Where(e => e.PageContentId == data.PageContentId).Delete();

                        dbContext.SaveChanges();
                    }

                    await table.ReloadServerData();
                }
            }

        }

        /// <summary>
        /// Duplicates a page. It reads the source page, its sections and the news and product links
        /// of those sections, inserts copies under new ids, and commits only if every step
        /// succeeds. If no page matches the key, the null source throws, the transaction rolls back
        /// and only the message is logged.
        /// </summary>
        protected void CopyData(PageContent data)
        {
            var user = _userService.getCurrentUser();

            //複製頁面
            using (BrabeTiaContext dbContextCopy = _dbContextFactory.CreateDbContext())
            {
                using (var dbTransaction = dbContextCopy.Database.BeginTransaction())
                {
                    try
                    {
                        PageContent pageContent = dbContextCopy.PageContent.Where(e => e.PageContentKey == data.PageContentKey).FirstOrDefault();
                        List<PageHtmlContent> pageHtmlContents = dbContextCopy.PageHtmlContent.Where(e => e.PageContentId == data.PageContentId).ToList();

                        // The news and product links are loaded before any inserts, so links added
                        // for the copy are never picked up again while looping.
                        var neworldPageHtmlContentNewsMapping = dbContextCopy.PageHtmlContentNews
                           .Join(
                               dbContextCopy.PageHtmlContent,
                               a => a.PageHtmlContentKey,
                               b => b.PageHtmlContentKey,
                               (a, b) => new { a, b })
                           .Where(h => h.b.PageContentId == data.PageContentId)
                           .Select(h => h.a)
                           .ToList();

                        var neworldPageHtmlContentProductsMapping = dbContextCopy.PageHtmlContentProtucts
                         .Join(
                             dbContextCopy.PageHtmlContent,
                             a => a.PageHtmlContentKey,
                             b => b.PageHtmlContentKey,
                             (a, b) => new { a, b })
                         .Where(h => h.b.PageContentId == data.PageContentId)
                         .Select(h => h.a)
                         .ToList();



                        //父層
                        var parentContent = new PageContent
                        {
                            BodyTemplateKey = pageContent.BodyTemplateKey,
                            CanShow = pageContent.CanShow,
                            CreatedBy = user.UserInfoId,
                            CreatedTime = DateTime.Now,
                            FooterKey = pageContent.FooterKey,
                            HeaderKey = pageContent.HeaderKey,
                            JsOnInitKey = pageContent.JsOnInitKey,
                            LastUpdatedBy = user.UserInfoId,
                            LastUpdatedTime = DateTime.Now,
                            LCID = pageContent.LCID,
                            LocalizationId = pageContent.LocalizationId,
                            PageContentId = Guid.NewGuid(),
                            PageDesc = pageContent.PageDesc,
                            PageMetaDesc = pageContent.PageMetaDesc,
                            PageMetaKeyWord = pageContent.PageMetaKeyWord,
                            PageMetaOGDesc = pageContent.PageMetaOGDesc,
                            PageMetaOGimage = pageContent.PageMetaOGimage,
                            PageMetaOGTitle = pageContent.PageMetaOGTitle,
                            PageMetaOGType = pageContent.PageMetaOGType,
                            PageMetaOGUrl = pageContent.PageMetaOGUrl,
                            PageTitle = pageContent.PageTitle + " 複製",
                            PageUrlTitle = pageContent.PageUrlTitle,
                        };

                        // The new page is saved before its sections are built, because each
                        // section copies parentContent.PageContentKey, which the initializer above
                        // leaves unset.
                        dbContextCopy.PageContent.Add(parentContent);
                        dbContextCopy.SaveChanges();

                        foreach (var item in pageHtmlContents)
                        {
                            var newPageHtmlContents = new PageHtmlContent
                            {
                                BannerId = item.BannerId,
                                ContainerClass = item.ContainerClass,
                                CreatedBy = user.UserInfoId,
                                CreatedTime = DateTime.Now,
                                LastUpdatedBy = user.UserInfoId,
                                LastUpdatedTime = DateTime.Now,
                                MaxCount = item.MaxCount,
                                NewsTagKey = item.NewsTagKey,
                                PageContentId = parentContent.PageContentId,
                                PageContentKey = parentContent.PageContentKey,
                                PageContentString = item.PageContentString,
                                PageHtmlContentId = Guid.NewGuid(),
                                RowCount1 = item.RowCount1,
                                RowCount2 = item.RowCount2,
                                SectionDesc = item.SectionDesc,
                                SectionTag = item.SectionTag,
                                ShowType = item.ShowType,
                                SortBy = item.SortBy,
                                SortType = item.SortType,
                                TitleColor = item.TitleColor,
                                TitleText = item.TitleText,
                            };

                            dbContextCopy.PageHtmlContent.Add(newPageHtmlContents);
                            // Each section is saved on its own for the same reason: its news and
                            // product links take newPageHtmlContents.PageHtmlContentKey.
                            dbContextCopy.SaveChanges();

                            //新增新聞
                            foreach (var newsMapping in neworldPageHtmlContentNewsMapping.Where(e => e.PageHtmlContentKey == item.PageHtmlContentKey))
                            {
                                var newNewsMapping = new PageHtmlContentNews
                                {
                                    CreatedBy = user.UserInfoId,
                                    CreatedTime = DateTime.Now,
                                    LastUpdatedBy = user.UserInfoId,
                                    LastUpdatedTime = DateTime.Now,
                                    SortBy = newsMapping.SortBy,
                                    Newskey = newsMapping.Newskey,
                                    NewsTitle = newsMapping.NewsTitle,
                                    PageHtmlContentKey = newPageHtmlContents.PageHtmlContentKey
                                };

                                dbContextCopy.PageHtmlContentNews.Add(newNewsMapping);
                            }

                            //新增商品
                            foreach (var productsMapping in neworldPageHtmlContentProductsMapping.Where(e => e.PageHtmlContentKey == item.PageHtmlContentKey))
                            {
                                var newProducttMapping = new PageHtmlContentProtucts
                                {
                                    CreatedBy = user.UserInfoId,
                                    CreatedTime = DateTime.Now,
                                    LastUpdatedBy = user.UserInfoId,
                                    LastUpdatedTime = DateTime.Now,
                                    SortBy = productsMapping.SortBy,
                                    PageHtmlContentKey = newPageHtmlContents.PageHtmlContentKey,
                                    ProductGroupId = productsMapping.ProductGroupId,
                                    ProductKey = productsMapping.ProductKey,
                                    ProductNo = productsMapping.ProductNo
                                };

                                dbContextCopy.PageHtmlContentProtucts.Add(newProducttMapping);
                            }
                        }

                        // This final save writes the pending link rows. For example, a page with
                        // two sections, where the first has three news links and the second has
                        // one product link, gives one page save, two section saves, and then four
                        // link rows here, all within the one transaction.
                        dbContextCopy.SaveChanges();
                        dbTransaction.Commit();
                    }
                    catch (Exception ex)
                    {
                        // Rolling back also undoes the page and section rows already saved inside
                        // this transaction, so a failure leaves no partial copy.
                        dbTransaction.Rollback();
                        Log.Error(ex.Message);
                    }
                }
            }

            // Reloads whether the copy succeeded or failed, so the list always reflects the
            // database.
            table.ReloadServerData();
        }


        protected async Task CopyCulture()
        {
            // The dialog returns the target culture in its result data.
            var dialog = _dialogService.Show<CopyCultureDialog>();
            var result = await dialog.Result;

            if(result.Canceled ==false)
            {
                // With "as", data that is not a CultureInfo gives null, and that null is passed to
                // the copy service as is.
                var lcid = result.Data as System.Globalization.CultureInfo;
                // Copies all currently selected pages to the chosen culture; the returned view
                // model supplies the heading and text of the message box shown next.
                var viewmodel = _copyCultureService.CopyPages(lcid, selectedItems1);
                               
                await _dialogService.ShowMessageBox(
                   viewmodel.Header,
                   viewmodel.DefaultMessage,
                   yesText: "OK", options: new DialogOptions() { NoHeader = true });

                await table.ReloadServerData();
            }
        }
    }

}
