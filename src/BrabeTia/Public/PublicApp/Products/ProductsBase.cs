/*
 * Backs a single product's detail page. Each parameter change calls SetData and sends visitors of
 * inactive products to the index page with a full reload. It then derives the share URL, the main
 * image, the page title and the meta and Open Graph tags from productSeo, falling back to the
 * product and the site settings. The first render after each parameter change runs the configured
 * JavaScript init functions and reports PageView and ViewContent events through fbq. It also
 * counts one view in ClickedReacord for the product, form type and day.
 */
namespace BrabeTia.Public.PublicApp.Products
{
    using BrabeTia;
    using BrabeTia.Common;
    using BrabeTia.Context;
    using BrabeTia.Models.Core;
    using BrabeTia.Models.FBPixel;
    using BrabeTia.Models.Products;
    using BrabeTia.Models.ViewModel;
    using BrabeTia.Models.WebSites;
    using Blazored.LocalStorage;
    using Blazored.SessionStorage;
    using Microsoft.AspNetCore.Components;
    using Microsoft.EntityFrameworkCore;
    using Microsoft.Extensions.DependencyInjection;
    using Microsoft.JSInterop;
    using Newtonsoft.Json;
    using Serilog;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading.Tasks;
    using System.Linq.Expressions;

    public partial class ProductsBase : PublicBase
    {
        [Parameter]
        public string tagname { get; set; } = "";
        [Parameter]
        public int ProductKey { get; set; }
        [Parameter]
        public int ProductDetailKey { get; set; }
        [Parameter]
        public int Group { get; set; }
        protected ProductClass productClass { get; set; }
        protected string HeaderContent = "";
        protected string FooterContent = "";
        protected BrabeTia.Models.Products.Product data { get; set; } = new BrabeTia.Models.Products.Product();
        protected List<BrabeTia.Models.Products.Product> relatedata { get; set; } = new List<BrabeTia.Models.Products.Product>();

        protected List<BrabeTia.Models.Products.Spec> Specs { get; set; } = new List<BrabeTia.Models.Products.Spec>();
        protected List<BrabeTia.Models.Products.ProducePriceSpecExt> ProducePriceSpecExts { get; set; } = new List<BrabeTia.Models.Products.ProducePriceSpecExt>();

        protected ProductClass pproductClass { get; set; }
        protected ProductSeo productSeo { get; set; } = new ProductSeo();

        protected string MainImagPath { get; set; } = "";
        protected string Url { get; set; } = "";
        protected List<ViewBreadcrumb> BreadCrumbList { get; set; } = new List<ViewBreadcrumb>();
        protected bool isFirstRender = true;

        protected override void OnInitialized()
        {
            // Re-renders whenever _productImageState reports a change, so image changes made
            // elsewhere show on this page.
            _productImageState.OnChange += () => { StateHasChanged(); };
        }

        protected override async Task OnParametersSetAsync()
        {
            isFirstRender = true;
            BreadCrumbList.Clear();
            // Everything below reads data after SetData has run.
            SetData();
            if (!data.IsActive)
            {
                // NavigateTo does not end this method, so the rest still runs for the inactive
                // product. Passing true forces a full page load.
                _navigation.NavigateTo("/public/index", true);
            }
            // domain is joined with no separator, so it needs a trailing '/'. CleanProductName
            // forms the last path segment.
            Url = _settingService.GetSetting().domain + $"public/product/{data.ProductKey}/{data.CleanProductName}";
            await Task.Run(() =>
            {
            });
            // Cleared on every parameter change so each product shown gets its own main image.
            MainImagPath = "";
            if (string.IsNullOrEmpty(MainImagPath))
            {
                // Only a main image with ImageType 1 becomes MainImagPath; if there is none, it
                // stays empty. The Open Graph fallback below takes any main image regardless of
                // type.
                ResourceImagesFiles imagesFile = data.Images.Where(e => e.IsMain && e.ImageType == 1).FirstOrDefault();
                if (imagesFile != null)
                {
                    MainImagPath = imagesFile.LoadPath;
                }
            }
            // Title starts from the site name each time. A meta title is put in front with a
            // space, so "Towel" and "Shop" give "Towel Shop".
            Title = _settingService.GetSetting().systemname;
            if (productSeo == null)
            {
                productSeo = new ProductSeo();
            }
            if (!string.IsNullOrEmpty(productSeo.ProductMetaTitle))
            {
                Title = productSeo.ProductMetaTitle + " " + _settingService.GetSetting().systemname;
            }
            if (!string.IsNullOrEmpty(productSeo.ProductMetaDesc))
            {
                Meta = productSeo.ProductMetaDesc;
            }
            if (!string.IsNullOrEmpty(productSeo.ProductMetaKeyWord))
            {
                Keywords = productSeo.ProductMetaKeyWord;
            }
            if (!string.IsNullOrEmpty(productSeo.ProductMetaOGType))
            {
                OGTYPE = productSeo.ProductMetaOGType;
            }
            if (!string.IsNullOrEmpty(productSeo.ProductMetaOGUrl))
            {
                OGURL = productSeo.ProductMetaOGUrl;
            }
            else
            {
                // The fallback share URL uses only the product key, without the name segment that
                // Url has.
                OGURL = _settingService.GetSetting().domain + $"public/product/{data.ProductKey}";
            }
            if (!string.IsNullOrEmpty(productSeo.ProductMetaOGTitle))
            {
                OGTITLE = productSeo.ProductMetaOGTitle;
            }
            else
            {
                // These fallbacks reuse the Title and Meta values settled above, so this order
                // matters.
                OGTITLE = Title;
            }
            if (!string.IsNullOrEmpty(productSeo.ProductMetaOGDesc))
            {
                OGDESC = productSeo.ProductMetaOGDesc;
            }
            else
            {
                OGDESC = Meta;
            }

            if (!string.IsNullOrEmpty(productSeo.ProductMetaOGimage))
            {
                OGIMG = productSeo.ProductMetaOGimage;
            }
            else
            {
                Uri uri = new Uri(_navigation.Uri);
                // With no main image the null path concatenates as empty, leaving just the scheme
                // and authority.
                OGIMG = uri.Scheme + "://" + uri.Authority + data.Images.Where(e => e.IsMain).Select(e => e.LoadPath).FirstOrDefault();
            }
        }

        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            try
            {
                // Runs once after each parameter change, because isFirstRender is reset there.
                if (isFirstRender)
                {
                    isFirstRender = false;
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
                            catch (Exception ex)
                            {
                                Log.Logger.Error(ex, "");
                            }
                        }
                    }
                    // Calls the page's init function on every pass, in addition to any configured
                    // JsOnInit function.
                    await JSRuntime.InvokeVoidAsync("init");
                    await Task.Delay(1);
                    await _jSRuntime.InvokeVoidAsync("fbq", "track", "PageView");
                    // The product number is the only content id, and the content type is product.
                    ViewContent viewContent = new ViewContent();
                    viewContent.content_ids.Add(data.ProductNo);
                    viewContent.content_type = "product";
                    await _jSRuntime.InvokeVoidAsync("fbq", "track", "ViewContent", viewContent);

                    // Click counting uses its own short-lived context from the factory, disposed
                    // when the block ends.
                    using (BrabeTiaContext context = _dbContextFactory.CreateDbContext())
                    {
                        // Views with a non-zero Group count under FormType 1 and the rest under 0,
                        // so the two kinds keep separate rows.
                        int _FormType = 0;
                        if (Group != 0)
                        {
                            _FormType = 1;
                        }
                        // There is one row per item, form type and calendar day on the server's
                        // local clock. An existing row is incremented in the database with a
                        // single UPDATE instead of loading the entity; otherwise a new row starts
                        // at 1.
                        if (context.ClickedReacord.Where(e => e.ItemKey == ProductKey && e.FormType == _FormType && e.Year == DateTime.Now.Year && e.Month == DateTime.Now.Month && e.Day == DateTime.Now.Day).FirstOrDefault() != null)
                        {
                            await context.Database.ExecuteSqlInterpolatedAsync($"update ClickedReacord set ClickTimes = ClickTimes+1 where ItemKey= {ProductKey} and FormType = {_FormType} and Year = {DateTime.Now.Year} and Month = {DateTime.Now.Month} and Day = {DateTime.Now.Day}");
                        }
                        else
                        {
                            context.ClickedReacord.Add(new ClickedReacord()
                            {
                                ItemKey = ProductKey,
                                Year = DateTime.Now.Year,
                                Month = DateTime.Now.Month,
                                Day = DateTime.Now.Day,
                                ClickTimes = 1,
                                FormType = _FormType,
                            });
                            context.SaveChanges();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure in the JavaScript calls or in click counting is logged and
                // swallowed, so rendering continues.
                Log.Logger.Error(ex, "");
            }
        }
    }
}
