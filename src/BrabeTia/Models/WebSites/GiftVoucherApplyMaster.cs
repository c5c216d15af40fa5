/*
 * Records a member's gift voucher application together with bank and account details, a CAPTCHA
 * value with a time limit, a state code, and audit fields for who created and last updated the
 * row.
 */
namespace BrabeTia.Models.WebSites
{
    public class GiftVoucherApplyMaster
    {
        public string AccountName { get; set; }
        public string AccountNo { get; set; }
        public int ApplyGiftVoucherApply { get; set; }
        public string BankName { get; set; }
        public string BankNo { get; set; }
        public string CAPTCHA { get; set; }
        public DateTime CAPTCHALimitedDateTime { get; set; }
        public Guid CreatedBy { get; set; }
        public DateTime? CreatedTime { get; set; }
        public Guid GiftVoucherApplyMasterId { get; set; }
        public int GiftVoucherApplyMasterKey { get; set; }
        public Guid LastUpdatedBy { get; set; }
        public DateTime LastUpdatedTime { get; set; }
        /// <summary>
        /// Nullable, so an application row can be stored with no member attached.
        /// </summary>
        public int? MemberKey { get; set; }
        public int StateCode { get; set; }
    }
}
