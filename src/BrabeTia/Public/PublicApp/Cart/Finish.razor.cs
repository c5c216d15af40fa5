/*
 * Code-behind for the order finish page. On initialization it seeds the breadcrumb trail, builds
 * the title from the system name followed by the third cart title, and then defers to the base.
 * After every render, when the web flag is on, it runs the first configured JavaScript init
 * function and logs any failure.
 */
using BrabeTia.Common;
using BrabeTia.Models.Orders;
using BrabeTia.Models.ViewModel;
using Microsoft.AspNetCore.Components;
using Microsoft.JSInterop;
using Serilog;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace BrabeTia.Public.PublicApp.Cart
{
    public partial class FinishBase : PublicBase
    {
        protected List<ViewBreadcrumb> viewBreadcrumbs { get; set; } = new List<ViewBreadcrumb>();
        /// <summary>
        /// Starts as an empty order so markup can bind to it, and nothing in this class fills it.
        /// </summary>
        protected OrderMaster OrderMaster { get; set; } = new OrderMaster();
        protected override void OnInitialized()
        {
            viewBreadcrumbs.Add(new ViewBreadcrumb { Name = "首頁", Url = "/public/index" });
            Title = _settingService.GetSetting().systemname + " " + _settingService.GetSetting().TitleSetting.CartTitle3;
            base.OnInitialized();
        }
        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            await base.OnAfterRenderAsync(firstRender);
            if (Constants.WebEnable)
            {
                // Any exception here, including a JS interop failure, is logged so rendering
                // carries on.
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
                            await JSRuntime.InvokeAsync<string>(jsOnInit.JsOnInitName);
                        }
                    }
                }
                catch (Exception ex)
                {
                    Serilog.Log.Logger.Error(ex, "");
                }
            }
        }
    }
}
