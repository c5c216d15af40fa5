/*
 * A sellable product in one language (LCID), with prices, flags, images and details. Images,
 * ProductDescs, ProductDetails and Tags are kept out of the database mapping and have no
 * initializer, so each is null until some code fills it.
 */
using System.ComponentModel.DataAnnotations.Schema;

namespace BrabeTia.Models.Products
{
    public class Product
    {
        public List<ProductImage> ProductImg { get; set; }
        public string CleanProductName { get; set; }
        [NotMapped]
        public List<WebSites.ResourceImagesFiles> Images { get; set; }
        public bool IsActive { get; set; }
        public bool IsNew { get; set; }
        public bool IsOnSale { get; set; }
        public string ProductDesc { get; set; }
        [NotMapped]
        public List<ProductDesc> ProductDescs { get; set; }
        public int ProductDetailKey { get; set; }
        [NotMapped]
        public List<ProductDetail> ProductDetails { get; set; }
        public int ProductKey { get; set; }
        public string ProductName { get; set; }
        public string ProductNo { get; set; }
        public decimal StandardPrice { get; set; }
        public decimal SugesstPrice { get; set; }
        /// <summary>
        /// Tags holds plain objects, so readers must cast each entry to use it.
        /// </summary>
        [NotMapped]
        public List<object> Tags { get; set; }
    
        public int LCID { get; set; }
        public Guid ProductId { get; set; }
    }
}
