/*
 * Meta title, description, keywords and Open Graph strings for one product's page, tied to it by
 * ProductKey.
 */
namespace BrabeTia.Models.Products
{
    public class ProductSeo
    {
        public string ProductMetaDesc { get; set; }
        public string ProductMetaKeyWord { get; set; }
        public string ProductMetaOGDesc { get; set; }
        public string ProductMetaOGTitle { get; set; }
        public string ProductMetaOGType { get; set; }
        public string ProductMetaOGUrl { get; set; }
        public string ProductMetaOGimage { get; set; }
        public string ProductMetaTitle { get; set; }

        public int ProductSeoKey { get; set; }
        public int ProductKey { get; set; }
    }
}
