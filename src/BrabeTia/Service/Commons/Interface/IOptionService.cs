/*
 * Declares the lookups behind the site's select boxes and trees, implemented by OptionService.
 * They fall into three kinds: fixed code-to-label maps, lists read from the database, and cascader
 * trees built from those lists.
 */
using BrabeTia.Models.Core;
using BrabeTia.Models.EPaper;
using BrabeTia.Models.Products;
using BrabeTia.Models.ProductionArea;
using BrabeTia.Models.ViewModel;
using BrabeTia.Models.WebSites;
using CascaderItem = BootstrapBlazor.Components.CascaderItem;

namespace BrabeTia.Service.Commons.Interface
{
    /// <summary>
    /// The choices offered by the site's select boxes.
    /// </summary>
    public interface IOptionService
    {
        /// <summary>
        /// Rows-per-page choices for pagers.
        /// </summary>
        int[] GetPageCount();
        Dictionary<string, string> GetHeaderSectionTags();
        Dictionary<string, string> GetFooterSectionTags();
        Dictionary<string, string> GetSectionTags();
        Dictionary<string, string> GetContainerClasses();
        /// <summary>
        /// Keyed by the store code kept in an order's C2CSelect.
        /// </summary>
        Dictionary<string, string> GetC2CSelect();
        /// <summary>
        /// Keyed by the numeric StatusCode stored on orders.
        /// </summary>
        Dictionary<int, string> GetOrderStatus();
        /// <summary>
        /// Keyed by an order's PayType.
        /// </summary>
        Dictionary<int, string> GetPayType();
        Dictionary<int, string> GetPickType();
        Dictionary<int, string> GetSchPicUp();
        Dictionary<int, string> GetCopyWrites();
        Dictionary<int, string> GetQandAReplyType();
        /// <summary>
        /// Keyed by short, not int, matching the coupon type's storage.
        /// </summary>
        Dictionary<short, string> GetCouponTypes();
        Dictionary<int, string> GetProductDescType();
        string[] GetKeyWords();
        List<Banners> GetBanners();
        List<BodyTemplate> GetBodyTemplates();
        List<Header> GetHeaders();
        List<Footer> GetFooters();
        List<JsOnInit> GetJsOnInits();
        List<EpaperTemplate> GetEpaperTemplates();
        List<Zone> GetZones();
        /// <summary>
        /// Zones of a single city, selected by CityKey.
        /// </summary>
        List<Zone> GetZonesByCity(int cityKey);
        List<City> GetCities();
        /// <summary>
        /// Select-list items for cities.
        /// </summary>
        List<ViewSelectListItem> GetCity();
        List<ViewSelectListItem> GetGender();
        List<MemberGroup> GetMemberGroups();
        /// <summary>
        /// Both arguments are passed through, but each implementation decides how it filters by
        /// them.
        /// </summary>
        List<InvestorsClass> GetInvestorsClasses(Guid? parentId, int lcid);
        List<ProductClass> GetProductClasses(Guid? parentId, int lcid);
        List<ProductionAreaClass> GetProductionAreaClasses(Guid? parentId, int lcid);
        List<NewsTag> GetNewsTags(int dataType, int lcid);
        /// <summary>
        /// withRoot adds an all-entries option, onlyActive drops inactive tags, and lcid narrows
        /// the culture.
        /// </summary>
        List<CascaderItem> GetNewsTagOptions(int dataType, bool withRoot = false, bool onlyActive = false, int lcid = 0);
        /// <summary>
        /// Takes no culture argument; the implementation uses the current culture.
        /// </summary>
        List<CascaderItem> GetProductClassOptions();
    }
}
