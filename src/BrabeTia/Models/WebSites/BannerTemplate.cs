/*
 * HTML pieces for a banner: start and end markup, plus a content tag with its class and style, and
 * audit stamps.
 */
namespace BrabeTia.Models.WebSites
{
    public class BannerTemplate
    {
        public int BannerTemplateKey { get; set; }
        public string BannerEnd { get; set; }
        public string BannerStart { get; set; }
        public Guid BannerTemplateId { get; set; }
        public string ContentTag { get; set; }
        public string ContentTagClass { get; set; }
        public string ContentTagStyle { get; set; }
        public Guid CreatedBy { get; set; }
        public DateTime? CreatedTime { get; set; }
        public Guid LastUpdatedBy { get; set; }
        public DateTime LastUpdatedTime { get; set; }
    }
}
