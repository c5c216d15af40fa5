/*
 * Admin page for editing one page record, chosen by the route Id and the current culture's LCID,
 * along with that page's list of HTML content blocks. OnInitialized loads the record into data. If
 * there is no record, it builds an unsaved default instead. OnSend makes sure a database row
 * exists, then writes data's fields into it with one bulk update. The block table loads through
 * ServerReload. Add opens the block editor, and Delete removes a block and reloads the table.
 */
using BrabeTia.Context;
using BrabeTia.Exts;
using BrabeTia.Models.Core;
using BrabeTia.Models.WebSites;
using BrabeTia.Shares.Shared;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.EntityFrameworkCore;
using Microsoft.JSInterop;
using MudBlazor;
using Serilog;
using System.Data;
using System.Globalization;
using System.Security.Claims;
using Z.EntityFramework.Plus;

namespace BrabeTia.Public.Apps.Webmanagernet.Datas
{
    [Route("/pagemanagement/data/{Id:guid}")]
    [Authorize(Roles = "Admin")]
    [Layout(typeof(MainLayout))]
    public partial class PagemanagementData : BaseComponent
    {
        #region 宣告區
        /// <summary>
        /// Comes from the route. It is used as PageContentId in every query and as the parent
        /// segment in Add's URL.
        /// </summary>
        [Parameter]
        public Guid Id { get; set; } = Guid.Empty;
        List<BreadcrumbItem> items = new List<BreadcrumbItem>() { };
        protected PageContent data { get; set; } = new PageContent();
        MudForm form;
        string[] errors = { };
        bool success;
        MudTable<PageHtmlContent> table;
        #endregion 宣告區

        #region 方法

        protected override void OnInitialized()
        {

            using var _context = _dbContextFactory.CreateDbContext();

            items = _commonService.GetBreadcrumbItem(64);

            //抓預設值
            data = _context.PageContent.Where(
                e => e.PageContentId == Id && e.LCID == CultureInfo.CurrentCulture.LCID).FirstOrDefault();
            // No row for this culture yet. The default stays in memory until OnSend inserts it,
            // and its LCID is left unset here.
            if (data == null)
            {

                // Takes the first option's key. If the option list is empty, FirstOrDefault
                // returns null and the key stays null.
                var _bodytemplate = _optionsService.GetBodyTemplates().Select(e => e.BodyTemplateKey).FirstOrDefault();

                var _headers = _optionsService.GetHeaders().Select(e => e.HeaderKey).FirstOrDefault();

                var _footers = _optionsService.GetFooters().Select(e => e.FooterKey).FirstOrDefault();

                data = new PageContent()

                {
                    PageContentId = Id,
                    BodyTemplateKey = _bodytemplate,
                    HeaderKey = _headers,
                    FooterKey = _footers,
                };
            }

            base.OnInitialized();

        }



        /// <summary>
        /// Runs after every render, not only the first. It unloads and then reloads the editor
        /// through JS functions, so the editor attaches to whatever markup is currently rendered.
        /// </summary>
        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            await _jSRuntime.InvokeVoidAsync("TinyMceUnLoad");
            await _jSRuntime.InvokeVoidAsync("TinyMceLoader");
        }


        async Task OnSend()
        {
            try
            {

                using var _context = new BrabeTiaContext(_dbOptions);

                var user = _userService.getCurrentUser();

                var now = DateTime.Now;

                #region 撰寫html

                // Looks up the same Id and LCID pair that OnInitialized used.
                var _pagecontent = _context.PageContent.Where(e => e.PageContentId == this.Id && e.LCID == CultureInfo.CurrentCulture.LCID).FirstOrDefault();

                // Inserts a row with only the key, the culture and the creation audit fields. The
                // shared now value makes CreatedTime match LastUpdatedTime.
                if (_pagecontent == null)
                {
                    _context.PageContent.Add(new PageContent()
                    {
                        PageContentId = Id,
                        LCID = CultureInfo.CurrentCulture.LCID,
                        CreatedTime = now,
                        CreatedBy = user.UserInfoId
                    }); ;
                }

                // Commits the insert first, because the batch Update below runs directly against
                // the database and needs the row to already exist.
                _context.SaveChanges();

                // Copies the edited fields from data in one statement. The key, LCID and creation
                // fields are not changed.
                _context.PageContent.Where(e => e.PageContentId == this.Id && e.LCID == CultureInfo.CurrentCulture.LCID).
                  Update(e => new PageContent()
                  {
                      FooterKey = this.data.FooterKey,
                      HeaderKey = this.data.HeaderKey,
                      BodyTemplateKey = this.data.BodyTemplateKey,
                      JsOnInitKey = this.data.JsOnInitKey,

                      LocalizationId = this.data.LocalizationId,
                      PageDesc = this.data.PageDesc,
                      PageMetaDesc = this.data.PageMetaDesc,
                      PageMetaOGDesc = this.data.PageMetaOGDesc,
                      PageMetaOGTitle = this.data.PageMetaOGTitle,
                      PageMetaOGUrl = this.data.PageMetaOGUrl,
                      PageTitle = this.data.PageTitle,
                      PageMetaOGType = this.data.PageMetaOGType,
                      PageMetaKeyWord = this.data.PageMetaKeyWord,
                      PageMetaOGimage = this.data.PageMetaOGimage,
                      CanShow = this.data.CanShow,
                      PageUrlTitle = this.data.PageUrlTitle,

                      LastUpdatedTime = now,
                      LastUpdatedBy = user.UserInfoId
                  });


                await _context.SaveChangesAsync();



                #endregion


                #region 訊息
                await _dialogService.ShowMessageBox(
     "",
     "完成",
     yesText: "OK");
                #endregion
            }
            catch (Exception ex)
            {
                // Logs any failure and shows the failure dialog. An insert committed by the
                // earlier SaveChanges stays in place.
                Log.Error(ex, "");

                await _dialogService.ShowMessageBox(
                     "",
                     "失敗",
                     yesText: "OK");
            }

        }


        /// <summary>
        /// Joins blocks to page rows on PageContentKey, keeps only those under this Id and the
        /// current LCID, sorts by SortBy, then applies the table's paging.
        /// </summary>
        async Task<TableData<PageHtmlContent>> ServerReload(TableState state)
        {

            var query = _context.PageHtmlContent.Join(_context.PageContent, a => a.PageContentKey, b => b.PageContentKey, (a, b) => new
            {
                a,
                b,
            }).Where(e => e.b.PageContentId == this.Id && e.b.LCID == CultureInfo.CurrentCulture.LCID).OrderBy(e => e.a.SortBy).
            Select(e => e.a).AsQueryable();

            await Task.Run(() => { });

            return await query.ToMudTableDataAsync(state);

        }

        async Task Add()
        {
            await Task.Run(() =>
            {
                // Gives the new block a fresh Guid and passes this page's Id as the parent, for
                // example /pagehtmlcontent/data/{newGuid}/{Id}.
                _navigation.NavigateTo("/pagehtmlcontent/data/" + Guid.NewGuid().ToString() + "/" + Id.ToString(), forceLoad: false);
            });
        }

        protected void Delete(PageHtmlContent data)
        {
            using var _context = new BrabeTiaContext(_dbOptions);

            // Batch delete by PageHtmlContentId, executed in the database without loading the
            // entity.
            _context.PageHtmlContent.Where(e => e.PageHtmlContentId == data.PageHtmlContentId).Delete();
            _context.SaveChanges();

            // Fetches the rows again through ServerReload so the deleted block disappears.
            table.ReloadServerData();
        }


        /// <summary>
        /// Writes the same text into both fields, so a title of About us also becomes the meta
        /// keyword About us.
        /// </summary>
        protected void OnTitleChanged(string Value)
        {
            data.PageTitle = Value;
            data.PageMetaKeyWord = Value;

        }

        #endregion
    }
}
