namespace BrabeTia.Models.Products
{
    public class ProductImage
    {
        public int ProductKey { get; set; }
        public int ProductImageKey { get; set; }
        public string Alt { get; set; }
        public string LoadPath { get; set; }

        /// <summary>
        /// The detail (colour and size) the picture shows; 0 for a picture of the product itself.
        /// </summary>
        public int ProductDetailKey { get; set; }
    }
}
