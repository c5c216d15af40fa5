/*
 * One invoice line: name, ItemWord, count, unit price and amount, with the money values as
 * decimal.
 */
namespace BrabeTia.Models.ECPay.Invoice
{
    public class InvoiceParameterItem
    {
        public decimal ItemAmount { get; set; }
        public int ItemCount { get; set; }
        public string ItemName { get; set; }
        public decimal ItemPrice { get; set; }
        public string ItemWord { get; set; }
    }
}
