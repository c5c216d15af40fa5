/*
 * One colour and size variant of a product, with serial number, prices, stock and safety
 * quantities, a buyable flag and a group item key.
 */
namespace BrabeTia.Models.Products
{
    public class ProductDetail
    {
        public string CSSColor { get; set; }
        public string ColorDesc { get; set; }
        public Guid ProductDetailId { get; set; }
        public int ProductDetailKey { get; set; }
        public string ProductExtName { get; set; }
        public Guid ProductId { get; set; }
        public int ProductKey { get; set; }
        public string ProductSerNo { get; set; }
        public int SafeCostQty { get; set; }
        public string Size { get; set; }
        public decimal StandardPrice { get; set; }
        /// <summary>
        /// StockQty and SafeCostQty are ints with no range set here.
        /// </summary>
        public int StockQty { get; set; }
        public decimal SugesstPrice { get; set; }
    
        public bool CanBuy { get; set; }
    
        public int ProductGroupItemKey { get; set; }
    }
}
