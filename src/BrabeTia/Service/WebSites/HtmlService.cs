/*
 * Builds page HTML from templates stored in the database. GetWebPack loads the shared pack on
 * first use and Refresh reloads it, both under a lock on the pack, which the header and footer
 * methods also take. Load empties the header and footer caches, which then fill one culture at a
 * time on first request. GetMainContent builds afresh on every call from the page's banners and
 * ordered sections. It uses the pack's banner wrapper, BannerService and the private list
 * builders.
 */
using System.Globalization;
using System.Text;
using BrabeTia.Common;
using BrabeTia.Context;
using BrabeTia.Models.ViewModel;
using BrabeTia.Models.WebSites;
using BrabeTia.Service.WebSites.InterFaces;
using Microsoft.EntityFrameworkCore;

namespace BrabeTia.Service.WebSites
{
    /// <summary>
    /// Puts the site's templates together into page HTML. The templates every page needs (body,
    /// banner wrapper, header, footer) are kept in the shared pack until an admin page calls
    /// Refresh after a change.
    /// </summary>
    public class HtmlService(IDbContextFactory<BrabeTiaContext> dbContextFactory, ViewWebSiteDataPack pack, IBannerService bannerService) : IHtmlService
    {
        static int Lcid => CultureInfo.CurrentCulture.LCID;

        public ViewWebSiteDataPack GetWebPack()
        {
            lock (pack)
            {
                // Load always leaves body non-null, falling back to an empty template. A null body
                // therefore means the pack has not been loaded yet.
                if (pack.body == null)
                    Load();
                return pack;
            }
        }

        public void Refresh(bool all = false)
        {
            // Reloading also replaces the header and footer caches with empty ones, so every
            // culture rebuilds on its next request.
            lock (pack)
                Load();
        }

        void Load()
        {
            using var context = dbContextFactory.CreateDbContext();
            pack.body = context.BodyTemplate.AsNoTracking().FirstOrDefault(e => e.IsActive) ?? new BodyTemplate();
            // Missing templates are replaced by new empty objects, so later code can read their
            // fields without checking the template itself for null.
            pack.bannertemp = context.BannerTemplate.AsNoTracking().FirstOrDefault(e => e.BannerTemplateId == Constants.預設Banner樣板) ?? new BannerTemplate();
            pack.HeaderHtml = new();
            pack.FooterHtml = new();
        }

        public string GetHeaderContent()
        {
            var data = GetWebPack();
            // The lock covers the database work too. Two requests for an uncached culture
            // therefore do not both build it, and Refresh cannot swap the caches mid-build.
            lock (data)
            {
                if (!data.HeaderHtml.TryGetValue(Lcid, out var html))
                {
                    using var context = dbContextFactory.CreateDbContext();
                    // Header rows share one fixed id across cultures. Sorting puts the current
                    // culture's row first, so another culture's row is used only when the current
                    // one has none.
                    var header = context.Header.AsNoTracking().Where(e => e.HeaderId == Constants.預設頁首ID)
                        .OrderBy(e => e.LCID == Lcid ? 0 : 1).FirstOrDefault();
                    var items = header == null ? new List<HeaderHtmlContent>()
                        : context.HeaderHtmlContent.AsNoTracking().Where(e => e.HeaderKey == header.HeaderKey).OrderBy(e => e.SortBy).ToList();
                    // A Banner section with a banner id becomes that banner's HTML inside the
                    // pack's banner start and end. Every other section adds its stored HTML, and a
                    // null one adds nothing.
                    html = string.Concat(items.Select(e => e.SectionTag == "Banner" && e.BannerId.HasValue
                        ? data.bannertemp.BannerStart + bannerService.GetBanner(e.BannerId.Value) + data.bannertemp.BannerEnd
                        : e.HeaderContentString));
                    // Cached by culture, so a header edit shows only after Refresh.
                    data.HeaderHtml[Lcid] = html;
                }
                return html;
            }
        }

        public string GetFooterContent()
        {
            var data = GetWebPack();
            lock (data)
            {
                if (!data.FooterHtml.TryGetValue(Lcid, out var html))
                {
                    using var context = dbContextFactory.CreateDbContext();
                    var footer = context.Footer.AsNoTracking().Where(e => e.FooterId == Constants.預設頁腳ID)
                        .OrderBy(e => e.LCID == Lcid ? 0 : 1).FirstOrDefault();
                    var items = footer == null ? new List<FooterHtmlContent>()
                        : context.FooterHtmlContent.AsNoTracking().Where(e => e.FooterKey == footer.FooterKey).OrderBy(e => e.SortBy).ToList();
                    // Unlike the header, footer sections are never expanded into banners; only
                    // their stored HTML is joined.
                    html = string.Concat(items.Select(e => e.FooterContentString));
                    data.FooterHtml[Lcid] = html;
                }
                return html;
            }
        }

        /// <summary>
        /// The sections of a page in order: HTML blocks, banners, and the news and product lists
        /// they name, each list in its home-page template.
        /// </summary>
        public string GetMainContent(int pageContentKey, bool withBanner)
        {
            using var context = dbContextFactory.CreateDbContext();
            var data = GetWebPack();
            var html = new StringBuilder();
            if (withBanner)
            {
                // Banners attached to the page come before all sections, each in the banner
                // wrapper.
                foreach (var banner in context.BannerForPages.AsNoTracking().Where(e => e.PageContentKey == pageContentKey).ToList())
                    html.Append(data.bannertemp.BannerStart + bannerService.GetBanner(banner.BannerId) + data.bannertemp.BannerEnd);
            }
            foreach (var section in context.PageHtmlContent.AsNoTracking().Where(e => e.PageContentKey == pageContentKey).OrderBy(e => e.SortBy).ToList())
            {
                html.Append($"<section class=\"{section.ContainerClass}\">");
                if (!string.IsNullOrEmpty(section.TitleText))
                    html.Append($"<h2 class=\"title\" style=\"color:{section.TitleColor}\">{section.TitleText}</h2>");
                switch (section.SectionTag)
                {
                    // A Banner section without a banner id matches no case and shows only its
                    // title and its own HTML.
                    case "Banner" when section.BannerId.HasValue:
                        html.Append(data.bannertemp.BannerStart + bannerService.GetBanner(section.BannerId.Value) + data.bannertemp.BannerEnd);
                        break;
                    case "News":
                    case "Topic":
                        html.Append(NewsList(context, section));
                        break;
                    case "Product":
                        html.Append(ProductList(context, section));
                        break;
                }
                // A section's stored HTML always follows whatever list or banner was generated for
                // it.
                html.Append(section.PageContentString);
                html.Append("</section>");
            }
            return html.ToString();
        }

        static string NewsList(BrabeTiaContext context, PageHtmlContent section)
        {
            var template = context.NewsListTemplate.AsNoTracking().FirstOrDefault(e => e.NewsListTemplateId == Constants.消息工具樣板) ?? new NewsListTemplate();
            // Hand-picked articles win: when the section has any, only the active ones among them
            // are shown, with no culture, type or category filter.
            var picked = context.PageHtmlContentNews.Where(e => e.PageHtmlContentKey == section.PageHtmlContentKey).OrderBy(e => e.SortBy).Select(e => e.Newskey).ToList();
            var dataType = section.SectionTag == "Topic" ? 1 : 0;
            var query = context.News.AsNoTracking().Where(e => e.IsActive);
            // Without picks, the section's tag chooses DataType, with Topic giving 1 and News 0,
            // and a NewsTagKey of 0 means any category. Pinned articles come first, then the
            // newest.
            query = picked.Any() ? query.Where(e => picked.Contains(e.NewsKey))
                : query.Where(e => e.DataType == dataType && e.LCID == Lcid && (section.NewsTagKey == 0 || e.NewsTagKey == section.NewsTagKey)).OrderByDescending(e => e.IsTop).ThenByDescending(e => e.CreatedTime);
            // A MaxCount of 0 or below falls back to 6, so a section set to 0 shows up to six
            // articles.
            var items = query.Take(section.MaxCount > 0 ? section.MaxCount : 6).ToList();
            var kind = dataType == 1 ? "topic" : "news";
            // Each link carries the kind and the escaped title, so a title with spaces or slashes
            // stays one path segment. A null title gives an empty segment.
            return template.HtmlStart + string.Concat(items.Select(e =>
                $"<article class=\"entry\"><h3 class=\"entry-title\"><a href=\"/public/{kind}/{e.NewsKey}/{Uri.EscapeDataString(e.NewsTitle ?? "")}\">{e.NewsTitle}</a></h3><div class=\"entry-content\">{e.ShortContentString}</div></article>"))
                + template.HtmlEnd;
        }

        static string ProductList(BrabeTiaContext context, PageHtmlContent section)
        {
            var template = context.ProductListTemplate.AsNoTracking().FirstOrDefault(e => e.ProductListTemplateId == Constants.產品工具樣板) ?? new ProductListTemplate();
            var picked = context.PageHtmlContentProtucts.Where(e => e.PageHtmlContentKey == section.PageHtmlContentKey).OrderBy(e => e.SortBy).Select(e => e.ProductKey).ToList();
            var query = context.Product.AsNoTracking().Where(e => e.IsActive);
            // Products follow the same order of choice: picked ones, else those in the section's
            // class, else every active product.
            if (picked.Any())
                query = query.Where(e => picked.Contains(e.ProductKey));
            else if (section.ProductClassKey > 0)
            {
                var classId = context.ProductClass.Where(e => e.ProductClassKey == section.ProductClassKey).Select(e => e.ProductClassId).FirstOrDefault();
                // A product belongs to the class when a ProductToClass row joins its ProductId to
                // the class's id.
                query = query.Where(e => context.ProductToClass.Any(c => c.ProductId == e.ProductId && c.ProductClassId == classId));
            }
            // The fallback limit here is 8.
            var items = query.Take(section.MaxCount > 0 ? section.MaxCount : 8).ToList();
            return template.HtmlStart + string.Concat(items.Select(e =>
            {
                // This runs one image query per product in the list.
                var image = context.ProductImage.Where(i => i.ProductKey == e.ProductKey).Select(i => i.LoadPath).FirstOrDefault();
                // The $ before the price is literal text. N0 rounds to whole units with the
                // current culture's grouping, so 1234.6 reads 1,235 where commas group.
                return $"<div class=\"product\"><a href=\"/public/product/{e.ProductKey}/{Uri.EscapeDataString(e.ProductName ?? "")}\"><img src=\"{image}\" alt=\"{e.ProductName}\"><h3 class=\"product-title\">{e.ProductName}</h3><div class=\"product-price\">${e.SugesstPrice:N0}</div></a></div>";
            })) + template.HtmlEnd;
        }

        /// <summary>
        /// A positive PageKey wins over Content; with neither, the menu links to the root.
        /// </summary>
        public string GetUrlByMenu(SiteMenu menu)
            => menu.PageKey > 0 ? $"/Public/Page/{menu.PageKey}" : menu.Content ?? "/";
    }
}
