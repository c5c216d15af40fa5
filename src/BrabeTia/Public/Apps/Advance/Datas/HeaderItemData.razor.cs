/*
 * Admin-only Blazor page that edits one HTML content entry, identified by Id, belonging to the
 * header PId, or creates it if it does not exist. On initialisation it loads the entry, or
 * prepares a new one whose SortBy sits 10 above the highest in the same header for the current
 * culture. After every render the TinyMCE editor is reloaded through JavaScript. OnSend reads the
 * editor's HTML, inserts a bare row when none exists, then writes the edited fields with a batch
 * update. It then refreshes the HTML service and shows a message box saying whether it finished or
 * failed.
 */
using BrabeTia.Context;
using BrabeTia.Models.Core;
using BrabeTia.Models.WebSites;
using BrabeTia.Shares.Shared;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.JSInterop;
using MudBlazor;
using Serilog;
using Z.EntityFramework.Plus;

namespace BrabeTia.Public.Apps.Advance.Datas
{
    [Route("/header/item/{Id:guid}/{PId:guid}")]
    [Authorize(Roles = "Admin")]
    [Layout(typeof(MainLayout))]
    public partial class HeaderItemData : BaseComponent
    {
        [Parameter]
        public Guid Id { get; set; } = Guid.Empty;
        [Parameter]
        public Guid PId { get; set; } = Guid.Empty;
        private List<BreadcrumbItem> items = new();
        protected HeaderHtmlContent data { get; set; } = new();
        MudForm? form;
        string[] errors = Array.Empty<string>();
        bool success;
        protected string StrBannerID = "";
        protected override void OnInitialized()
        {
            using var dbContext = _dbContextFactory.CreateDbContext();
            items = _commonService.GetBreadcrumbItem(61);
            data = dbContext.HeaderHtmlContent.Where(e => e.HeaderHtmlContentId.Equals(Id)).FirstOrDefault();
            if (data == null)
            {
                // The join keeps only contents whose HeaderKey matches a header with HeaderId PId
                // in the current culture's LCID. For example, a highest SortBy of 30 gives 40.
                // With no rows, FirstOrDefault yields 0, so the new entry gets 10.
                int maxSortBy = dbContext.HeaderHtmlContent
                             .Join(dbContext.Header, a => a.HeaderKey, b => b.HeaderKey, (a, b) => new { a, b })
                             .Where(h => h.b.HeaderId.Equals(PId) && h.b.LCID.Equals(System.Globalization.CultureInfo.CurrentCulture.LCID))
                             .OrderByDescending(h => h.a.SortBy)
                             .Select(h => h.a.SortBy)
                             .FirstOrDefault() + 10;
                data = new()
                {
                    HeaderHtmlContentId = Id,
                    HeaderId = PId,
                    SortBy = maxSortBy
                };
            }

            // The nullable banner Guid is held as lowercase text in StrBannerID, and OnSend parses
            // it back.
            if (data.BannerId != null)
            {
                StrBannerID = data.BannerId.Value.ToString().ToLower();
            }
            base.OnInitialized();
        }
        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            // This runs on every render, not only the first, so the editor is unloaded before it
            // is loaded again.
            await _jSRuntime.InvokeVoidAsync("TinyMceUnLoad");
            await _jSRuntime.InvokeVoidAsync("TinyMceLoader");
        }
        async Task OnSend()
        {
            using var dbContext = new BrabeTiaContext(_dbOptions);
            try
            {
                var user = _userService.getCurrentUser();
                //取得TinyMce的值
                var result = await _jSRuntime.InvokeAsync<string>("TinyMceGetValue", "HeaderContentString");
                data.HeaderContentString = result;

                // An empty StrBannerID leaves BannerId as it was. Text that is not a Guid makes
                // Guid.Parse throw, which ends in the failure message.
                if (!string.IsNullOrEmpty(StrBannerID))
                {
                    data.BannerId = Guid.Parse(StrBannerID);
                }

                //Create
                var item = dbContext.HeaderHtmlContent.Where(e => e.HeaderHtmlContentId.Equals(Id)).FirstOrDefault();
                // First throws when no header exists for PId in the current culture, so the save
                // fails before anything is written.
                var header = dbContext.Header.Where(e => e.HeaderId.Equals(PId) && e.LCID.Equals(System.Globalization.CultureInfo.CurrentCulture.LCID)).First();
                // The inserted row carries only keys, HeaderKey and creation fields. Its content
                // fields are filled by the batch update below.
                if (item == null)
                {
                    dbContext.HeaderHtmlContent.Add(new HeaderHtmlContent()
                    {
                        HeaderHtmlContentId = Id,
                        HeaderId = PId,
                        HeaderKey = header.HeaderKey,
                        CreatedTime = DateTime.Now,
                        CreatedBy = user.UserInfoId
                    });
                }

                // The new row must be saved first, because the Z.EntityFramework.Plus Update below
                // runs directly against the database and can only change rows that already exist
                // there.
                dbContext.SaveChanges();


                //Update
                dbContext.HeaderHtmlContent.Where(e => e.HeaderHtmlContentId.Equals(Id))
                                 .Update(e => new HeaderHtmlContent
                                 {
                                     SectionTag  = this.data.SectionTag ,
                                     SortBy = this.data.SortBy,
                                     HeaderContentString = result,
                                     BannerId = this.data.BannerId,
                                     LastUpdatedBy = user.UserInfoId,
                                     LastUpdatedTime = DateTime.Now
                                 });

                await dbContext.SaveChangesAsync();

                _htmlService.Refresh(true);
                await _dialogService.ShowMessageBox("", "完成");
            }
            catch (Exception ex)
            {
                // The exception is logged with an empty message, and the user sees only the
                // failure box.
                Log.Error(ex, "");
                await _dialogService.ShowMessageBox("", "失敗");
            }
        }
    }
}
