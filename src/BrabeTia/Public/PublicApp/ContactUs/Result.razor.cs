/*
 * Routable contact result page, open to anonymous users and shown in the public layout, reachable
 * with or without a result segment in the URL. Initialization matches the contact page:
 * breadcrumbs, culture-matched contact settings with an empty fallback, and title, keywords and
 * meta taken from them. After each render it runs the first configured JavaScript init function
 * and logs any exception, without checking the web flag.
 */
using BrabeTia.Common;
using BrabeTia.Models.ViewModel;
using BrabeTia.Public.Shared;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.JSInterop;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;

namespace BrabeTia.Public.PublicApp.ContactUs
{
    [AllowAnonymous]
    [Layout(typeof(PublicLayout))]
    [Route("/public/contactus/result")]
    [Route("/public/contactus/result/{result}")]
    public partial class ContactUsResult : PublicBase
    {
        /// <summary>
        /// Bound from the optional {result} route segment, and stays empty on the bare
        /// /public/contactus/result route. Nothing in this class reads it.
        /// </summary>
        [Parameter]
        public string result { get; set; } = "";
        protected List<ViewBreadcrumb> viewBreadcrumbs { get; set; } = new List<ViewBreadcrumb>();
        protected override void OnInitialized()
        {
            viewBreadcrumbs.Add(new ViewBreadcrumb { Name = "首頁", Url = "/public/index" });
            viewBreadcrumbs.Add(new ViewBreadcrumb { Name = "聯絡我們", Url = "/public/contactus/result" });
            BreadcrumbsList.Add(new ViewBreadcrumb { Name = "聯絡我們", Url = "/public/contactus/result" });

            // FirstOrDefault returns null when no setting shares the current culture's LCID, and
            // the next check replaces that null with a blank object.
            contactUsSetting = _settingService.GetContactUsSetting().Where(e => e.LCID == CultureInfo.CurrentCulture.LCID).FirstOrDefault();
            if (contactUsSetting == null)
            {
                contactUsSetting = new Models.Core.ContactUsSetting();
            }
            Title = contactUsSetting.Title + " " + _settingService.GetSetting().systemname;
            Keywords = contactUsSetting.KeyWord;
            Meta = contactUsSetting.MetaDesc;
        }
        /// <summary>
        /// Runs after every render, so the init function is invoked again on each re-render, not
        /// only the first.
        /// </summary>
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
                Serilog.Log.Logger.Error(ex, "");
            }
        }
        protected BrabeTia.Models.Core.ContactUsSetting contactUsSetting { get; set; } = new Models.Core.ContactUsSetting();
        protected List<ViewBreadcrumb> BreadcrumbsList { get; set; } = new List<ViewBreadcrumb>();
    }
}
