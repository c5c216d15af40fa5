/*
 * Gathers the services that derived Blazor pages use as injected properties: database access,
 * settings, users, orders, payments, invoices, gift vouchers, images, banners, dialogs, JS interop
 * and navigation. It also holds two pieces of shared page state. The framework fills each [Inject]
 * property after constructing the component and before its lifecycle methods run, so derived
 * classes must not read them in a constructor.
 */
using BrabeTia.Context;
using BrabeTia.Models.ViewModel;
using BrabeTia.Service.Commons;
using BrabeTia.Service.Commons.Interface;
using BrabeTia.Service.Core;
using BrabeTia.Service.ECPay;
using BrabeTia.Service.GiftVoucher;
using BrabeTia.Service.Line;
using BrabeTia.Service.Orders.InterFaces;
using BrabeTia.Service.WebSites;
using BrabeTia.Service.WebSites.InterFaces;
using BrabeTia.Shares;
using Hangfire;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Identity;
using Microsoft.AspNetCore.Localization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.ViewFeatures;
using Microsoft.AspNetCore.Razor.TagHelpers;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Caching.Memory;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Primitives;
using Microsoft.JSInterop;
using MudBlazor;
using MudBlazor.Services;
using Newtonsoft.Json;
using SkiaSharp;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Security.Cryptography.X509Certificates;
using System.Threading.Tasks;
using System.Web;
using FluentEcpay;
using BootstrapBlazor.Components;
using Microsoft.AspNetCore.Components;
using BrabeTia.Service.Orders;
using System.Net.NetworkInformation;
using System.Drawing.Drawing2D;
using System.Text.Encodings.Web;
using static BootstrapBlazor.Components.Tab;
using System.Resources;

namespace BrabeTia.Public.Apps
{
    /// <summary>
    /// Declares no lifecycle overrides. Derived pages add their own and reach the injected members
    /// below through inheritance.
    /// </summary>
    public class BaseComponent : ComponentBase
    {
        #region 注入
        [Inject]
        public CommonService _commonService { get; set; }

        /// <summary>
        /// One context instance from the container is reused by every query this component makes
        /// through it. Use the factory below when separate work needs its own context.
        /// </summary>
        [Inject]
        public BrabeTiaContext _context { get; set; }

        /// <summary>
        /// Each CreateDbContext call returns a new context that the caller owns and should dispose.
        /// </summary>
        [Inject]
        public IDbContextFactory<BrabeTiaContext> _dbContextFactory { get; set; }

        /// <summary>
        /// The raw options let a page build its own BrabeTiaContext outside the factory; a context
        /// built this way must be disposed by whoever creates it.
        /// </summary>
        [Inject]
        public DbContextOptions<BrabeTiaContext> _dbOptions { get; set; }

        [Inject]
        public IDialogService _dialogService { get; set; }

        [Inject]
        public IHtmlService _htmlService { get; set; }

        /// <summary>
        /// Clients created from the factory reuse pooled handlers, so a page can create one per
        /// request instead of keeping its own.
        /// </summary>
        [Inject]
        public IHttpClientFactory _httpClientFactory { get; set; }

        [Inject]
        public ImageService _imageService { get; set; }

        [Inject]
        public IBannerService _bannerService { get; set; }

        [Inject]
        public IJSRuntime _jSRuntime { get; set; }

        [Inject]
        public NavigationManager _navigation { get; set; }

        [Inject]
        public IOptionService _optionsService { get; set; }

        [Inject]
        public SettingService _settingService { get; set; }

        [Inject]
        public UserService _userService { get; set; }

        [Inject]
        public IWebHostEnvironment _webHostEnvironment { get; set; }

        [Inject]
        public InvoiceService _invoiceService { get; set; }

        [Inject]
        public IOrderInfoService _orderInfoService { get; set; }

        [Inject]
        public LinePayService _linePayService { get; set; }

        [Inject]
        public CopyCultureService _copyCultureService { get; set; }

        [Inject]
        public GiftVoucherService _giftVoucherService { get; set; }

        [Inject]
        public CreditCardService _creditCardService { get; set; }

        /// <summary>
        /// Starts as an empty instance so derived pages can bind to it without null checks.
        /// </summary>
        protected ViewSearchBar searchBar { get; set; } = new ViewSearchBar();

        /// <summary>
        /// Starts empty. A derived page fills it with cascader options.
        /// </summary>
        protected List<CascaderItem> Items { get; set; } = new List<CascaderItem>();


        #endregion
    }
}
