/*
 * ECPay logistics reply with a CheckMacValue checksum; RtnCode is an int here.
 */
namespace BrabeTia.Models.ECPay.Logistics
{
    public class LogisticsInfoReturn
    {
        public string CheckMacValue { get; set; }
        public string MerchantTradeNo { get; set; }
        public int RtnCode { get; set; }
        public string RtnMsg { get; set; }
    }
}
