/*
 * A site page in one locale with a title, URL title, description, meta and Open Graph fields, a
 * CanShow flag, a click count and keys for the body template, header, footer and JsOnInit record
 * it uses. Its sections are PageHtmlContent rows that point back by PageContentId and
 * PageContentKey.
 */
namespace BrabeTia.Models.WebSites
{
    public class PageContent
    {
        public int BodyTemplateKey { get; set; }
        public bool CanShow { get; set; }
        public Guid CreatedBy { get; set; }
        public DateTime? CreatedTime { get; set; }
        public int FooterKey { get; set; }
        public int HeaderKey { get; set; }
        public int JsOnInitKey { get; set; }
        public int LCID { get; set; }
        public Guid LastUpdatedBy { get; set; }
        public DateTime LastUpdatedTime { get; set; }
        public Guid LocalizationId { get; set; }
        public Guid PageContentId { get; set; }
        public int PageContentKey { get; set; }
        public string PageDesc { get; set; }
        public string PageMetaDesc { get; set; }
        public string PageMetaKeyWord { get; set; }
        public string PageMetaOGDesc { get; set; }
        public string PageMetaOGTitle { get; set; }
        public string PageMetaOGType { get; set; }
        public string PageMetaOGUrl { get; set; }
        public string PageMetaOGimage { get; set; }
        public string PageTitle { get; set; }
        public string PageUrlTitle { get; set; }

        /// <summary>
        /// A plain counter; nothing here increments it.
        /// </summary>
        public int ClickCount { get; set; }
    }
}
