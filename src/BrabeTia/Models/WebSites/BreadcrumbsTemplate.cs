/*
 * Start HTML for breadcrumbs, bound to a body template by BodyTemplateKey.
 */
namespace BrabeTia.Models.WebSites
{
    public class BreadcrumbsTemplate
    {
        public int BreadcrumbsTemplateKey { get; set; }
        public int BodyTemplateKey { get; set; }
    
        public string BreadcrumbsTemplateHtmlStart { get; set; }
    }
}
