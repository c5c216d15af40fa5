/*
 * Code-behind for the cart check page. On initialization it seeds the breadcrumb trail, loads the
 * signed-in member's cart through the shared cart state, and fills the page title and meta fields
 * from site settings. After each render, when the web flag is on, it does three things: it sends
 * signed-in users without a positive member key to the login page, it invokes the configured
 * JavaScript init function if one exists, and it calls the global fbq function to track a
 * PageView. Script errors are logged instead of thrown.
 */
using BrabeTia.Common;
using BrabeTia.Models.ViewModel;
using BrabeTia.Models.WebSites;
using Microsoft.JSInterop;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace BrabeTia.Public.PublicApp.Cart
{
    public partial class CheckBase : PublicBase
    {
        protected List<ViewBreadcrumb> viewBreadcrumbs { get; set; } = new List<ViewBreadcrumb>();
        /// <summary>
        /// Stays an empty list for anonymous visitors or members with no key, so the page can
        /// render it without a null check.
        /// </summary>
        protected List<ShopCar> shopCars { get; set; } = new List<ShopCar>();
        protected override async Task OnInitializedAsync()
        {
            viewBreadcrumbs.Add(new ViewBreadcrumb { Name = "首頁", Url = "/public/index" });
            if (await _userService.IsAuthAsync())
            {
                var memberKey = (await _userService.getCurrentUserAsync()).MemberKey;
                if (memberKey != null)
                {
                    // Refresh runs before GetShopCars so the list read next sees whatever Refresh
                    // loaded for this member key.
                    _cartState.Refresh(memberKey.Value);
                    shopCars = _cartState.GetShopCars(memberKey.Value);
                }
            }
            Title = _settingService.GetSetting().TitleSetting.CartTitle1 + " " + _settingService.GetSetting().systemname;
            Meta = _settingService.GetSetting().systemname;
            Keywords = _settingService.GetSetting().systemname;
        }
        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            await base.OnAfterRenderAsync(firstRender);
            if (Constants.WebEnable)
            {
                if (_userService.IsAuth())
                {
                    // A null key makes the lifted <= 0 comparison false, which is why the explicit
                    // null test is needed. Either case forces a full reload to the login page.
                    if (_userService.getCurrentUser().MemberKey <= 0 || _userService.getCurrentUser().MemberKey == null)
                    {
                        _navigation.NavigateTo($"/public/login", true);
                    }
                }
                try
                {
                    var jsOnInit = _context.JsOnInit.FirstOrDefault();
                    if (jsOnInit != null)
                    {
                        if (!string.IsNullOrEmpty(jsOnInit.JsOnInitName))
                        {
                            await JSRuntime.InvokeAsync<string>(jsOnInit.JsOnInitName);
                        }
                        else
                        {
                            try
                            {
                                await JSRuntime.InvokeAsync<string>(jsOnInit.JsOnInitName);
                            }
                            catch (JSException ex)
                            {
                                Serilog.Log.Logger.Error(ex, "");
                            }
                        }
                    }
                    // Runs on every render, not only the first. It sits inside the outer try, so a
                    // missing fbq function is logged instead of breaking the page.
                    await _jSRuntime.InvokeVoidAsync("fbq", "track", "PageView");
                }
                catch (Exception ex)
                {
                    Serilog.Log.Logger.Error(ex, "");
                }
            
            }
        }
    }
}
