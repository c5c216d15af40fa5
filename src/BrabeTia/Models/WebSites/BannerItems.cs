/*
 * One slide of a banner, tied by BannerId, with an image file reference, paths, title, alt text,
 * link and click action, custom HTML, sort order and audit stamps.
 */
namespace BrabeTia.Models.WebSites
{
    public class BannerItems
    {
        public string Alt { get; set; }
        /// <summary>
        /// BannerHtml sits beside the image fields; this class does not choose between them.
        /// </summary>
        public string BannerHtml { get; set; }
        public Guid BannerId { get; set; }
        public Guid BannerItemId { get; set; }
        public int BannerItemKey { get; set; }
        public string ClickAction { get; set; }
        public Guid CreatedBy { get; set; }
        public DateTime? CreatedTime { get; set; }
        public string Extenstion { get; set; }
        public Guid LastUpdatedBy { get; set; }
        public DateTime LastUpdatedTime { get; set; }
        public string LinkUrl { get; set; }
        public string LoadPath { get; set; }
        public string PureFileName { get; set; }
        public string PureLoadPath { get; set; }
        public Guid ResourceImagesFilesId { get; set; }
        public int SortBy { get; set; }
        public string Title { get; set; }
    }
}
