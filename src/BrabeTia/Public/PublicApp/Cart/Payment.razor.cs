/*
 * Code-behind for the cart payment page, which receives an order number and a cart type as
 * component parameters. Initialization seeds the breadcrumb trail and sets the title to the second
 * cart title followed directly by the system name, with no separator. After each render, when the
 * web flag is on, it invokes the first configured JavaScript init function and logs any exception.
 */
using BrabeTia.Common;
using BrabeTia.Models.ViewModel;
using Microsoft.AspNetCore.Components;
using Microsoft.JSInterop;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace BrabeTia.Public.PublicApp.Cart
{
    public partial class PaymentBase : PublicBase
    {
        [Parameter]
        public string OrderNo { get; set; } = "";
        /// <summary>
        /// Defaults to 0 when the parameter is not supplied, while the order number defaults to an
        /// empty string.
        /// </summary>
        [Parameter]
        public int CartType { get; set; } = 0;
        protected List<ViewBreadcrumb> viewBreadcrumbs { get; set; } = new List<ViewBreadcrumb>();
        protected override void OnInitialized()
        {
            viewBreadcrumbs.Add(new ViewBreadcrumb { Name = "首頁", Url = "/public/index" });
            Title = _settingService.GetSetting().TitleSetting.CartTitle2 + _settingService.GetSetting().systemname;
            base.OnInitialized();
        }
        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
           await base.OnAfterRenderAsync(firstRender);
           if (Constants.WebEnable)
            {
                try
                {
                    // Only the first JsOnInit row is used, and with no rows no script runs.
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
