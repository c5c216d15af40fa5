/*
 * A news article in one locale with its HTML body, short summary, titles, tag, cover image and
 * meta and Open Graph fields, plus keys for the header, footer and JsOnInit record it uses.
 * Optional UploadStart and UploadEnd times and the IsActive and IsTop flags travel with it.
 * GetUrlTitle is the only computed member.
 */
namespace BrabeTia.Models.WebSites
{
    public class News
    {
        public Guid CreatedBy { get; set; }
        public DateTime? CreatedTime { get; set; }
        public int DataType { get; set; }
        public int FooterKey { get; set; }
        public int HeaderKey { get; set; }
        public string HtmlContent { get; set; }
        public bool IsActive { get; set; }
        public bool IsTop { get; set; }
        public int JsOnInitKey { get; set; }
        public int LCID { get; set; }
        public Guid LastUpdatedBy { get; set; }
        public DateTime? LastUpdatedTime { get; set; }
        public Guid LocalizationId { get; set; }
        public Guid NewsId { get; set; }
        public int NewsKey { get; set; }
        public string NewsMetaDesc { get; set; }
        public string NewsMetaKeyWord { get; set; }
        public string NewsMetaOGDesc { get; set; }
        public string NewsMetaOGTitle { get; set; }
        public string NewsMetaOGType { get; set; }
        public string NewsMetaOGUrl { get; set; }
        public string NewsMetaOGimage { get; set; }
        public string NewsMetaTitle { get; set; }
        public Guid NewsTagId { get; set; }
        public int NewsTagKey { get; set; }
        public string NewsTageName { get; set; }
        public string NewsTitle { get; set; }
        public string NewsTitleExt1 { get; set; }
        public string NewsTitleExt2 { get; set; }
        /// <summary>
        /// Refers to the cover image both by Guid here and by key in ResourceImagesFilesKey.
        /// </summary>
        public Guid ResourceImagesFilesId { get; set; }
        public int ResourceImagesFilesKey { get; set; }
        public string ShortContentString { get; set; }
        public string TagKeyWords { get; set; }
        public string Title { get; set; }
        public DateTime? UploadEnd { get; set; }
        public DateTime? UploadStart { get; set; }
        public string UrlTitle { get; set; }
    
        /// <summary>
        /// UrlTitle when it has text, else NewsTitle, else an empty string, so the result is never
        /// null. For example, UrlTitle "" with NewsTitle "Spring sale" gives "Spring sale", and
        /// both null give "".
        /// </summary>
        public string GetUrlTitle => string.IsNullOrEmpty(UrlTitle) ? NewsTitle ?? "" : UrlTitle;
    }
}
