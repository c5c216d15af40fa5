/*
 * An extra item attached to one investor entry, linked by both InvestorsId and InvestorsKey, with
 * a name, title, alt text, link URL, click action, type code, sort order and audit fields.
 */
namespace BrabeTia.Models.WebSites
{
    public class InvestorsExtend
    {
        public string Alt { get; set; }
        public string ClickAction { get; set; }
        public Guid CreatedBy { get; set; }
        public DateTime? CreatedTime { get; set; }
        public int ExtendType { get; set; }
        public Guid InvestorsExtendId { get; set; }
        public int InvestorsExtendKey { get; set; }
        public string InvestorsExtendName { get; set; }
        public Guid InvestorsId { get; set; }
        public int InvestorsKey { get; set; }
        public int LCID { get; set; }
        public Guid LastUpdatedBy { get; set; }
        public DateTime LastUpdatedTime { get; set; }
        public string LinkUrl { get; set; }
        /// <summary>
        /// Refers to a ResourceFiles row by its Guid, not its int key.
        /// </summary>
        public Guid ResourceFilesId { get; set; }
        public int SortBy { get; set; }
        public string Title { get; set; }
    }
}
