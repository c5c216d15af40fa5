/*
 * One price option of an activity, with amount, name, a count and a sort order.
 */
namespace BrabeTia.Models.SignUp
{
    public class ActivityCharge
    {
        public decimal ActivityChargeAmount { get; set; }
        public int ActivityChargeKey { get; set; }
        public string ActivityChargeName { get; set; }
        public int Count { get; set; }
    
        public int ActivityKey { get; set; }
    
        public int SortBy { get; set; }
    }
}
