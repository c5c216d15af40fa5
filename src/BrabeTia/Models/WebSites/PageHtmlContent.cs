/*
 * One section of a page, linked to its PageContent by Guid and key, holding HTML text, title text
 * and colour, a container class, an optional banner and a sort position. NewsTagKey,
 * ProductClassKey, MaxCount, the two row counts and the show and sort types travel with it.
 * PageHtmlContentNews and PageHtmlContentProtucts rows attach to it by PageHtmlContentKey.
 */
namespace BrabeTia.Models.WebSites
{
    public class PageHtmlContent
    {
        public Guid? BannerId { get; set; }
        public string ContainerClass { get; set; }
        public Guid CreatedBy { get; set; }
        public DateTime? CreatedTime { get; set; }
        public Guid LastUpdatedBy { get; set; }
        public DateTime LastUpdatedTime { get; set; }
        public int MaxCount { get; set; }
        public int NewsTagKey { get; set; }
        public Guid PageContentId { get; set; }
        public int PageContentKey { get; set; }
        public string PageContentString { get; set; }
        public Guid PageHtmlContentId { get; set; }
        public int PageHtmlContentKey { get; set; }
        public int ProductClassKey { get; set; }
        public int RowCount1 { get; set; }
        public int RowCount2 { get; set; }
        public string SectionDesc { get; set; }
        public string SectionTag { get; set; }
        public int ShowType { get; set; }
        public int SortBy { get; set; }
        public int SortType { get; set; }
        public string TitleColor { get; set; }
        public string TitleText { get; set; }
    }
}
