using BrabeTia.Context;
using BrabeTia.Service.WebSites.InterFaces;
using Microsoft.EntityFrameworkCore;

namespace BrabeTia.Service.WebSites
{
    /// <summary>
    /// The HTML of banners: each item is its own HTML when it has some, else a slide made from
    /// its picture and link.
    /// </summary>
    public class BannerService(IDbContextFactory<BrabeTiaContext> dbContextFactory) : IBannerService
    {
        public string GetBanner(Guid bannerId)
        {
            using var context = dbContextFactory.CreateDbContext();
            var items = context.BannerItems.AsNoTracking().Where(e => e.BannerId == bannerId).OrderBy(e => e.SortBy).ToList();
            return string.Concat(items.Select(e => string.IsNullOrEmpty(e.BannerHtml) ? Slide(e) : e.BannerHtml));
        }

        public string GetSignleBannerItem(Guid bannerItemId)
        {
            using var context = dbContextFactory.CreateDbContext();
            var item = context.BannerItems.AsNoTracking().FirstOrDefault(e => e.BannerItemId == bannerItemId);
            if (item == null)
                return "";
            // An item added from the file dialog carries only its image's id.
            var image = context.ResourceImagesFiles.AsNoTracking().FirstOrDefault(e => e.ResourceImagesFilesId == item.ResourceImagesFilesId);
            item.LoadPath ??= image?.LoadPath;
            item.Alt ??= image?.Alt;
            item.Title ??= image?.Title;
            return Slide(item);
        }

        static string Slide(Models.WebSites.BannerItems item)
        {
            var image = $"<img src=\"{item.LoadPath}\" alt=\"{item.Alt}\" title=\"{item.Title}\">";
            return string.IsNullOrEmpty(item.LinkUrl)
                ? $"<div class=\"intro-slide\">{image}</div>"
                : $"<div class=\"intro-slide\"><a href=\"{item.LinkUrl}\">{image}</a></div>";
        }
    }
}
