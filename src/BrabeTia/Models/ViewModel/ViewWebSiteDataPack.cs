/*
 * Bundles header and footer HTML keyed by int, a body template and a banner template; no member is
 * initialized, so each is null until set.
 */
using BrabeTia.Models.WebSites;

namespace BrabeTia.Models.ViewModel
{
    public class ViewWebSiteDataPack
    {
        public Dictionary<int, string> FooterHtml { get; set; }
        public Dictionary<int, string> HeaderHtml { get; set; }
        public BodyTemplate body { get; set; }
    
        public BannerTemplate bannertemp { get; set; }
    }
}
