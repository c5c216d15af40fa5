/*
 * One description block of a product, typed by DescType and tied by ProductKey.
 */
namespace BrabeTia.Models.Products
{
    public class ProductDesc
    {
        public int DescType { get; set; }
    
        public string DescContent { get; set; }

        public int ProductDescKey { get; set; }
        public int ProductKey { get; set; }
    }
}
