/*
 * Stock quantity of a product number held in one warehouse.
 */
namespace BrabeTia.Models.Products
{
    public class ProductStock
    {
        public int ProductStockKey { get; set; }
        public string ProductNo { get; set; }
        public string WareHourseNo { get; set; }
    
        public int CostQty { get; set; }
    }
}
