/*
 * Serves select-box choices in two ways. Most code-to-label maps are fixed and built fresh on each
 * call. Database lists each go through Read, which uses a context of its own and returns untracked
 * rows. The cascader methods load one flat list and build the tree in memory by recursion, so a
 * whole tree costs one query.
 */
using BrabeTia.Context;
using BrabeTia.Models.Core;
using BrabeTia.Models.EPaper;
using BrabeTia.Models.Products;
using BrabeTia.Models.ProductionArea;
using BrabeTia.Models.ViewModel;
using BrabeTia.Models.WebSites;
using BrabeTia.Service.Commons.Interface;
using CascaderItem = BootstrapBlazor.Components.CascaderItem;
using Microsoft.EntityFrameworkCore;

namespace BrabeTia.Service.Commons
{
    public class OptionService(IDbContextFactory<BrabeTiaContext> dbContextFactory) : IOptionService
    {
        /// <summary>
        /// The current culture's id, read on each call and used to pick rows of the page's
        /// language.
        /// </summary>
        static int Lcid => System.Globalization.CultureInfo.CurrentCulture.LCID;

        /// <summary>
        /// ToList runs inside, while the context is still open; the context is disposed when Read
        /// returns.
        /// </summary>
        List<T> Read<T>(Func<BrabeTiaContext, IQueryable<T>> query) where T : class
        {
            using var context = dbContextFactory.CreateDbContext();
            return query(context).AsNoTracking().ToList();
        }

        /// <summary>
        /// A new array each call, so callers may change it.
        /// </summary>
        public int[] GetPageCount() => new[] { 10, 25, 50, 100 };

        public Dictionary<string, string> GetHeaderSectionTags() => new() { ["Html"] = "HTML", ["Banner"] = "Banner" };

        public Dictionary<string, string> GetFooterSectionTags() => new() { ["Html"] = "HTML" };

        public Dictionary<string, string> GetSectionTags() => new()
        {
            ["Data"] = "HTML內容", ["Banner"] = "Banner", ["News"] = "最新消息", ["Topic"] = "主題文章", ["Product"] = "產品",
        };

        public Dictionary<string, string> GetContainerClasses() => new()
        {
            ["container"] = "固定寬度", ["container-fluid"] = "滿版",
        };

        /// <summary>
        /// Keys match the store codes saved in an order's C2CSelect; AuthedCenterBase looks up
        /// store labels here.
        /// </summary>
        public Dictionary<string, string> GetC2CSelect() => new()
        {
            ["UNIMARTC2C"] = "7-ELEVEN", ["FAMIC2C"] = "全家", ["HILIFEC2C"] = "萊爾富",
        };

        /// <summary>
        /// Codes run from -1 to 6.
        /// </summary>
        public Dictionary<int, string> GetOrderStatus() => new()
        {
            [-1] = "已取消", [0] = "未付款", [1] = "已付款", [2] = "已出貨", [3] = "已到貨", [4] = "已完成", [5] = "退貨申請", [6] = "已退貨",
        };

        /// <summary>
        /// The pay codes skip 3, so an order with PayType 3 gets no label.
        /// </summary>
        public Dictionary<int, string> GetPayType() => new()
        {
            [1] = "貨到付款", [2] = "信用卡", [4] = "ATM轉帳", [5] = "超商取貨付款", [6] = "LINE Pay",
        };

        public Dictionary<int, string> GetPickType() => new() { [1] = "超商取貨", [2] = "宅配" };

        public Dictionary<int, string> GetSchPicUp() => new() { [1] = "9~12時", [2] = "12~17時", [3] = "17~20時", [4] = "不限時" };

        /// <summary>
        /// ToDictionary throws if two rows share a CopyWritingKey.
        /// </summary>
        public Dictionary<int, string> GetCopyWrites()
            => Read(c => c.CopyWriting).ToDictionary(e => e.CopyWritingKey, e => e.CopyWritingName);

        public Dictionary<int, string> GetQandAReplyType() => new() { [0] = "未處理", [1] = "處理中", [2] = "已回覆" };

        public Dictionary<short, string> GetCouponTypes() => new()
        {
            [0] = "滿額折扣", [1] = "滿額打折", [3] = "AB區優惠", [4] = "指定價格N件組合價", [5] = "產品組合優惠",
            [6] = "分類任選N件組合價", [7] = "折價金額", [8] = "分類任選N件打折", [9] = "分類任選N件送滿額", [10] = "每滿額送購物金",
        };

        public Dictionary<int, string> GetProductDescType() => new() { [0] = "商品介紹", [1] = "商品規格", [2] = "注意事項" };

        /// <summary>
        /// Tag names from news tags and production-area tags in one list. Nulls are dropped and
        /// duplicates removed, so a name used in both appears once.
        /// </summary>
        public string[] GetKeyWords()
        {
            using var context = dbContextFactory.CreateDbContext();
            return context.NewsDataTag.Select(e => e.NewsDataTagName)
                .Concat(context.ProductionAreaDataTag.Select(e => e.ProductionAreaTagName))
                .Where(e => e != null).Distinct().ToArray();
        }

        /// <summary>
        /// Only the current culture's banners; the header and footer lookups below filter the same
        /// way.
        /// </summary>
        public List<Banners> GetBanners() => Read(c => c.Banners.Where(e => e.LCID == Lcid));

        public List<BodyTemplate> GetBodyTemplates() => Read(c => c.BodyTemplate);

        public List<Header> GetHeaders() => Read(c => c.Header.Where(e => e.LCID == Lcid));

        public List<Footer> GetFooters() => Read(c => c.Footer.Where(e => e.LCID == Lcid));

        public List<JsOnInit> GetJsOnInits() => Read(c => c.JsOnInit);

        public List<EpaperTemplate> GetEpaperTemplates() => Read(c => c.EpaperTemplate);

        /// <summary>
        /// Every zone, ordered by SortBy.
        /// </summary>
        public List<Zone> GetZones() => Read(c => c.Zone.OrderBy(e => e.SortBy));

        public List<Zone> GetZonesByCity(int cityKey) => Read(c => c.Zone.Where(e => e.CityKey == cityKey).OrderBy(e => e.SortBy));

        public List<City> GetCities() => Read(c => c.City.OrderBy(e => e.SortBy));

        /// <summary>
        /// Text and Value are both the city name, so a selection stores the name, not a key.
        /// </summary>
        public List<ViewSelectListItem> GetCity()
            => GetCities().Select(e => new ViewSelectListItem { Text = e.CityName, Value = e.CityName }).ToList();

        /// <summary>
        /// Value "1" goes with 男 and "0" with 女.
        /// </summary>
        public List<ViewSelectListItem> GetGender() => new()
        {
            new ViewSelectListItem { Text = "男", Value = "1" }, new ViewSelectListItem { Text = "女", Value = "0" },
        };

        public List<MemberGroup> GetMemberGroups() => Read(c => c.MemberGroup);

        public List<InvestorsClass> GetInvestorsClasses(Guid? parentId, int lcid)
            => Read(c => c.InvestorsClass.Where(e => e.LCID == lcid).OrderBy(e => e.SortBy));

        /// <summary>
        /// A null parentId returns classes at every level; otherwise only the direct children of
        /// that parent.
        /// </summary>
        public List<ProductClass> GetProductClasses(Guid? parentId, int lcid)
            => Read(c => c.ProductClass.Where(e => e.LCID == lcid && (parentId == null || e.ParaentId == parentId)).OrderBy(e => e.SortBy));

        public List<ProductionAreaClass> GetProductionAreaClasses(Guid? parentId, int lcid)
            => Read(c => c.ProductionAreaClass.Where(e => e.LCID == lcid).OrderBy(e => e.SortBy));

        public List<NewsTag> GetNewsTags(int dataType, int lcid)
            => Read(c => c.NewsTag.Where(e => e.DataType == dataType && e.LCID == lcid).OrderBy(e => e.SortBy));

        /// <summary>
        /// The categories of one kind as a tree for a cascader, valued by NewsTagKey.
        /// </summary>
        public List<CascaderItem> GetNewsTagOptions(int dataType, bool withRoot = false, bool onlyActive = false, int lcid = 0)
        {
            // lcid 0 means any culture; onlyActive false keeps inactive tags.
            var tags = Read(c => c.NewsTag.Where(e => e.DataType == dataType && (lcid == 0 || e.LCID == lcid) && (!onlyActive || e.IsActive))
                .OrderBy(e => e.SortBy));
            // Roots are tags whose parent is null or Guid.Empty, and each item gathers its
            // children recursively. For example, tags A (no parent) and B (parent A) give one item
            // A holding B. A tag whose parent is not in the list never appears.
            List<CascaderItem> Children(Guid? parent) => tags
                .Where(e => parent == null ? e.ParaentId == null || e.ParaentId == Guid.Empty : e.ParaentId == parent)
                .Select(e =>
                {
                    var item = new CascaderItem(e.NewsTagKey.ToString(), e.NewsTagName);
                    foreach (var child in Children(e.NewsTagId)) item.AddItem(child);
                    return item;
                }).ToList();
            var items = Children(null);
            // The all option has value "0" and is put first.
            if (withRoot)
                items.Insert(0, new CascaderItem("0", "全部"));
            return items;
        }

        /// <summary>
        /// The product classes of the current culture as a tree for a cascader, valued by key.
        /// </summary>
        public List<CascaderItem> GetProductClassOptions()
        {
            // A null parentId loads classes of every level, so the whole tree can be built from
            // this one list.
            var classes = GetProductClasses(null, Lcid);
            // Same recursion as in GetNewsTagOptions, valued by ProductClassKey and linked by
            // ProductClassId.
            List<CascaderItem> Children(Guid? parent) => classes
                .Where(e => parent == null ? e.ParaentId == null || e.ParaentId == Guid.Empty : e.ParaentId == parent)
                .Select(e =>
                {
                    var item = new CascaderItem(e.ProductClassKey.ToString(), e.ProductClassName);
                    foreach (var child in Children(e.ProductClassId)) item.AddItem(child);
                    return item;
                }).ToList();
            return Children(null);
        }
    }
}
