/*
 * ECPay logistics order reply: AllPayLogisticsID, booking note, CVS payment and validation
 * numbers, CheckMacValue and trade number. RtnCode is a string here, unlike the int in
 * LogisticsInfoReturn.
 */
namespace BrabeTia.Models.ECPay.Logistics
{
    public class LogisticsReturnHome
    {
        public string AllPayLogisticsID { get; set; }
        public string BookingNote { get; set; }
        public string CVSPaymentNo { get; set; }
        public string CVSValidationNo { get; set; }
        public string CheckMacValue { get; set; }
        public string MerchantTradeNo { get; set; }
        public string RtnCode { get; set; }
    }
}
