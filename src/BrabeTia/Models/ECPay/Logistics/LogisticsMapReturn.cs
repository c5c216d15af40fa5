/*
 * Store picked from ECPay's map: CVS address, store ID and name, and the logistics sub-type as
 * text.
 */
namespace BrabeTia.Models.ECPay.Logistics
{
    public class LogisticsMapReturn
    {
        public string CVSAddress { get; set; }
        public string CVSStoreID { get; set; }
        public string CVSStoreName { get; set; }
        public string LogisticsSubType { get; set; }
    }
}
