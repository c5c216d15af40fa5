namespace BrabeTia.Models.Products
{
    public class ProductImage
    {
        public int ProductKey { get; set; }
        public int ProductImageKey { get; set; }
        public string Alt { get; set; }
        public string LoadPath { get; set; }
    }
}
