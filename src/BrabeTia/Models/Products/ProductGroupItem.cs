/*
 * ProductName, SubColors, SubSize and image are kept out of the database mapping, so only the key,
 * group id, product key and sort order are stored; the others stay null until set.
 */
using System.ComponentModel.DataAnnotations.Schema;

namespace BrabeTia.Models.Products
{
    /// <summary>
    /// One product of a bundle (ProductGroup).
    /// </summary>
    public class ProductGroupItem
    {
        public int ProductGroupItemKey { get; set; }
        public Guid ProductGroupId { get; set; }
        public int ProductKey { get; set; }
        public int SortBy { get; set; }
        [NotMapped]
        public string ProductName { get; set; }
        [NotMapped]
        public List<ProductDetail> SubColors { get; set; }
        [NotMapped]
        public List<ProductDetail> SubSize { get; set; }
        [NotMapped]
        public WebSites.ResourceImagesFiles image { get; set; }
    }
}
