/*
 * Request header holding Revision and Timestamp, both as strings.
 */
namespace BrabeTia.Models.ECPay.Invoice
{
    public class InvoiceParameterHeader
    {
        public string Revision { get; set; }
        public string Timestamp { get; set; }
    }
}
