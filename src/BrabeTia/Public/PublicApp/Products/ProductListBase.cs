/*
 * Backs a product category listing page. On each parameter change it reloads the active
 * categories, finds the current one and its parent for breadcrumbs, calls GetData and copies the
 * category's SEO and Open Graph values into inherited fields. Paging, page size, sort order and
 * list layout live in a single local storage entry under ProductPageKey, tagged with the category
 * key and tag name. The first render after each parameter change restores that entry only when
 * those tags match, and removes it otherwise. Setting PageRow or SortType through their setters
 * writes that entry and reloads data as a side effect.
 */
namespace BrabeTia.Public.PublicApp.Products
{
    using BrabeTia;
    using BrabeTia.Common;
    using BrabeTia.Context;
    using BrabeTia.Models.Core;
    using BrabeTia.Models.Products;
    using BrabeTia.Models.ViewModel;
    using BrabeTia.Models.WebSites;
    using Blazored.LocalStorage;
    using Microsoft.AspNetCore.Components;
    using Microsoft.EntityFrameworkCore;
    using Microsoft.JSInterop;
    using Serilog;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Net;
    using System.Threading.Tasks;

    public partial class ProductListBase : PublicBase
    {
        /// <summary>
        /// Route value that picks the category. A value of 0 or less selects the category whose id
        /// is Constants.預設產品分類 instead.
        /// </summary>
        [Parameter]
        public int ProductClassKey { get; set; }
        /// <summary>
        /// Used as the last breadcrumb's name and in its link. It is also stored with the page
        /// state, so saved paging applies only to the same tag.
        /// </summary>
        [Parameter]
        public string tagname { get; set; } = "";
        protected ProductClass productClass { get; set; } = new ProductClass();
        /// <summary>
        /// Parent of productClass. It is reset to null for each positive key and stays null when
        /// the category has no ParaentId or the parent is not in the active list.
        /// </summary>
        protected ProductClass pproductClass;
        protected List<ProductClass> productClasses { get; set; } = new List<ProductClass>();
        /// <summary>
        /// Backing field for SortType. Assigning it directly changes the order without touching
        /// storage or reloading.
        /// </summary>
        protected int _SortType { get; set; } = 1;
        /// <summary>
        /// The setter starts ChangeSortType without awaiting it, so the setter returns before
        /// storage is written and before GetData runs.
        /// </summary>
        protected int SortType
        {
            get { return _SortType; }
            set
            {
                _SortType = value;
                ChangeSortType(value);
            }
        }

        protected List<BrabeTia.Models.Products.Product> data { get; set; } = new List<BrabeTia.Models.Products.Product>();
        protected BrabeTia.Models.Core.AppSetting setting { get; set; } = new BrabeTia.Models.Core.AppSetting();
        protected string SearchString { get; set; } = "";
        protected int RowCount;
        /// <summary>
        /// Page number starting at 1. It is reset to 1 on each parameter change and restored from
        /// storage on first render.
        /// </summary>
        protected int PageIndex = 1;

        /// <summary>
        /// Backing field for PageRow: 8 rows per page until a stored value is restored.
        /// </summary>
        protected int _PageRow = 8;
        /// <summary>
        /// As with SortType, setting this saves the value and reloads data in the background.
        /// ChangePageRow also scrolls back to the top.
        /// </summary>
        protected int PageRow
        {
            get { return _PageRow; }
            set
            {
                _PageRow = value;
                ChangePageRow(value);
            }
        }
        protected int PageCount;

        protected int PagePerTime { get; set; } = 5;
        protected Dictionary<int, int> Pagers { get; set; } = new Dictionary<int, int>();
        protected int ListType { get; set; } 

        protected List<ViewBreadcrumb> BreadCrumbList { get; set; } = new List<ViewBreadcrumb>();
        /// <summary>
        /// Set again on every parameter change so OnAfterRenderAsync redoes its one-time work after
        /// moving between categories, since firstRender is true only once per component instance.
        /// </summary>
        protected bool isFirstRender = true;

        protected override void OnInitialized()
        {
            setting = _settingService.GetSetting();
        }

        protected override async Task OnParametersSetAsync()
        {
            isFirstRender = true;
            BreadCrumbList.Clear();
            await base.OnParametersSetAsync();
            Pagers.Clear();
            PageIndex = 1;
            ListType = 0;
            // The current category and its parent are both looked up in this active-only list, so
            // an inactive parent gives no parent breadcrumb.
            productClasses = _context.ProductClass.Where(e => e.IsActive).OrderBy(e => e.SortBy).ToList();
            if (ProductClassKey > 0)
            {
                pproductClass = null;
                productClass = productClasses.Where(e => e.ProductClassKey == ProductClassKey).FirstOrDefault() ?? new ProductClass();
                // When ProductClassKey matches no active category, an empty category is used here.
                if (productClass.ParaentId.HasValue)
                {
                    pproductClass = productClasses.Where(e => e.ProductClassId == productClass.ParaentId).FirstOrDefault();
                }
                if (pproductClass != null)
                {
                    BreadCrumbList.Add(new ViewBreadcrumb()
                    {
                        Name = pproductClass.ProductClassName,
                        Url = $"/public/products/{pproductClass.ProductClassKey}/{WebUtility.UrlEncode(pproductClass.ProductClassName)}"
                    });
                }
                // The current crumb uses tagname, not the category's name. For key 12 and tag
                // "Bath Tools" the link is /public/products/12/Bath+Tools, because
                // WebUtility.UrlEncode turns spaces into '+'.
                BreadCrumbList.Add(new ViewBreadcrumb()
                {
                    Name = tagname,
                    Url = $"/public/products/{ProductClassKey}/{WebUtility.UrlEncode(tagname)}"
                });
            }
            else
            {
                productClass = _context.ProductClass.Where(e => e.ProductClassId == Constants.預設產品分類).FirstOrDefault();
            }
            // Runs before the meta tags are set, because the image fallback below reads data as
            // GetData left it.
            GetData();

            // Each SEO field overwrites the inherited value only when the category has a non-empty
            // one. Otherwise the earlier value stays, except OGTITLE, which falls back to the
            // site's systemname.
            if (!string.IsNullOrEmpty(productClass.ProductClassMetaKeyWord))
            {
                Keywords = productClass.ProductClassMetaKeyWord;
            }
            if (!string.IsNullOrEmpty(productClass.ProductClassMetaDesc))
            {
                Meta = productClass.ProductClassMetaDesc;
            }

            if (!string.IsNullOrEmpty(productClass.ProductClassMetaOGTitle))
            {
                OGTITLE = productClass.ProductClassMetaOGTitle;
            }
            else
            {
                OGTITLE = _settingService.GetSetting().systemname;
            }

            if (!string.IsNullOrEmpty(productClass.ProductClassMetaOGDesc))
            {
                OGDESC = productClass.ProductClassMetaOGDesc;
            }
            if (!string.IsNullOrEmpty(productClass.ProductClassMetaOGUrl))
            {
                OGURL = productClass.ProductClassMetaOGUrl;
            }
            if (!string.IsNullOrEmpty(productClass.ProductClassMetaOGType))
            {
                OGTYPE = productClass.ProductClassMetaOGType;
            }

            if (!string.IsNullOrEmpty(productClass.ProductClassMetaOGimage))
            {
                OGIMG = productClass.ProductClassMetaOGimage;
            }
            else if (data.Count() > 0)
            {
                // Builds an absolute image URL from the current page's scheme and authority (host
                // plus any non-default port) followed by LoadPath, taken from the main image of
                // the first product in data.
                Uri uri = new Uri(_navigation.Uri);
                ResourceImagesFiles imagesFile = data.Select(e => e.Images).First().Where(e => e.IsMain).FirstOrDefault();
                if (imagesFile != null)
                {
                    OGIMG = uri.Scheme + "://" + uri.Authority + imagesFile.LoadPath;
                }

            }



        }
        /// <summary>
        /// The sort, page-size and list-type handlers each read the stored state, change one field
        /// and write it back, so the other saved fields survive.
        /// </summary>
        protected async void ChangeSortType(int ToSortType)
        {
            var _ProductPage = await GetProductPage();
            _ProductPage.SortType = ToSortType;
            await SetProductPage(_ProductPage);
            GetData();
        }
        protected async void ChangePageRow(int value)
        {
            var _ProductPage = await GetProductPage();
            _ProductPage.PageRow = value;
            await SetProductPage(_ProductPage);
            GetData();
            await _jSRuntime.InvokeVoidAsync("backToTop");
        }
        /// <summary>
        /// Only stores the layout choice. Unlike the sort and page-size handlers, it does not call
        /// GetData.
        /// </summary>
        protected async void ChangeListType(int ToListType)
        {
            ListType = ToListType;
            var _ProductPage = await GetProductPage();
            _ProductPage.ListType = ListType;
            await SetProductPage(_ProductPage);
        }
        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            try
            {
                // Uses the field rather than firstRender so this block runs once after each
                // parameter change.
                if (isFirstRender)
                {
                    isFirstRender = false;
                    // The first JsOnInit row names a JavaScript function, which is called with no
                    // arguments when a name is set.
                    JsOnInit jsOnInit = _context.JsOnInit.FirstOrDefault();
                    if (jsOnInit != null)
                    {
                        if (!string.IsNullOrEmpty(jsOnInit.JsOnInitName))
                        {
                            var obj = await JSRuntime.InvokeAsync<string>(jsOnInit.JsOnInitName);
                        }
                        else
                        {
                            try
                            {
                                await JSRuntime.InvokeAsync<string>(jsOnInit.JsOnInitName);
                            }
                            catch (JSException ex)
                            {
                                Log.Logger.Error(ex, "");
                            }
                        }
                    }
                    await Task.Delay(1);

                    var _ProductPage = await GetProductPage();
                    // State is restored only if it was saved for this same category key and tag.
                    // PageIndex is set first, so the reloads started by the PageRow and SortType
                    // setters fetch the restored page.
                    if (_ProductPage.ProductClassKey == ProductClassKey && _ProductPage.TagName == tagname)
                    {
                        PageIndex = _ProductPage.Page;
                        ListType = _ProductPage.ListType;
                        PageRow = _ProductPage.PageRow;
                        SortType = _ProductPage.SortType;
                    }
                    else
                    {
                        // State saved for another category is dropped, so later reads start fresh
                        // from the current values.
                        await _localStorage.RemoveItemAsync(ProductPageKey);
                    }
                    await _jSRuntime.InvokeVoidAsync("fbq", "track", "PageView");

                }
            }
            catch (Exception ex)
            {
                Log.Logger.Error(ex, "");
            }
        }
        /// <summary>
        /// One local storage key holds the state for every category. The tags stored with it tell
        /// which listing it belongs to.
        /// </summary>
        protected string ProductPageKey = "page";

        /// <summary>
        /// Type 1 goes back one page and stops at 1. Type 2 goes forward and stops at PageCount.
        /// Any other type jumps to TargetPage as given. With PageCount 5, type 2 from page 4 gives
        /// 5 (4+1 &gt;= 5), and from page 3 it gives 4.
        /// </summary>
        protected async void PageIndexChange(int type, int TargetPage = 0)
        {
            switch (type)
            {
                case 1:
                    if (PageIndex == 1)
                    {
                        PageIndex = 1;
                    }
                    else
                    {
                        PageIndex--;
                    }
                    break;
                case 2:
                    if (PageIndex + 1 >= PageCount)
                    {
                        PageIndex = PageCount;
                    }
                    else
                    {
                        PageIndex++;
                    }
                    break;
                default:
                    PageIndex = TargetPage;
                    break;
            }
            // The new page is saved before reloading, so a later first render of the same category
            // returns to it.
            var _ProductPage = await GetProductPage();
            _ProductPage.Page = PageIndex;
            await SetProductPage(_ProductPage);
            GetData();
            await _jSRuntime.InvokeVoidAsync("backToTop");
        }

        /// <summary>
        /// Always returns a page state. When nothing is stored or reading fails, it returns a new
        /// one tagged with the current category and tag; a new stored one also takes the current
        /// page size and order.
        /// </summary>
        protected async Task<ProductPage> GetProductPage()
        {
            ProductPage productPage = new ProductPage();
            try
            {
                productPage = await _localStorage.GetItemAsync<ProductPage>(ProductPageKey);
                if (productPage == null)
                {
                    productPage = new ProductPage();
                    productPage.TagName = tagname;
                    productPage.ProductClassKey = ProductClassKey;
                    productPage.PageRow = PageRow;
                    productPage.SortType = SortType;
                }
            }
            catch (Exception ex)
            {
                // If reading fails, productPage is still the instance from the first line. It gets
                // the current key and tag but keeps ProductPage's own defaults for size and order.
                Log.Error(ex, "");
                productPage.TagName = tagname;
                productPage.ProductClassKey = ProductClassKey;
            }
            return productPage;
        }

        protected async Task SetProductPage(ProductPage productPage)
        {
            try
            {
                // Tags are rewritten on every save so the check in OnAfterRenderAsync matches for
                // this category. Failures are only logged.
                productPage.ProductClassKey = ProductClassKey;
                productPage.TagName = tagname;
                await _localStorage.SetItemAsync<ProductPage>(ProductPageKey, productPage);
            }
            catch (Exception ex)
            {
                Log.Error(ex, "");
            }

        }
    }
}
