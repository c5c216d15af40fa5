/*
 * A menu entry holding content, a page key, a ModualKey, its own key, SiteMenuParaentKey and a
 * LevelNo string.
 */
namespace BrabeTia.Models.WebSites
{
    public class SiteMenu
    {
        public string Content { get; set; }
        public int ModualKey { get; set; }
        public int PageKey { get; set; }
        public int SiteMenuKey { get; set; }
        public int SiteMenuParaentKey { get; set; }
    
        public string LevelNo { get; set; }
    }
}
