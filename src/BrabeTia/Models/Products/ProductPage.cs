/*
 * Paging and filter input for a product list: page number, rows per page, class key, sort type and
 * tag.
 */
namespace BrabeTia.Models.Products
{
    public class ProductPage
    {
        public int ListType { get; set; }
        public int Page { get; set; }
        public int PageRow { get; set; }
        public int ProductClassKey { get; set; }
        public int SortType { get; set; }
        public string TagName { get; set; }
    }
}
