/*
 * Admin-only page behind a server-paged MudTable of contact messages: QAndARecord rows with QAType
 * 1, each paired with its class name. The table calls ServerReload whenever it reloads, and
 * ServerReload builds the query from the search text, reply-type filter and sort state. OnSearch
 * and Delete change that state and then reload the table. Sort label and direction travel in route
 * parameters, so a URL can reproduce a sorted view.
 */
using BrabeTia.Context;
using BrabeTia.Exts;
using BrabeTia.Models.WebSites;
using BrabeTia.Shares.Shared;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.EntityFrameworkCore;
using MudBlazor;
using System.Linq.Expressions;
using Z.EntityFramework.Plus;

namespace BrabeTia.Public.Apps.Webmanagernet
{
    [Authorize(Roles = "Admin")]
    [Layout(typeof(MainLayout))]
    [Route("/contactus")]
    [Route("/contactus/{CurrentPage:int}")]
    [Route("/contactus/{CurrentPage:int}/{SoryType:int}")]
    [Route("/contactus/{CurrentPage:int}/{SoryType:int}/{SortLabel}")]
    public partial class ContactUsManagerent : BaseComponent
    {
        [Parameter]
        public int CurrentPage { set; get; }
        /// <summary>
        /// Sort direction as the integer value of MudBlazor's SortDirection; ServerReload both
        /// reads and writes it.
        /// </summary>
        [Parameter]
        public int SoryType { set; get; }

        private MudTable<QAndARecord> table;
        private string searchString;

        private async Task<TableData<QAndARecord>> ServerReload(TableState state)
        {
            // The correlated subquery fetches each row's class name; a missing class gives null,
            // which the projection below replaces with an empty string.
            IQueryable<QAndARecord> query = _context.QAndARecord
                .Select(a => new
                {
                    a,
                    b = _context.QAndARecordClass.FirstOrDefault(b1 => b1.QAndARecordClassKey == a.QAndARecordClassKey).QAndARecordClassName
                })
         .Where(a => a.a.QAType == 1)
         .OrderBy(a => a.a.ReplayTime)
         .Select(a => new QAndARecord
         {
             SexTitle = a.a.SexTitle,
             ContactorName = a.a.ContactorName,
             MainQAndARecordKey = a.a.MainQAndARecordKey,
             PQAndARecordKey = a.a.PQAndARecordKey,
             QAContent = a.a.QAContent,
             QATitle = a.a.QATitle,
             QAType = a.a.QAType,
             ContactPhone = a.a.ContactPhone,
             CreatedBy = a.a.CreatedBy,
             CreatedTime = a.a.CreatedTime,
             Email = a.a.Email,
             IsHeader = a.a.IsHeader,
             LastUpdatedBy = a.a.LastUpdatedBy,
             LastUpdatedTime = a.a.LastUpdatedTime,
             ReplayName = a.a.ReplayName,
             ReplayQAContent = a.a.ReplayQAContent,
             ReplayTime = a.a.ReplayTime,
             QAndARecordKey = a.a.QAndARecordKey,
             QAndARecordClassName = a.b ?? "",
             QAndARecordId = a.a.QAndARecordId,
             IsActive = a.a.IsActive,
             ReplyType = a.a.ReplyType

         });

            if (!string.IsNullOrEmpty(searchString))
            {
                // A row matches when any of these four fields contains the search text; an empty
                // search adds no filter.
                query = query.Where(e => e.QATitle.Contains(searchString) || e.ContactorName.Contains(searchString) || e.ContactPhone.Contains(searchString) || e.QAContent.Contains(searchString));
            }
            // A sort chosen in the table wins and is copied into the route-bound parameters.
            // Otherwise a sort from the URL is pushed into the table state, so
            // /contactus/1/2/QATitle sets label QATitle and direction 2.
            if (!string.IsNullOrEmpty(state.SortLabel))
            {
                SortLabel = state.SortLabel;
                SoryType = (int)state.SortDirection;
            }
            else if (!string.IsNullOrEmpty(SortLabel))
            {
                state.SortLabel = SortLabel;
                state.SortDirection = (SortDirection)SoryType;
            }
            // The initial value -1 means all reply types; 0 or above keeps only rows with exactly
            // that type.
            if (ReplyType >= 0)
            {
                query = query.Where(e => e.ReplyType == ReplyType);
            }
            await Task.Run(() =>
            {
            });


            // Passes the composed query and the table's state to ToMudTableDataAsync, which
            // produces the table's data.
            return await query.AsQueryable().ToMudTableDataAsync(state);
        }

        protected override void OnInitialized()
        {
            items = _commonService.GetBreadcrumbItem(92);
            QandAReplyType = _optionsService.GetQandAReplyType();
            base.OnInitialized();
        }
        private async Task Add()
        {
            await Task.Run(() =>
            {
                // Each Add opens a distinct URL built from a newly generated GUID.
                _navigation.NavigateTo("/contactus/data/" + Guid.NewGuid().ToString(), false, false);
            });


        }
        private void OnSearch(string text)
        {
            // The field must be set before the reload because ServerReload reads it.
            searchString = text;
            table.ReloadServerData();
        }
        protected async Task Delete(QAndARecord data)
        {
            // Nothing is deleted unless the confirm dialog closes without being cancelled.
            var dialog = _dialogService.Show<DeleteConfirmDialog>();
            var result = await dialog.Result;
            if (result.Canceled)
            {
                return;
            }
            // A short-lived context built from the stored options does the delete and is disposed
            // afterwards. The batch Delete removes every row with that key directly in the
            // database.
            using (var db = new BrabeTiaContext(_dbOptions))
            {
                db.QAndARecord.Where(e => e.QAndARecordKey == data.QAndARecordKey).Delete();
                db.SaveChanges();
            }

            // Re-querying drops the removed row from the table.
            await table.ReloadServerData();
        }
        private List<BreadcrumbItem> items = new List<BreadcrumbItem>();
        [Parameter]
        public string SortLabel { set; get; } = "";
        protected int ReplyType = -1;
        protected string GetReplyTypeName(int ReplyType)
        {
            string str = "";
            // TryGetValue sets str to null when the key is absent, so an unknown reply type yields
            // null rather than an empty string.
            QandAReplyType.TryGetValue(ReplyType, out str);
            return str;
        }
        /// <summary>
        /// Maps reply-type codes to display names; OnInitialized fills it.
        /// </summary>
        protected Dictionary<int, string> QandAReplyType = new Dictionary<int, string>();
    }
}
