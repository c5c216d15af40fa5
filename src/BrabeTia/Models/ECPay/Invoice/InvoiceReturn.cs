/*
 * ECPay invoice reply: TransCode and TransMsg, with the payload as the string Data.
 */
namespace BrabeTia.Models.ECPay.Invoice
{
    public class InvoiceReturn
    {
        public string Data { get; set; }
        public int TransCode { get; set; }
        public string TransMsg { get; set; }
    }
}
