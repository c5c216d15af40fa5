/*
 * Describes a gift voucher entry for a member, with an amount, a day count, a reason, a type code,
 * an active flag and audit fields. The sDate and eDate pair and IsShowDetail travel with the row.
 * The debit list is marked NotMapped, so Entity Framework Core neither stores nor loads it, and
 * code has to fill it after loading.
 */
using System.ComponentModel.DataAnnotations.Schema;

namespace BrabeTia.Models.WebSites
{
    public class GiftVoucherHistory
    {
        public Guid CreatedBy { get; set; }
        public DateTime? CreatedTime { get; set; }
        public DateTime DebitDate { get; set; }
        public decimal GiftVoucherAmount { get; set; }
        public int GiftVoucherDay { get; set; }
        public Guid GiftVoucherHistoryId { get; set; }
        public int GiftVoucherHistoryKey { get; set; }
        public string GiveReason { get; set; }
        public int HistoryType { get; set; }
        public bool IsActive { get; set; }
        public Guid LastUpdatedBy { get; set; }
        public DateTime LastUpdatedTime { get; set; }
        public int MemberKey { get; set; }
        public string MemberName { get; set; }
        public Guid? OrderMasterId { get; set; }
        public string OrderNo { get; set; }
        public string OrderNumber { get; set; }
        public DateTime eDate { get; set; }
        public DateTime sDate { get; set; }
    
        public bool IsShowDetail { get; set; }
    
        /// <summary>
        /// Kept only in memory; it stays null until code assigns it.
        /// </summary>
        [NotMapped]
        public List<GiftVoucherDebitHistory> GiftVoucherDebitHistories { get; set; }
    }
}
