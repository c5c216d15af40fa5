namespace BrabeTia.Models.Products
{
    public class ProductGroupItem
    {
        public int ProductGroupItemKey { get; set; }
        public int ProductKey { get; set; }
        public string ProductName { get; set; }
        public List<object> SubColors { get; set; }
        public List<ProductDetail> SubSize { get; set; }
        public WebSites.ResourceImagesFiles image { get; set; }
    }
}
