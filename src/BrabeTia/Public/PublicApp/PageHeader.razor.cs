/*
 * Builds the title banner at the top of public pages, with a heading and a breadcrumb trail. Each
 * time parameters are set, it opens a fresh database context from the base class's options. It
 * picks one banner item, either by the page content key or, when that key is null, by page group
 * type and current culture. It then copies the image path, title and alt text from the matching
 * image file record onto that item. Rendering draws a background-image block with the title and
 * breadcrumbs, or nothing when no banner item was found.
 */
using BrabeTia.Models.ViewModel;
using BrabeTia.Models.WebSites;
using BrabeTia.Service.Core;
using BrabeTia.Service.WebSites.InterFaces;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.EntityFrameworkCore;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace BrabeTia.Public.PublicApp
{
    public class PageHeader : PublicBase
    {
        [Parameter]
        public List<ViewBreadcrumb> BreadCrumbList { get; set; } = new List<ViewBreadcrumb>();

        [Parameter]
        public int PageGroupType { get; set; }

        [Parameter]
        public int? PageContentKey { get; set; }


        /// <summary>
        /// Replaced on every parameter set. FirstOrDefault leaves it null when no banner matches,
        /// and BuildRenderTree then renders nothing.
        /// </summary>
        protected BannerItems bannerItem = new BannerItems();


        protected override void OnInitialized()
        {
            base.OnInitialized();

        }

        protected override void OnParametersSet()
        {
            base.OnParametersSet();

            // A new context is created for each parameter set and disposed at the end of the
            // block, so queries always read current rows.
            using (var context = new Context.BrabeTiaContext(_dbOptions))
            {

                // A banner linked to the specific page takes precedence, and the group-wide lookup
                // runs only when no content key is passed.
                if (PageContentKey != null)
                {
                    // If several banner items are linked to the page, FirstOrDefault has no
                    // ordering to follow, so which one comes back is not fixed.
                    bannerItem = (from a in context.BannerForPages
                                  join b in context.BannerItems on a.BannerId equals b.BannerId
                                  where a.PageContentKey == PageContentKey
                                  select b
                                 ).FirstOrDefault();
                }
                else
                {
                    // The culture filter applies only on this path, matching banners stored with
                    // the same LCID as the current thread culture for this page group.
                    bannerItem = (from a in context.Banners
                                  join b in context.BannerItems on a.BannerId equals b.BannerId
                                  where a.PageGroupType == PageGroupType && a.LCID == CultureInfo.CurrentCulture.LCID
                                  select b
                              ).FirstOrDefault();
                }



                if (bannerItem != null)
                {
                    // When a matching image record exists, its path, title and alt replace the
                    // item's own values. Without one, the item keeps whatever it already held.
                    var imgs = context.ResourceImagesFiles.Where(e => e.ResourceImagesFilesId == bannerItem.ResourceImagesFilesId).FirstOrDefault();
                    if (imgs != null)
                    {
                        bannerItem.LoadPath = imgs.LoadPath;
                        bannerItem.Title = imgs.Title;
                        bannerItem.Alt = imgs.Alt;
                    }
                }


            }
        }

        protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
        {
            if (bannerItem != null)
            {
                __builder.OpenElement(0, "div");
                __builder.AddAttribute(1, "class", "page-title-cont page-title-big page-title-img grey-dark-bg");
                // The background image is the LoadPath copied from the image record above.
                __builder.AddAttribute(2, "style", "background-image: url(" + bannerItem.LoadPath + ")");

                __builder.OpenElement(3, "div");
                __builder.AddAttribute(4, "class", "relative container align-left");


                __builder.OpenElement(5, "div");
                __builder.AddAttribute(6, "class", "row");

                __builder.OpenElement(7, "div");
                __builder.AddAttribute(8, "class", "col-md-8");
                __builder.OpenElement(9, "h2");
                __builder.AddAttribute(10, "class", "page-title");
                __builder.AddContent(11, bannerItem.Title);

                // Closes the h2 and then the col-md-8 column, so the breadcrumb column opened next
                // sits beside it inside the row.
                __builder.CloseElement();
                __builder.CloseElement();

                __builder.AddMarkupContent(12, "\n              \n                ");
                __builder.OpenElement(13, "div");
                __builder.AddAttribute(14, "class", "col-md-4");


                __builder.OpenElement(15, "div");
                __builder.AddAttribute(16, "class", "breadcrumbs");



                // With an empty list, the breadcrumbs div is still emitted but stays empty,
                // without even the home link.
                if (BreadCrumbList.Count > 0)
                {
                    __builder.AddMarkupContent(17, "<a href=\"/Public/Index\">首頁</a>");
                    // Each entry is rendered as plain text after a divider, so two entries A and B
                    // show as home | A | B. All are styled as the current crumb and none is
                    // linked.
                    foreach (var x in BreadCrumbList)
                    {
                        __builder.AddMarkupContent(18, "<span class=\"slash-divider\">|</span>\n                                ");
                        __builder.OpenElement(19, "span");
                        __builder.AddAttribute(20, "class", "bread-current");
                        __builder.AddContent(21, x.Name);
                        __builder.CloseElement();
                    }
                }

                // These five closes end, in order, the breadcrumbs div, the col-md-4 column, the
                // row, the container and the outer banner div.
                __builder.CloseElement();

                __builder.CloseElement();
                __builder.CloseElement();
                __builder.CloseElement();
                __builder.CloseElement();
            }
        }


    }
}
