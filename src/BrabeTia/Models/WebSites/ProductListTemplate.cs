/*
 * Holds the opening and closing HTML of a product list template.
 */
namespace BrabeTia.Models.WebSites
{
    public class ProductListTemplate
    {
        public int ProductListTemplateKey { get; set; }
        public string HtmlEnd { get; set; }
        public string HtmlStart { get; set; }
        public Guid ProductListTemplateId { get; set; }
    }
}
