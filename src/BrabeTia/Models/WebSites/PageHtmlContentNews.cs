/*
 * Places one news item, by Newskey and with its title, into a page section by PageHtmlContentKey
 * at a SortBy position, with audit fields.
 */
namespace BrabeTia.Models.WebSites
{
    public class PageHtmlContentNews
    {
        public Guid CreatedBy { get; set; }
        public DateTime? CreatedTime { get; set; }
        public Guid LastUpdatedBy { get; set; }
        public DateTime LastUpdatedTime { get; set; }
        public string NewsTitle { get; set; }
        public int Newskey { get; set; }
        public int PageHtmlContentKey { get; set; }
        public int PageHtmlContentNewsKey { get; set; }
        public int SortBy { get; set; }
    }
}
