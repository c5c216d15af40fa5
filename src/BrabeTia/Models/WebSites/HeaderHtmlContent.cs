/*
 * One HTML section of a header, linked to it by both HeaderId and HeaderKey, with an optional
 * banner, a section tag and a sort position.
 */
namespace BrabeTia.Models.WebSites
{
    public class HeaderHtmlContent
    {
        public int HeaderHtmlContentKey { get; set; }
        /// <summary>
        /// Nullable, so a section can be stored with no banner.
        /// </summary>
        public Guid? BannerId { get; set; }
        public Guid CreatedBy { get; set; }
        public DateTime? CreatedTime { get; set; }
        public string HeaderContentString { get; set; }
        public Guid HeaderHtmlContentId { get; set; }
        public Guid HeaderId { get; set; }
        public int HeaderKey { get; set; }
        public Guid LastUpdatedBy { get; set; }
        public DateTime LastUpdatedTime { get; set; }
        public string SectionTag { get; set; }
        public int SortBy { get; set; }
    }
}
