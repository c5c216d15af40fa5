namespace BrabeTia.Public.PublicApp.Products
{
    using BrabeTia.Models.WebSites;
    using System;
    using System.Collections.Generic;
    using System.Linq;

    /// <summary>
    /// The modes PageIndexChange takes: back one page, forward one page, or the page chosen.
    /// </summary>
    public static class PAGERCHANGEMODE
    {
        public const int PREVPAGE = 1;
        public const int NEXTPAGE = 2;
        public const int SEELCTEDPAGE = 3;
    }

    public partial class ProductListBase
    {
        /// <summary>
        /// Loads the page of active products in the shown class, in the chosen order (1 newest
        /// first, 2 oldest first, 3 cheapest first, 4 dearest first), with their pictures, and the
        /// page links around the current page.
        /// </summary>
        protected void GetData()
        {
            using var context = _dbContextFactory.CreateDbContext();
            var query = from a in context.Product
                        join b in context.ProductToClass on a.ProductId equals b.ProductId
                        where a.IsActive && b.ProductClassId == productClass.ProductClassId
                        select a;
            query = SortType switch
            {
                2 => query.OrderBy(e => e.ProductKey),
                3 => query.OrderBy(e => e.SugesstPrice).ThenByDescending(e => e.ProductKey),
                4 => query.OrderByDescending(e => e.SugesstPrice).ThenByDescending(e => e.ProductKey),
                _ => query.OrderByDescending(e => e.ProductKey),
            };
            RowCount = query.Count();
            PageCount = Math.Max(1, (int)Math.Ceiling(RowCount / (double)PageRow));
            PageIndex = Math.Min(Math.Max(PageIndex, 1), PageCount);
            data = query.Skip((PageIndex - 1) * PageRow).Take(PageRow).ToList();
            var keys = data.Select(e => e.ProductKey).ToList();
            var images = context.ProductImage.Where(e => keys.Contains(e.ProductKey)).OrderBy(e => e.ProductImageKey).ToList();
            foreach (var item in data)
            {
                item.Images = images.Where(e => e.ProductKey == item.ProductKey)
                    .Select((e, i) => new ResourceImagesFiles { LoadPath = e.LoadPath, Alt = e.Alt, Title = e.Alt, IsMain = i == 0, ImageType = 1 }).ToList();
            }

            var first = (PageIndex - 1) / PagePerTime * PagePerTime + 1;
            Pagers = Enumerable.Range(first, Math.Min(PagePerTime, PageCount - first + 1)).ToDictionary(e => e, e => e);
            StateHasChanged();
        }
    }
}
