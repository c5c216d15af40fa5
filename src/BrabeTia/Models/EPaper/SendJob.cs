/*
 * Describes one e-paper send job: which template it uses by key, a gift voucher amount and a
 * status text.
 */
namespace BrabeTia.Models.EPaper
{
    public class SendJob
    {
        public int EpaperTemplateKey { get; set; }
        public decimal GiftVoucherAmount { get; set; }
        public bool IsSch { get; set; }
        public Guid SendJobId { get; set; }
        public int SendJobKey { get; set; }
        public string SendJobName { get; set; }
        /// <summary>
        /// TargetDate is nullable, so a job may have no date at all.
        /// </summary>
        public DateTime? TargetDate { get; set; }
    
        public string EPaperTemplateName { get; set; }
    
        public string JobStatus { get; set; }
    }
}
