/*
 * ECPay e-invoice request envelope: merchant ID, header, and the payload as the string Data.
 */
namespace BrabeTia.Models.ECPay.Invoice
{
    public class InvoiceParameter
    {
        public string Data { get; set; }
        public string MerchantID { get; set; }
        public InvoiceParameterHeader RqHeader { get; set; }
    }
}
