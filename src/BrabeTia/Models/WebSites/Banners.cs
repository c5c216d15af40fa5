/*
 * A named banner per LCID with a page group type code and audit stamps; its items and page links
 * point back to it by BannerId.
 */
namespace BrabeTia.Models.WebSites
{
    public class Banners
    {
        public Guid BannerId { get; set; }
        public int BannerKey { get; set; }
        public string BannerName { get; set; }
        public Guid CreatedBy { get; set; }
        public DateTime? CreatedTime { get; set; }
        public int LCID { get; set; }
        public Guid LastUpdatedBy { get; set; }
        public DateTime? LastUpdatedTime { get; set; }
    
        public int PageGroupType { get; set; }
    }
}
