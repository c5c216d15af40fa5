/*
 * A customer's contact, joined by the Guid CustomerId rather than the int key; IsMain marks the
 * main contact.
 */
namespace BrabeTia.Models.Customers
{
    public class CustomerClient
    {
        public int CustomerClientKey { get; set; }
        public Guid CustomerId { get; set; }
    
        public bool IsMain { get; set; }
    
        public string ClientName { get; set; }
        public string EMail { get; set; }
    }
}
