/*
 * Copy<T> drives every public method here. It checks the input, takes the current user and one
 * timestamp, and opens one context and one transaction. It then runs the per-type delegate for
 * each ticked item, saving after each one, and commits at the end. Each delegate reloads the
 * source row untracked by its key, clears that key, and gives the copy a new Guid and the target
 * LCID. It stamps audit fields where the type has them, adds the copy, then adds child rows
 * pointed at the copy. Delegates whose children link by integer key save the parent first, so that
 * key exists.
 */
using System.Globalization;
using BrabeTia.Context;
using BrabeTia.Models.ViewModel;
using BrabeTia.Models.WebSites;
using BrabeTia.Service.Core;
using Microsoft.EntityFrameworkCore;

namespace BrabeTia.Service.WebSites
{
    /// <summary>
    /// Copies the rows ticked in a back-office list into another culture (LCID), with the child rows
    /// a copy needs to show the same content. Each copy gets ids of its own.
    /// </summary>
    public class CopyCultureService(IDbContextFactory<BrabeTiaContext> dbContextFactory, UserService userService)
    {
        public ViewCopySuccess CopyBanner(CultureInfo culture, HashSet<Banners> items)
            => Copy(culture, items, (context, item, user, now) =>
            {
                // The ticked item serves only for its key. The row copied is read again from the
                // database, so unsaved edits on the item are not carried over.
                var copy = context.Banners.AsNoTracking().First(e => e.BannerKey == item.BannerKey);
                // Reading untracked and setting the key to 0 makes Add insert a new row rather
                // than update the source one.
                copy.BannerKey = 0;
                copy.BannerId = Guid.NewGuid();
                copy.LCID = culture.LCID;
                copy.CreatedBy = copy.LastUpdatedBy = user;
                copy.CreatedTime = copy.LastUpdatedTime = now;
                context.Banners.Add(copy);
                // Banner items link to their banner by BannerId, which the copy already has. They
                // can therefore be added without saving the banner first, and this delegate leaves
                // the saving to Copy.
                foreach (var row in context.BannerItems.AsNoTracking().Where(e => e.BannerId == item.BannerId).ToList())
                {
                    row.BannerItemKey = 0;
                    row.BannerItemId = Guid.NewGuid();
                    row.BannerId = copy.BannerId;
                    context.BannerItems.Add(row);
                }
            });

        public ViewCopySuccess CopyInvestors(CultureInfo culture, HashSet<Investors> items)
            => Copy(culture, items, (context, item, user, now) =>
            {
                var copy = context.Investors.AsNoTracking().First(e => e.InvestorsKey == item.InvestorsKey);
                copy.InvestorsKey = 0;
                copy.InvestorsId = Guid.NewGuid();
                copy.LCID = culture.LCID;
                copy.CreatedBy = copy.LastUpdatedBy = user;
                copy.CreatedTime = copy.LastUpdatedTime = now;
                context.Investors.Add(copy);
                // Saved here because the extension rows also carry InvestorsKey, which exists only
                // after the insert. After SaveChanges the tracked copy holds it.
                context.SaveChanges();
                foreach (var row in context.InvestorsExtend.AsNoTracking().Where(e => e.InvestorsId == item.InvestorsId).ToList())
                {
                    row.InvestorsExtendKey = 0;
                    row.InvestorsExtendId = Guid.NewGuid();
                    row.InvestorsId = copy.InvestorsId;
                    row.InvestorsKey = copy.InvestorsKey;
                    row.LCID = culture.LCID;
                    context.InvestorsExtend.Add(row);
                }
            });

        public ViewCopySuccess CopyInvestorsClass(CultureInfo culture, HashSet<InvestorsClass> items)
            => Copy(culture, items, (context, item, user, now) =>
            {
                var copy = context.InvestorsClass.AsNoTracking().First(e => e.InvestorsClassKey == item.InvestorsClassKey);
                copy.InvestorsClassKey = 0;
                copy.InvestorsClassId = Guid.NewGuid();
                copy.LCID = culture.LCID;
                copy.CreatedTime = copy.LastUpdatedTime = now;
                context.InvestorsClass.Add(copy);
            });

        /// <summary>
        /// The articles go into the category picked for the target culture; without one they keep
        /// their own.
        /// </summary>
        public ViewCopySuccess CopyNews(CultureInfo culture, HashSet<News> items, int newsTagKey)
            => Copy(culture, items, (context, item, user, now) =>
            {
                var copy = context.News.AsNoTracking().First(e => e.NewsKey == item.NewsKey);
                copy.NewsKey = 0;
                copy.NewsId = Guid.NewGuid();
                copy.LCID = culture.LCID;
                if (newsTagKey > 0)
                    copy.NewsTagKey = newsTagKey;
                copy.CreatedBy = copy.LastUpdatedBy = user;
                copy.CreatedTime = copy.LastUpdatedTime = now;
                context.News.Add(copy);
                // Content rows link by NewsKey alone, so the article is saved first to get its
                // generated key. Image rows get both the new key and the new NewsId.
                context.SaveChanges();
                foreach (var row in context.NewItemContent.AsNoTracking().Where(e => e.NewsKey == item.NewsKey).ToList())
                {
                    row.NewItemContentKey = 0;
                    row.NewItemContentId = Guid.NewGuid();
                    row.NewsKey = copy.NewsKey;
                    context.NewItemContent.Add(row);
                }
                foreach (var row in context.NewsImage.AsNoTracking().Where(e => e.NewsKey == item.NewsKey).ToList())
                {
                    row.NewsImageKey = 0;
                    row.NewsImageId = Guid.NewGuid();
                    row.NewsKey = copy.NewsKey;
                    row.NewsId = copy.NewsId;
                    context.NewsImage.Add(row);
                }
            });

        /// <summary>
        /// A category keeps its parent when the parent is copied with it; otherwise it becomes a top
        /// category of the target culture.
        /// </summary>
        public ViewCopySuccess CopyNewsTag(CultureInfo culture, HashSet<NewsTag> items)
        {
            // New ids for all ticked tags are made before any copy runs. A child therefore finds
            // its parent's new id whatever order the set yields. A null set gives an empty map,
            // and Copy then returns its failure message. Two ticked tags sharing a NewsTagId would
            // make ToDictionary throw before anything is copied.
            var ids = (items ?? new HashSet<NewsTag>()).ToDictionary(e => e.NewsTagId, e => Guid.NewGuid());
            return Copy(culture, items, (context, item, user, now) =>
            {
                var copy = context.NewsTag.AsNoTracking().First(e => e.NewsTagKey == item.NewsTagKey);
                copy.NewsTagKey = 0;
                copy.NewsTagId = ids[item.NewsTagId];
                // Example: tags A and B are ticked and B's parent is A, so B's copy points to A's
                // new id. If A was not ticked, B's copy gets no parent.
                copy.ParaentId = copy.ParaentId.HasValue && ids.TryGetValue(copy.ParaentId.Value, out var parent) ? parent : null;
                copy.LCID = culture.LCID;
                context.NewsTag.Add(copy);
            });
        }

        /// <summary>
        /// Pages are copied with their sections and the news and products the sections list.
        /// </summary>
        public ViewCopySuccess CopyPages(CultureInfo culture, HashSet<PageContent> items)
            => Copy(culture, items, (context, item, user, now) =>
            {
                var copy = context.PageContent.AsNoTracking().First(e => e.PageContentKey == item.PageContentKey);
                copy.PageContentKey = 0;
                copy.PageContentId = Guid.NewGuid();
                copy.LCID = culture.LCID;
                copy.CreatedBy = copy.LastUpdatedBy = user;
                copy.CreatedTime = copy.LastUpdatedTime = now;
                context.PageContent.Add(copy);
                // The page is saved first so its sections can take the generated PageContentKey.
                context.SaveChanges();
                foreach (var section in context.PageHtmlContent.AsNoTracking().Where(e => e.PageContentKey == item.PageContentKey).ToList())
                {
                    // The source section's key is kept because its news and product links are
                    // looked up by it after the section's own key is cleared.
                    var oldKey = section.PageHtmlContentKey;
                    section.PageHtmlContentKey = 0;
                    section.PageHtmlContentId = Guid.NewGuid();
                    section.PageContentKey = copy.PageContentKey;
                    section.PageContentId = copy.PageContentId;
                    context.PageHtmlContent.Add(section);
                    // Each section is saved inside the loop so its new PageHtmlContentKey exists
                    // before its link rows are added.
                    context.SaveChanges();
                    // Only the link rows are copied. They keep their news keys, so the new section
                    // lists the same articles as the source one.
                    foreach (var row in context.PageHtmlContentNews.AsNoTracking().Where(e => e.PageHtmlContentKey == oldKey).ToList())
                    {
                        row.PageHtmlContentNewsKey = 0;
                        row.PageHtmlContentKey = section.PageHtmlContentKey;
                        context.PageHtmlContentNews.Add(row);
                    }
                    // Product links are handled the same way and keep their product keys.
                    foreach (var row in context.PageHtmlContentProtucts.AsNoTracking().Where(e => e.PageHtmlContentKey == oldKey).ToList())
                    {
                        row.PageHtmlContentProtuctsKey = 0;
                        row.PageHtmlContentKey = section.PageHtmlContentKey;
                        context.PageHtmlContentProtucts.Add(row);
                    }
                }
            });

        public ViewCopySuccess CopyQAClass(CultureInfo culture, HashSet<QAndARecordClass> items)
            => Copy(culture, items, (context, item, user, now) =>
            {
                var copy = context.QAndARecordClass.AsNoTracking().First(e => e.QAndARecordClassKey == item.QAndARecordClassKey);
                copy.QAndARecordClassKey = 0;
                copy.QAndARecordClassId = Guid.NewGuid();
                copy.LCID = culture.LCID;
                copy.CreatedBy = copy.LastUpdatedBy = user;
                copy.CreatedTime = copy.LastUpdatedTime = now;
                context.QAndARecordClass.Add(copy);
            });

        public ViewCopySuccess CopyQARecord(CultureInfo culture, HashSet<QAndARecord> items)
            => Copy(culture, items, (context, item, user, now) =>
            {
                var copy = context.QAndARecord.AsNoTracking().First(e => e.QAndARecordKey == item.QAndARecordKey);
                copy.QAndARecordKey = 0;
                copy.QAndARecordId = Guid.NewGuid();
                copy.LCID = culture.LCID;
                copy.CreatedBy = copy.LastUpdatedBy = user;
                copy.CreatedTime = copy.LastUpdatedTime = now;
                context.QAndARecord.Add(copy);
            });

        /// <summary>
        /// Copies each ticked row in one transaction and tells how many went into the culture.
        /// </summary>
        ViewCopySuccess Copy<T>(CultureInfo culture, HashSet<T> items, Action<BrabeTiaContext, T, Guid, DateTime> copy)
        {
            // A missing culture, a null set or an empty selection returns a failure message
            // without touching the database.
            if (culture == null || items == null || items.Count == 0)
                return new ViewCopySuccess { Header = "複製失敗", DefaultMessage = "請先勾選要複製的資料並選擇語系" };
            // Without a current user, the audit user ids fall back to Guid.Empty.
            var user = userService.getCurrentUser()?.UserInfoId ?? Guid.Empty;
            // One time is taken for the whole run, so every copy in a batch carries the same
            // created and updated time.
            var now = DateTime.Now;
            using var context = dbContextFactory.CreateDbContext();
            // The per-item SaveChanges calls write inside this transaction. If any delegate
            // throws, for example when First finds no source row, the transaction is disposed
            // without Commit, and nothing from the batch stays.
            using var transaction = context.Database.BeginTransaction();
            foreach (var item in items)
            {
                copy(context, item, user, now);
                // Saving after each item also flushes delegates that never save themselves, such
                // as the banner items and the plain class copies.
                context.SaveChanges();
            }
            transaction.Commit();
            // The count reported is the number of ticked items, not the number of rows written
            // with their children.
            return new ViewCopySuccess { Header = "複製完成", DefaultMessage = $"已複製 {items.Count} 筆資料到 {culture.NativeName}" };
        }
    }
}
