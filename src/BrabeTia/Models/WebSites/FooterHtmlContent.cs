/*
 * One HTML section of a footer, tied by both FooterKey and FooterId, with a section tag, sort
 * order and audit stamps.
 */
namespace BrabeTia.Models.WebSites
{
    public class FooterHtmlContent
    {
        public int FooterHtmlContentKey { get; set; }
        public Guid CreatedBy { get; set; }
        public DateTime? CreatedTime { get; set; }
        public string FooterContentString { get; set; }
        public Guid FooterHtmlContentId { get; set; }
        public Guid FooterId { get; set; }
        public int FooterKey { get; set; }
        public Guid LastUpdatedBy { get; set; }
        public DateTime LastUpdatedTime { get; set; }
        public string SectionTag { get; set; }
        public int SortBy { get; set; }
    }
}
