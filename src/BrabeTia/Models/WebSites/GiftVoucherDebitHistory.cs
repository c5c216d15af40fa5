/*
 * One debit against a gift voucher: the amount taken on a given date, linked to a
 * GiftVoucherHistory row by GiftVoucherHistoryId and to a member by key and name.
 */
namespace BrabeTia.Models.WebSites
{
    public class GiftVoucherDebitHistory
    {
        public Guid CreatedBy { get; set; }
        public DateTime? CreatedTime { get; set; }
        public DateTime DebitDate { get; set; }
        public decimal GiftVoucherDebitAmount { get; set; }
        public Guid GiftVoucherDebitHistoryId { get; set; }
        public int GiftVoucherDebitHistoryKey { get; set; }
        public Guid GiftVoucherHistoryId { get; set; }
        public Guid LastUpdatedBy { get; set; }
        public DateTime LastUpdatedTime { get; set; }
        public int MemberKey { get; set; }
        public string MemberName { get; set; }
        /// <summary>
        /// Nullable, so a debit can be stored without an order reference.
        /// </summary>
        public Guid? OrderMasterId { get; set; }
        public string OrderNo { get; set; }
    }
}
