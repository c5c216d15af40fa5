/*
 * Links a product to a production area with a sort order, carrying the product key and a product
 * name field.
 */
namespace BrabeTia.Models.ProductionArea
{
    public class ProductToProductionArea
    {
        public Guid CreatedBy { get; set; }
        public DateTime? CreatedTime { get; set; }
        public Guid LastUpdateBy { get; set; }
        public DateTime LastUpdateTime { get; set; }
        public int ProductKey { get; set; }
        public string ProductName { get; set; }
        public int ProductToProductionAreaKey { get; set; }
        public int ProductionAreaKey { get; set; }
        public int SortBy { get; set; }
    
        /// <summary>
        /// Product is a full object reference beside ProductKey; it is null unless something loads
        /// or sets it.
        /// </summary>
        public BrabeTia.Models.Products.Product Product { get; set; }
    }
}
