/*
 * Code-behind for the contact page. It picks the contact settings that match the current culture,
 * falls back to an empty settings object, and uses the result for the title, keywords and meta
 * description. Two breadcrumb lists are filled: one with home and contact entries, the other with
 * only the contact entry. After each render it runs the first configured JavaScript init function
 * and logs failures, without checking the web flag the cart pages check.
 */
using BrabeTia.Common;
using BrabeTia.Models.ViewModel;
using Microsoft.JSInterop;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;

namespace BrabeTia.Public.PublicApp.ContactUs
{
    public partial class ContactUsBase : PublicBase
    {
        protected List<ViewBreadcrumb> viewBreadcrumbs { get; set; } = new List<ViewBreadcrumb>();
        protected override void OnInitialized()
        {
            viewBreadcrumbs.Add(new ViewBreadcrumb { Name = "首頁", Url = "/public/index" });
            viewBreadcrumbs.Add(new ViewBreadcrumb { Name = "聯絡我們", Url = "/public/contactus" });
            BreadCrumbList.Add(new ViewBreadcrumb { Name = "聯絡我們", Url = "/public/contactus" });

            // Only an exact LCID match counts. If none exists, the fallback below keeps the Title,
            // KeyWord and MetaDesc reads from hitting null.
            contactUsSetting = _settingService.GetContactUsSetting().Where(e=>e.LCID == CultureInfo.CurrentCulture.LCID).FirstOrDefault();
            if (contactUsSetting == null)
            {
                contactUsSetting = new Models.Core.ContactUsSetting();
            }
            Title = contactUsSetting.Title + " " + _settingService.GetSetting().systemname;
            Keywords = contactUsSetting.KeyWord;
            Meta = contactUsSetting.MetaDesc;
        }
        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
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
                Serilog.Log.Logger.Error(ex,"");
            }
        }
        protected BrabeTia.Models.Core.ContactUsSetting contactUsSetting { get; set; } = new Models.Core.ContactUsSetting();
        protected List<ViewBreadcrumb> BreadCrumbList { get; set; } = new List<ViewBreadcrumb>();
    }
}
