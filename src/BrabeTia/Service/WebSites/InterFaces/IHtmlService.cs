using BrabeTia.Models.ViewModel;
using BrabeTia.Models.WebSites;

namespace BrabeTia.Service.WebSites.InterFaces
{
    /// <summary>
    /// The site's templates put together into page HTML, kept in memory until Refresh.
    /// </summary>
    public interface IHtmlService
    {
        ViewWebSiteDataPack GetWebPack();
        string GetHeaderContent();
        string GetFooterContent();
        string GetMainContent(int pageContentKey, bool withBanner);
        string GetUrlByMenu(SiteMenu menu);
        void Refresh(bool all = false);
    }
}
