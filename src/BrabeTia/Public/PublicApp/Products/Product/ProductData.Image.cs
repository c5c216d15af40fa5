using System.Linq;

namespace BrabeTia.Public.PublicApp.Products.Product
{
    using BrabeTia.Models.Products;

    public partial class ProductData
    {
        /// <summary>
        /// The picture of a detail (colour and size), or null when the detail has none.
        /// </summary>
        protected ProductImage GetImage(int ProductDetailKey)
            => _context.ProductImage.Where(e => e.ProductDetailKey == ProductDetailKey && ProductDetailKey > 0).OrderBy(e => e.ProductImageKey).FirstOrDefault();
    }
}
