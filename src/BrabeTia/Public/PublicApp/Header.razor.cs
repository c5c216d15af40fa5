/*
 * Renders the site header from an HTML string fetched once from the injected HTML service during
 * initialization and written out as raw markup. After the first render only, it calls the page's
 * loadheaderleft script function through JS interop. That call waits for OnAfterRenderAsync
 * because JS interop and the rendered markup are available to the browser script only after
 * rendering.
 */
using BrabeTia.Models.WebSites;
using BrabeTia.Service.Core;
using BrabeTia.Service.WebSites.InterFaces;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.JSInterop;
using System.Collections.Generic;
using System.ComponentModel.Design;
using System.Diagnostics.Metrics;
using System.Reflection.Metadata;

namespace BrabeTia.Public.PublicApp
{
    public class Header : ComponentBase
    {
        [Inject]
        private SettingService _settingService { get; set; }

        [Inject]
        private IHtmlService _htmlService { get; set; }

        [Inject]
        private IMenuService _service { get; set; }

        [Inject]
        private IBannerService _bannerService { get; set; }



        [Parameter]
        public BodyTemplate body { get; set; }

        [Parameter]
        public List<HeaderHtmlContent> headeritems { get; set; }


        [Parameter]
        public BannerTemplate bannertemp { get; set; }

        [Parameter]
        public BrabeTia.Models.WebSites.Header header { get; set; }





        /// <summary>
        /// Empty until OnInitialized assigns it, and later renders reuse the same string.
        /// </summary>
        protected string HeaderContent = "";


        protected override void OnInitialized()
        {
            base.OnInitialized();
            // The header is loaded once per component instance, so parameter updates do not reload
            // it.
            HeaderContent = _htmlService.GetHeaderContent();

        }

        [Inject]
        private IJSRuntime _jsRuntime { get; set; }

        /// <summary>
        /// The header's right side (member links, cart count) is filled in by the page script.
        /// </summary>
        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            // The firstRender check keeps the script from running again each time the header
            // re-renders.
            if (firstRender)
            {
                await _jsRuntime.InvokeVoidAsync("loadheaderleft");
            }
        }

        protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
        {
            // MarkupString inserts the service's HTML unencoded, so its tags render as elements
            // rather than text.
            __builder.AddContent(0, (MarkupString)HeaderContent);
        }

    }
}
