/*
 * One block of content text for a news item, tied to a News row by NewsKey, with audit fields.
 */
namespace BrabeTia.Models.WebSites
{
    public class NewItemContent
    {
        public int NewItemContentKey { get; set; }
        public Guid CreatedBy { get; set; }
        public DateTime? CreatedTime { get; set; }
        public Guid LastUpdatedBy { get; set; }
        public DateTime LastUpdatedTime { get; set; }
        public Guid NewItemContentId { get; set; }
        public string NewsItemConternt { get; set; }
        public int NewsKey { get; set; }
    }
}
