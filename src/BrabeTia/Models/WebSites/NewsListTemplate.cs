/*
 * Holds the opening and closing HTML of a news list template.
 */
namespace BrabeTia.Models.WebSites
{
    public class NewsListTemplate
    {
        public int NewsListTemplateKey { get; set; }
        public string HtmlEnd { get; set; }
        public string HtmlStart { get; set; }
        public Guid NewsListTemplateId { get; set; }
    }
}
