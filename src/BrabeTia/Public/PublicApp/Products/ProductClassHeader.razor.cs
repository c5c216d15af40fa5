/*
 * Builds the HTML string that a product class header shows, again on each parameter update. The
 * section tag of the product class picks the source: a banner fetched by id and wrapped in the
 * site template's start and end markup, or the class's own stored content string.
 */
using BrabeTia.Common;
using BrabeTia.Context;
using BrabeTia.Models.Products;
using BrabeTia.Models.ViewModel;
using BrabeTia.Service.WebSites;
using BrabeTia.Service.WebSites.InterFaces;
using Microsoft.AspNetCore.Components;
using Microsoft.JSInterop;

namespace BrabeTia.Public.PublicApp.Products
{
    public partial class ProductClassHeader
    {

       [Parameter]
        public ProductClass productClass { get; set; } = new ProductClass();
        [Inject]
        private IHtmlService _htmlService { get; set; }
        [Inject]
        private BrabeTiaContext _context { get; set; }
        [Inject]
        private IBannerService _bannerService { get; set; }
        protected string HtmlString { get; set; } = "";

        protected override void OnParametersSet()
        {
            var _dataPack = _htmlService.GetWebPack();
            var _rule = productClass.SectionTag;
            // Any other tag leaves HtmlString as it was, which is empty until a matching tag has
            // been seen.
            switch (_rule)
            {
                case "Banner":
                    // BannerId.Value needs a banner id whenever the tag is "Banner"; a null id
                    // throws InvalidOperationException.
                    this.HtmlString = _dataPack.bannertemp.BannerStart + _bannerService.GetBanner(productClass.BannerId.Value) 
                                        + _dataPack.bannertemp.BannerEnd;
                    break;
                case "Data":
                    this.HtmlString = productClass.ProductClassContentString;
                    break;
                default:
                    break;
            }
            base.OnParametersSet();
        }
    }
}
