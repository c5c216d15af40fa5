/*
 * Fills the member's gift-voucher page from the last twelve months of history. It reads the
 * vouchers given, then the debits, each newest first and each tagged with its order number, and
 * finally the balance from the cart state.
 */
using BrabeTia.Models.Orders;
using BrabeTia.Models.WebSites;
using Microsoft.EntityFrameworkCore;

namespace BrabeTia.Public.PublicApp.Members.Datas
{
    public partial class GiftVoucherDatas
    {
        /// <summary>
        /// Loads the member's gift vouchers given and used in the last year, with the order
        /// number of each, and the current balance.
        /// </summary>
        protected void InitData()
        {
            var user = _userService.getCurrentUser();
            if (user?.MemberKey == null)
            {
                return;
            }
            var memberKey = user.MemberKey.Value;
            // The one-year window is measured from the server's local clock.
            var since = DateTime.Now.AddYears(-1);
            using var context = _dbContextFactory.CreateDbContext();
            data = context.GiftVoucherHistory.AsNoTracking()
                .Where(e => e.MemberKey == memberKey && e.HistoryType == (int)GiftVoucherType.Give && e.sDate >= since)
                .OrderByDescending(e => e.sDate).ToList();
            // Each linked row costs one more query. Rows without an OrderMasterId keep no order
            // number, and an id with no matching order gives null.
            foreach (var item in data.Where(e => e.OrderMasterId.HasValue))
            {
                item.OrderNumber = context.OrderMaster.Where(e => e.OrderMasterId == item.OrderMasterId).Select(e => e.OrderNo).FirstOrDefault();
            }
            debitdata = context.GiftVoucherDebitHistory.AsNoTracking()
                .Where(e => e.MemberKey == memberKey && e.DebitDate >= since)
                .OrderByDescending(e => e.DebitDate).ToList();
            foreach (var item in debitdata.Where(e => e.OrderMasterId.HasValue))
            {
                item.OrderNo = context.OrderMaster.Where(e => e.OrderMasterId == item.OrderMasterId).Select(e => e.OrderNo).FirstOrDefault();
            }
            // The balance comes from the cart state, not from the rows read above.
            GiftVoucher = _cartState.GetMemberGiftVoucher(memberKey);
        }
    }
}
