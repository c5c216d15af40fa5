/*
 * Renders the site footer by fetching its HTML once from the injected HTML service at
 * initialization and emitting that string as raw markup on each render.
 */
using BrabeTia.Models.WebSites;
using BrabeTia.Service.Core;
using BrabeTia.Service.WebSites.InterFaces;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using System.Collections.Generic;
using System.ComponentModel.Design;
using System.Diagnostics.Metrics;
using System.Reflection.Metadata;

namespace BrabeTia.Public.PublicApp
{
    public class Footer : ComponentBase
    {
        [Inject]
        private IHtmlService _htmlService { get; set; }

        [Inject]
        private IMenuService _service { get; set; }

        [Inject]
        private IBannerService _bannerService { get; set; }




        [Parameter]
        public BodyTemplate body { get; set; }


        [Parameter]
        public List<FooterHtmlContent> footeritems { get; set; }


        [Parameter]
        public BannerTemplate bannertemp { get; set; }


        [Parameter]
        public BrabeTia.Models.WebSites.Footer footer { get; set; }

        [Parameter]
        public MenuTemplate menutemp { get; set; }




        /// <summary>
        /// Empty until OnInitialized fills it, and every later render reuses this same string.
        /// </summary>
        protected string FooterContent = "";


        protected override void OnInitialized()
        {

            // This runs once per component instance, so later parameter changes do not reload the
            // footer.
            FooterContent = _htmlService.GetFooterContent();


        }

        protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
        {
            // The cast to MarkupString makes Blazor insert the string as HTML rather than encoding
            // it as text.
            __builder.AddContent(0, (MarkupString)FooterContent);
        }



    }
}
