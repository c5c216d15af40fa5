/*
 * Backs a page that lists gift voucher grants and their debits in two server-paged MudBlazor
 * tables, optionally filtered to one member. Members are loaded once per parameter set and
 * searched in memory for the member picker. The chosen member, kept in selectednumberInfo, narrows
 * both queries. ServerReload caches its current page in tableData, which the detail-toggle methods
 * read and flip. Delete removes a grant, recomputes the member's voucher balance from the grants
 * that remain, and reloads the grant table.
 */
using BrabeTia.Context;
using BrabeTia.Exts;
using BrabeTia.Models.WebSites;
using Microsoft.EntityFrameworkCore;
using MudBlazor;
using Z.EntityFramework.Plus;

namespace BrabeTia.Public.Apps.GiftVoucher
{
    public class GiftVouchersBase : BaseComponent
    {

        /// <summary>
        /// Breadcrumb entries for the page; nothing in this class adds to the list.
        /// </summary>
        protected List<BreadcrumbItem> items = new List<BreadcrumbItem>();
        /// <summary>
        /// Member picked in the search box; null or a key of 0 means no member filter in either
        /// reload.
        /// </summary>
        protected NumberInfo selectednumberInfo { get; set; }
        protected IEnumerable<NumberInfo> numberInfos { get; set; }
        /// <summary>
        /// Rows of the current page only, replaced on every ServerReload; ShowBtnPress and
        /// isShowDetail look rows up here.
        /// </summary>
        protected List<GiftVoucherHistory> tableData { get; set; } = new List<GiftVoucherHistory>();

        protected string searchString;
        /// <summary>
        /// Grant table; OnSearch and Delete call its ReloadServerData, which runs ServerReload.
        /// </summary>
        protected MudTable<GiftVoucherHistory> table;
        protected MudTable<GiftVoucherDebitHistory> table2;
        protected MudTabs tabs;
        protected override void OnParametersSet()
        {

            // A short-lived context, disposed when the method ends; it shadows the _context used
            // by the reload methods.
            using var _context = _dbContextFactory.CreateDbContext();


            // Every member is read into memory so that SearchMember can filter without a query per
            // keystroke.
            numberInfos = _context.NumberInfo.ToList();

        }

        protected void OnSearch()
        {
            // Reloads only the grant table; the debit table keeps its current data.
            table.ReloadServerData();
        }

        protected async Task<IEnumerable<NumberInfo>> SearchMember(string searchText)
        {
            // Matching is a case-insensitive substring test on the cached list, with a null name
            // treated as empty; "an" matches both "Ann" and "Dana".
            return await Task.FromResult(
                numberInfos.Where(x => (x.Name ?? "").ToLower().Contains(searchText.ToLower())).ToList());
        }
        protected async Task<TableData<GiftVoucherHistory>> ServerReload(TableState state)
        {
            // Every history row of the member is listed, with or without debits.
            IQueryable<GiftVoucherHistory> _queryData = _context.GiftVoucherHistory.AsNoTracking();
            // With no member picked the list is not filtered.
            if (selectednumberInfo != null && selectednumberInfo.NumberInfoKey != 0)
            {
                _queryData = _queryData.Where(e => e.MemberKey == selectednumberInfo.NumberInfoKey);
            }

            // The member name comes from an inner join; the order number from a left join, since
            // a given voucher has no order.
            _queryData = _queryData.Join(_context.NumberInfo, a => a.MemberKey, b => b.NumberInfoKey, (a, b) => new { a, b })
               .GroupJoin(_context.OrderMaster, h => h.a.OrderMasterId, c => c.OrderMasterId, (h, c) => new { h, c })
               .SelectMany(e => e.c.DefaultIfEmpty(), (a, b) => new GiftVoucherHistory()
               {
                   GiftVoucherHistoryKey = a.h.a.GiftVoucherHistoryKey,
                   GiftVoucherHistoryId = a.h.a.GiftVoucherHistoryId,
                   GiftVoucherAmount = a.h.a.GiftVoucherAmount,
                   DebitDate = a.h.a.DebitDate,
                   OrderMasterId = a.h.a.OrderMasterId,
                   CreatedBy = a.h.a.CreatedBy,
                   CreatedTime = a.h.a.CreatedTime,
                   LastUpdatedBy = a.h.a.LastUpdatedBy,
                   LastUpdatedTime = a.h.a.LastUpdatedTime,
                   MemberKey = a.h.a.MemberKey,
                   sDate = a.h.a.sDate,
                   eDate = a.h.a.eDate,
                   GiveReason = a.h.a.GiveReason,
                   IsActive = a.h.a.IsActive,
                   MemberName = a.h.b.Name,
                   OrderNo = b.OrderNo
               }
                );
            await Task.Run(() => { });
            // Sorting by descending key puts the newest grants first, and the table state then
            // picks the page whose Items and TotalItems are used below.
            var result = _queryData.OrderByDescending(a => a.GiftVoucherHistoryKey).ToMudTableData(state);
            // Each row carries the debits made on it, which the child rows list.
            tableData = result.Items.ToList();
            // Debits are fetched only for the grants on this page, in one query, instead of one
            // query per row.
            var ids = tableData.Select(e => e.GiftVoucherHistoryId).ToList();
            var debits = _context.GiftVoucherDebitHistory.AsNoTracking().Where(e => ids.Contains(e.GiftVoucherHistoryId))
                .GroupJoin(_context.OrderMaster, a => a.OrderMasterId, b => b.OrderMasterId, (a, b) => new { a, b })
                .SelectMany(e => e.b.DefaultIfEmpty(), (e, o) => new GiftVoucherDebitHistory
                {
                    GiftVoucherHistoryId = e.a.GiftVoucherHistoryId, OrderMasterId = e.a.OrderMasterId, DebitDate = e.a.DebitDate,
                    GiftVoucherDebitAmount = e.a.GiftVoucherDebitAmount, OrderNo = o.OrderNo,
                }).ToList();
            // Each row gets its own debits from the list already in memory; a grant with no debits
            // gets an empty list.
            tableData.ForEach(e => e.GiftVoucherDebitHistories = debits.Where(d => d.GiftVoucherHistoryId == e.GiftVoucherHistoryId).ToList());
            return new TableData<GiftVoucherHistory> { TotalItems = result.TotalItems, Items = tableData };
        }
        protected async Task<TableData<GiftVoucherDebitHistory>> ServerReload2(TableState state)
        {
            // Debit rows get MemberKey from their parent grant, so that the member filter can be
            // applied to them.
            IQueryable<GiftVoucherDebitHistory> _queryData = _context.GiftVoucherDebitHistory.Join(_context.GiftVoucherHistory, a => a.GiftVoucherHistoryId, b => b.GiftVoucherHistoryId, (a, b) => new GiftVoucherDebitHistory()
            {
                GiftVoucherDebitHistoryKey = a.GiftVoucherDebitHistoryKey,
                GiftVoucherDebitHistoryId = a.GiftVoucherDebitHistoryId,
                GiftVoucherHistoryId = a.GiftVoucherHistoryId,
                GiftVoucherDebitAmount = a.GiftVoucherDebitAmount,
                DebitDate = a.DebitDate,
                OrderMasterId = a.OrderMasterId,
                CreatedBy = a.CreatedBy,
                CreatedTime = a.CreatedTime,
                LastUpdatedBy = a.LastUpdatedBy,
                LastUpdatedTime = a.LastUpdatedTime,
                MemberKey = b.MemberKey
            });
            if (selectednumberInfo != null && selectednumberInfo.NumberInfoKey != 0)
            {
                _queryData = _queryData.Where(e => e.MemberKey == selectednumberInfo.NumberInfoKey);
            }

            // Unlike ServerReload, the order join here is inner, so a debit whose OrderMasterId
            // matches no order is not listed.
            _queryData = _queryData.Join(_context.NumberInfo, a => a.MemberKey, b => b.NumberInfoKey, (a, b) => new { a, b })
               .Join(_context.OrderMaster, h => h.a.OrderMasterId, c => c.OrderMasterId, (a, b) => new GiftVoucherDebitHistory()
               {
                   GiftVoucherDebitHistoryKey = a.a.GiftVoucherDebitHistoryKey,
                   GiftVoucherDebitHistoryId = a.a.GiftVoucherDebitHistoryId,
                   GiftVoucherHistoryId = a.a.GiftVoucherHistoryId,
                   GiftVoucherDebitAmount = a.a.GiftVoucherDebitAmount,
                   DebitDate = a.a.DebitDate,
                   OrderMasterId = a.a.OrderMasterId,
                   CreatedBy = a.a.CreatedBy,
                   CreatedTime = a.a.CreatedTime,
                   LastUpdatedBy = a.a.LastUpdatedBy,
                   LastUpdatedTime = a.a.LastUpdatedTime,
                   MemberKey = a.a.MemberKey,
                   MemberName = a.b.Name,
                   OrderNo = b.OrderNo
               });

            await Task.Run(() => { });
            // No explicit ordering is applied; the rows come in the order the query and table
            // state give.
            return _queryData.ToMudTableData(state);
        }
        protected async Task Delete(GiftVoucherHistory data)
        {
            var en = await _dialogService.Show<Shares.Shared.DeleteConfirmDialog>().Result;
            // A cancelled dialog leaves the data unchanged.
            if (en.Canceled)
            {
                return;
            }
            using (var _context = new BrabeTiaContext(_dbOptions))
            {
                // Z.EntityFramework.Plus batch Delete runs straight against the database without
                // loading the row.
                _context.GiftVoucherHistory.Where(e => e.GiftVoucherHistoryKey == data.GiftVoucherHistoryKey).Delete();
                _context.SaveChanges();

                // The balance is rebuilt from scratch after the delete, so the removed grant is
                // not counted; with active grants of 50 and 30 left after deleting a 20, the
                // balance becomes 80. Inactive grants never count toward it.
                decimal total = _context.GiftVoucherHistory.AsNoTracking().Where(e => e.MemberKey == data.MemberKey
                && e.IsActive == true).Sum(e => e.GiftVoucherAmount);

                // The batch Update writes the new total to every GiftVoucher row of the member in
                // one statement.
                _context.GiftVoucher.Where(e => e.MemberKey == data.MemberKey).Update(e => new BrabeTia.Models.WebSites.GiftVoucher()
                {
                    GiftVoucherAmount = total
                });

                _context.SaveChanges();
            }
            // Reloading refetches the page, so tableData and the debit lists show the deletion.
            await table.ReloadServerData();
        }

        protected void ShowBtnPress(Guid GiftVoucherHistoryId)
        {
            // First throws if the id is not in tableData, which only holds the page shown last.
            var item = tableData.Where(e => e.GiftVoucherHistoryId == GiftVoucherHistoryId).First();
            // The flag lives on the cached row, so it resets to the loaded value whenever
            // ServerReload replaces tableData.
            item.IsShowDetail = !item.IsShowDetail;
        }

        /// <summary>
        /// Reads the flag set by ShowBtnPress; it needs the same id to be on the current page.
        /// </summary>
        protected bool isShowDetail(Guid GiftVoucherHistoryId)
        {
            var item = tableData.Where(e => e.GiftVoucherHistoryId == GiftVoucherHistoryId).First();
            return item.IsShowDetail;
        }
    }
}
