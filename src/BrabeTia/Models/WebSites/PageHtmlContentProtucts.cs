/*
 * Places one product, by ProductKey with its name, number and group Guid, into a page section by
 * PageHtmlContentKey at a SortBy position, with audit fields.
 */
namespace BrabeTia.Models.WebSites
{
    public class PageHtmlContentProtucts
    {
        public Guid CreatedBy { get; set; }
        public DateTime? CreatedTime { get; set; }
        public Guid LastUpdatedBy { get; set; }
        public DateTime LastUpdatedTime { get; set; }
        public int PageHtmlContentKey { get; set; }
        public int PageHtmlContentProtuctsKey { get; set; }
        public Guid ProductGroupId { get; set; }
        public int ProductKey { get; set; }
        public string ProductName { get; set; }
        public string ProductNo { get; set; }
        public int SortBy { get; set; }
    }
}
