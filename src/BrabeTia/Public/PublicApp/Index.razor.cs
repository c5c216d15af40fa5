/*
 * Runs after each render of the public index page. When the site is switched off through
 * Constants.WebEnable, it sends signed-in visitors to the admin area and everyone else to the
 * login page. When the site is on, the first render runs the page's configured JavaScript
 * initialiser and then the carousel setup. Every pass, in either case, ends by calling the
 * browser's fbq function to record a page view.
 */
using BrabeTia.Common;
using BrabeTia.Context;
using BrabeTia.Models;
using BrabeTia.Models.ViewModel;
using BrabeTia.Models.WebSites;
using BrabeTia.Service.Commons;
using BrabeTia.Service.WebSites;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.EntityFrameworkCore;
using Microsoft.JSInterop;
using MudBlazor;
using Newtonsoft.Json;
using Serilog;
using System;
using System.Linq;
using System.Text.Json;
using System.Threading.Tasks;

namespace BrabeTia.Public.PublicApp
{
    public class IndexBase : PublicBase
    {
        protected string HeaderContent = "";
        protected string MainContent = "";
        protected string FooterContent = "";
        protected string PageContent = "";
        protected PageContent data { get; set; } = new PageContent();
        protected ViewWebSiteDataPack Pack { get; set; } = new ViewWebSiteDataPack();

        protected async override Task OnAfterRenderAsync(bool firstRender)
        {
            // Both redirects pass forceLoad true, so the browser does a full page load instead of
            // an in-app route change.
            if(!Constants.WebEnable)
            {
				var authState = await AuthenticationStateProvider.GetAuthenticationStateAsync();
                if (authState.User.Identity.IsAuthenticated)
                {
                    _navigation.NavigateTo("/Admin", true);
                }
                else
                {
                    _navigation.NavigateTo("/Identity/Account/Login", true);
                }
                
            }
            else
            {
                if (data != null)
                {
                    try
                    {
                        // Gated on firstRender, so the lookup and the scripts run once per
                        // component instance and not on every re-render.
                        if (firstRender)
                        {
                            var js = _context.JsOnInit.Where(e => e.JsOnInitKey == data.JsOnInitKey).FirstOrDefault();
                            if (js != null && !string.IsNullOrEmpty(js.JsOnInitName))
                            {
                                await JSRuntime.InvokeVoidAsync(js.JsOnInitName);
                            }
                            await JSRuntime.InvokeVoidAsync("owlCarousels");

                        }
                    }
                    catch (Exception ex)
                    {
                        // Lookup and script failures are only logged, so the page view call below
                        // still runs.
                        Log.Logger.Error(ex, "");
                    }
                }
            }
            await _jSRuntime.InvokeVoidAsync("fbq", "track", "PageView");
        }
        /// <summary>
        /// Exposed to JavaScript through JSInvokable; it always returns the string Test.
        /// </summary>
        [JSInvokable]
        public static Task<string> ReturnArrayAsync() => Task.FromResult("Test");
    }
}
