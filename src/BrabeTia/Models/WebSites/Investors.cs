/*
 * An investor page entry in one locale, grouped through InvestorsClassKey, holding its HTML, a
 * URL, sort order, and the meta and Open Graph fields used for its page head.
 */
namespace BrabeTia.Models.WebSites
{
    public class Investors
    {
        public string ClassName { get; set; }
        public Guid CreatedBy { get; set; }
        public DateTime? CreatedTime { get; set; }
        public string HtmlContent { get; set; }
        public string InnerHtmlContet { get; set; }
        public int InvestorsClassKey { get; set; }
        public Guid InvestorsId { get; set; }
        public int InvestorsKey { get; set; }
        /// <summary>
        /// The Meta fields hold the page title, description and keywords; the MetaOG fields hold
        /// the matching Open Graph tags.
        /// </summary>
        public string InvestorsMetaDesc { get; set; }
        public string InvestorsMetaKeyWord { get; set; }
        public string InvestorsMetaOGDesc { get; set; }
        public string InvestorsMetaOGTitle { get; set; }
        public string InvestorsMetaOGType { get; set; }
        public string InvestorsMetaOGUrl { get; set; }
        public string InvestorsMetaOGimage { get; set; }
        public string InvestorsMetaTitle { get; set; }
        public string InvestorsName { get; set; }
        public bool IsBlank { get; set; }
        public int LCID { get; set; }
        public Guid LastUpdatedBy { get; set; }
        /// <summary>
        /// Nullable here, while most other entities in this namespace keep LastUpdatedTime
        /// non-null.
        /// </summary>
        public DateTime? LastUpdatedTime { get; set; }
        public int SortBy { get; set; }
        public string Url { get; set; }
    }
}
