/*
 * Serves as the common base for the public site's Razor components, giving each one its injected
 * services and the page metadata fields. Derived pages read data through the shared injected
 * context or through short-lived contexts from the factory or the options. They call the site
 * services for menus, HTML and settings, and use the JavaScript runtime for scripts after
 * rendering. Pages fill Title, Meta, Keywords and the Open Graph values while loading.
 */
using BrabeTia.Common;
using BrabeTia.Context;
using BrabeTia.Models.ViewModel;
using BrabeTia.Models.WebSites;
using BrabeTia.Service.Commons;
using BrabeTia.Service.Core;
using BrabeTia.Service.Orders;
using BrabeTia.Service.Orders.InterFaces;
using BrabeTia.Service.WebSites;
using BrabeTia.Service.WebSites.InterFaces;
using Blazored.LocalStorage;
using Blazored.SessionStorage;
using Blazored.Toast.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.EntityFrameworkCore;
using Microsoft.JSInterop;
using MudBlazor;
using System.Security.Claims;
using System.Text.Encodings.Web;
using System.Windows;

namespace BrabeTia.Public.PublicApp
{
    public class PublicBase : ComponentBase
    {
        [Inject]
        public IBannerService _bannerService { get; set; }

        [Inject]
        public ICartService _cartState { get; set; }

        /// <summary>
        /// Injected once per component and reused across its renders, so queries made on it in
        /// render callbacks share its tracked state.
        /// </summary>
        [Inject]
        public BrabeTiaContext _context { get; set; }

        /// <summary>
        /// Yields a separate context on each call; the caller owns it and must dispose it, as
        /// NewsBase does with using.
        /// </summary>
        [Inject]
        public IDbContextFactory<BrabeTiaContext> _dbContextFactory { get; set; }

        /// <summary>
        /// Lets derived components construct BrabeTiaContext directly, as PagesBase does.
        /// </summary>
        [Inject]
        public DbContextOptions<BrabeTiaContext> _dbOptions { get; set; }

        [Inject]
        public IDialogService _dialogService { get; set; }
               
        [Inject]
        public IHtmlService _htmlService { get; set; }

        [Inject]
        public ImageService _imageService { get; set; }

        [Inject]
        public ILocalStorageService _localStorage { get; set; }

        [Inject]
        public NavigationManager _navigation { get; set; }

        [Inject]
        public OnlineState _onlineState { get; set; }
		
		[Inject]
		public IOrderInfoService _orderInfoService { get; set; }
		
		[Inject]
        public Service.Core.PostFormService _postFormService { get; set; }

        [Inject]
        public ProductImageState _productImageState { get; set; }

        [Inject]
        public IProductService _productService { get; set; }

        [Inject]
        public IMenuService _service { get; set; }

        [Inject]
        public ISessionStorageService _sessionStorage { get; set; }

        [Inject]
        public SettingService _settingService { get; set; }

        [Inject]
        public IToastService _toastService { get; set; }

        [Inject]
        public UserService _userService { get; set; }

        [Inject]
        public AuthenticationStateProvider AuthenticationStateProvider { get; set; }

        [Inject]
        public IJSRuntime JSRuntime { get; set; }

        [Inject]
        public MailService _mailService { get; set; }

        [Inject]
        public BrabeTia.Service.Commons.Interface.IOptionService _optionService { get; set; }

        [Inject]
        public OrderNoService _orderNoService { get; set; }

        [Inject]
        public LineMessageService _lineMessageService { get; set; }

        /// <summary>
        /// Resolves the same IJSRuntime service as JSRuntime. The derived pages use this one for
        /// the page view call and JSRuntime for their other scripts.
        /// </summary>
        [Inject]
        public IJSRuntime _jSRuntime { get; set; }

        /// <summary>
        /// Browser local storage whose values are protected on the server before they are stored.
        /// </summary>
        [Inject]
        public Microsoft.AspNetCore.Components.Server.ProtectedBrowserStorage.ProtectedLocalStorage _protectedLocalStorge { get; set; }

        [Inject]
        public BrabeTia.Service.WebSites.InterFaces.IInvestorsService _investorsService { get; set; }

        [Inject]
        public BrabeTia.Service.Line.LinePayService _linePayService { get; set; }

        [Inject]
        public BrabeTia.Service.GiftVoucher.GiftVoucherService _giftVoucherService { get; set; }

        [Inject]
        public BrabeTia.Service.ECPay.CreditCardService _creditCardService { get; set; }

        /// <summary>
        /// Empty by default until derived pages overwrite them with page data; only OGTYPE starts
        /// with a value, website.
        /// </summary>
        protected string Keywords = "";
        protected string Meta = "";
        protected string OGDESC = "";
        protected string OGIMG = "";
        protected string OGTITLE = "";
        protected string OGTYPE { get; set; } = "website";
        protected string OGURL = "";
        protected string Title = "";



    }
}
