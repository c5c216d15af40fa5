/*
 * Customer row; CustomerKey is the table key, while the Guid CustomerId is the value
 * CustomerClient rows carry.
 */
namespace BrabeTia.Models.Customers
{
    public class Customer
    {
        public int CustomerKey { get; set; }
        public Guid CustomerId { get; set; }
    
        public string Address { get; set; }
        public string CustomerName { get; set; }
        public string EMail { get; set; }
        public string Phone { get; set; }
        public int ZoneKey { get; set; }
    }
}
