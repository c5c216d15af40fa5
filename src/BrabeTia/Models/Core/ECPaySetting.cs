/*
 * ECPay settings: InvoiceUrl, LogisticsUrl and PayUrl, a ScheduledPickupTime number, named store
 * and contact strings, and three HashKey and HashIV pairs, one pair per ECPay service. Each
 * HashKey is used with the HashIV from its own pair.
 */
namespace BrabeTia.Models.Core
{
    public class ECPaySetting
    {
        public string InvoiceUrl { get; set; }
        public string LogisticsUrl { get; set; }
        public string PayUrl { get; set; }
        public int ScheduledPickupTime { get; set; }
        public string 商店代號 { get; set; }
        public string 寄件人地址 { get; set; }
        public string 寄件人姓名 { get; set; }
        public string 寄件人手機 { get; set; }
        public string 寄件人郵遞區號 { get; set; }
        public string 寄件人電話 { get; set; }
        public string 綠界物流HashIV { get; set; }
        public string 綠界物流HashKey { get; set; }
        public string 綠界電子發票HashIV { get; set; }
        public string 綠界電子發票HashKey { get; set; }
        public string 綠界電子金流HashIV { get; set; }
        public string 綠界電子金流HashKey { get; set; }
        public string 金流商店代號 { get; set; }
    }
}
