/*
 * Pairs a member key with a gift voucher amount that may be null.
 */
namespace BrabeTia.Models.WebSites
{
    public class GiftVoucher
    {
        public int GiftVoucherKey { get; set; }
        public decimal? GiftVoucherAmount { get; set; }
        public int MemberKey { get; set; }
    }
}
