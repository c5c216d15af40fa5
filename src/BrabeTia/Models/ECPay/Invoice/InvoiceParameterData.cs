/*
 * Fields of an ECPay invoice request: buyer details, carrier, donation, print and tax settings,
 * and the item lines. Every field except Items is a string, so amounts such as SalesAmount are
 * sent as text (for example "1200") rather than as numbers.
 */
namespace BrabeTia.Models.ECPay.Invoice
{
    public class InvoiceParameterData
    {
        public string CarrierNum { get; set; }
        public string CarrierType { get; set; }
        public string CustomerAddr { get; set; }
        public string CustomerEmail { get; set; }
        public string CustomerIdentifier { get; set; }
        public string CustomerName { get; set; }
        public string CustomerPhone { get; set; }
        public string Donation { get; set; }
        public string InvType { get; set; }
        public string InvoiceRemark { get; set; }
        public List<InvoiceParameterItem> Items { get; set; }
        public string MerchantID { get; set; }
        public string Print { get; set; }
        public string RelateNumber { get; set; }
        public string SalesAmount { get; set; }
        public string SpecialTaxType { get; set; }
        public string TaxType { get; set; }
    }
}
