/*
 * Links a banner by id to a page content key.
 */
namespace BrabeTia.Models.WebSites
{
    public class BannerForPages
    {
        public int BannerForPagesKey { get; set; }
        public Guid BannerId { get; set; }
    
        public int PageContentKey { get; set; }
    }
}
