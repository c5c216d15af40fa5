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

        protected List<BreadcrumbItem> items = new List<BreadcrumbItem>();
        protected NumberInfo selectednumberInfo { get; set; } = new NumberInfo();
        protected IEnumerable<NumberInfo> numberInfos { get; set; }
        protected List<GiftVoucherHistory> tableData { get; set; } = new List<GiftVoucherHistory>();

        protected string searchString;
        protected MudTable<GiftVoucherHistory> table;
        protected MudTable<GiftVoucherDebitHistory> table2;
        protected MudTabs tabs;
        protected override void OnParametersSet()
        {

            // ToList loads the member list before the context is disposed, so later searches
            // filter in memory.
            using var _context = _dbContextFactory.CreateDbContext();


            numberInfos = _context.NumberInfo.ToList();

        }

        protected void OnSearch()
        {
            table.ReloadServerData();
        }

        /// <summary>
        /// The match ignores case and searches the member list loaded in OnParametersSet, not the
        /// database.
        /// </summary>
        protected async Task<IEnumerable<NumberInfo>> SearchMember(string searchText)
        {
            return await Task.FromResult(
                numberInfos.Where(x => x.Name.ToLower().Contains(searchText.ToLower())).ToList());
        }
        protected async Task<TableData<GiftVoucherHistory>> ServerReload(TableState state)
        {
            // The inner join with debit history lists an issued voucher once per debit row. A
            // voucher with no debits does not appear at all.
            IQueryable<GiftVoucherHistory> _queryData = _context.GiftVoucherHistory.Join(_context.GiftVoucherDebitHistory, a => a.GiftVoucherHistoryId, b => b.GiftVoucherHistoryId, (a, b) => new GiftVoucherHistory()
            {
                GiftVoucherHistoryKey = a.GiftVoucherHistoryKey,
                GiftVoucherHistoryId = a.GiftVoucherHistoryId,
                GiftVoucherAmount = a.GiftVoucherAmount,
                DebitDate = a.DebitDate,
                OrderMasterId = a.OrderMasterId,
                CreatedBy = a.CreatedBy,
                CreatedTime = a.CreatedTime,
                LastUpdatedBy = a.LastUpdatedBy,
                LastUpdatedTime = a.LastUpdatedTime,
                MemberKey = b.MemberKey
            });
            // A key of 0 means no member is selected, which is the state of the default
            // NumberInfo, so the list is not filtered.
            if (selectednumberInfo.NumberInfoKey != 0)
            {
                _queryData = _queryData.Where(e => e.MemberKey == selectednumberInfo.NumberInfoKey);
            }

            // These inner joins drop any row whose member or order has no match, in addition to
            // adding the member name and order number.
            _queryData = _queryData.Join(_context.NumberInfo, a => a.MemberKey, b => b.NumberInfoKey, (a, b) => new { a, b })
               .Join(_context.OrderMaster, h => h.a.OrderMasterId, c => c.OrderMasterId, (a, b) => new GiftVoucherHistory()
               {
                   GiftVoucherHistoryKey = a.a.GiftVoucherHistoryKey,
                   GiftVoucherHistoryId = a.a.GiftVoucherHistoryId,
                   GiftVoucherAmount = a.a.GiftVoucherAmount,
                   DebitDate = a.a.DebitDate,
                   OrderMasterId = a.a.OrderMasterId,
                   CreatedBy = a.a.CreatedBy,
                   CreatedTime = a.a.CreatedTime,
                   LastUpdatedBy = a.a.LastUpdatedBy,
                   LastUpdatedTime = a.a.LastUpdatedTime,
                   MemberKey = a.a.MemberKey,
                   MemberName = a.b.Name,
                   OrderNo = b.OrderNo
               }
                );
            // This empty task only gives the method something to await. The query itself runs
            // synchronously in ToMudTableData.
            await Task.Run(() => { });
            // The eight highest keys are taken before the table state is applied, so sorting and
            // paging only ever work on those eight rows.
            return _queryData.OrderByDescending(a=>a.GiftVoucherHistoryKey).Take(8).ToMudTableData(state);
        }
        protected async Task<TableData<GiftVoucherDebitHistory>> ServerReload2(TableState state)
        {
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
            if (selectednumberInfo.NumberInfoKey != 0)
            {
                _queryData = _queryData.Where(e => e.MemberKey == selectednumberInfo.NumberInfoKey);
            }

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
            return _queryData.ToMudTableData(state);
        }
        protected async Task Delete(GiftVoucherHistory data)
        {
            // If the dialog is cancelled, the method returns before the database is touched.
            var en = await _dialogService.Show<Shares.Shared.DeleteConfirmDialog>().Result;
            if (en.Canceled)
            {
                return;
            }
            using (var _context = new BrabeTiaContext(_dbOptions))
            {
                // The batch Delete runs straight against the database and bypasses change
                // tracking, so the row is already gone when the balance is summed below; the
                // SaveChanges after it has nothing tracked to save.
                _context.GiftVoucherHistory.Where(e => e.GiftVoucherHistoryKey == data.GiftVoucherHistoryKey).Delete();
                _context.SaveChanges();

                // Only active vouchers count toward the new balance. If none remain, the total is
                // 0.
                decimal total = _context.GiftVoucherHistory.AsNoTracking().Where(e => e.MemberKey == data.MemberKey
                && e.IsActive == true).Sum(e => e.GiftVoucherAmount);

                // The batch Update overwrites the balance on every GiftVoucher row of this member
                // with the recalculated total. For example, if the remaining active vouchers are
                // 50 and 30, the balance becomes 80 whatever it held before.
                _context.GiftVoucher.Where(e => e.MemberKey == data.MemberKey).Update(e => new BrabeTia.Models.WebSites.GiftVoucher()
                {
                    GiftVoucherAmount = total
                });

                _context.SaveChanges();
            }
            await table.ReloadServerData();
        }

        protected void ShowBtnPress(Guid GiftVoucherHistoryId)
        {
            // First throws if the id is not in tableData, so the id must come from a row already
            // loaded there.
            var item = tableData.Where(e => e.GiftVoucherHistoryId == GiftVoucherHistoryId).First();
            item.IsShowDetail = !item.IsShowDetail;
        }

        protected bool isShowDetail(Guid GiftVoucherHistoryId)
        {
            var item = tableData.Where(e => e.GiftVoucherHistoryId == GiftVoucherHistoryId).First();
            return item.IsShowDetail;
        }
    }
}
