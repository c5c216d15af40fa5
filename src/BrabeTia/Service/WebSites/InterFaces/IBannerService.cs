/*
 * Declares banner lookups by Guid, each answering with a string.
 */
namespace BrabeTia.Service.WebSites.InterFaces
{
    public interface IBannerService
    {
        string GetBanner(Guid bannerId);
        string GetSignleBannerItem(Guid bannerItemId);
    }
}
