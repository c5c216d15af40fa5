/*
 * A bundle of products, per LCID, with number, name, active flag and its own suggested and
 * standard prices.
 */
namespace BrabeTia.Models.Products
{
    public class ProductGroup
    {
        public int LCID { get; set; }
        public Guid ProductGroupId { get; set; }
        public string ProductGroupNo { get; set; }
    
        public int ProductGroupKey { get; set; }
        public string ProductGroupName { get; set; }

        public bool IsActive { get; set; }
        public decimal SugesstPrice { get; set; }
        public decimal StandardPrice { get; set; }
    }
}
