/*
 * Issued invoice result: number, date and random number, plus RtnCode and RtnMsg as strings.
 */
namespace BrabeTia.Models.ECPay.Invoice
{
    public class InvoiceReturnData
    {
        public DateTime InvoiceDate { get; set; }
        public string InvoiceNo { get; set; }
        public string RandomNumber { get; set; }
        public string RtnCode { get; set; }
        public string RtnMsg { get; set; }
    }
}
