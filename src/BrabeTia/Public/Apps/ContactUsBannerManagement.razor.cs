/*
 * Renders an admin-only page: a page header showing breadcrumb items, then a full-width container
 * holding a card whose content is a BannerItemManagement component given PageGroupType 6.
 * OnInitialized loads the breadcrumb list from _commonService before the first render, so the
 * header receives the loaded items.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using BrabeTia.Shares.Shared;
using System.Collections.Generic;
using MudBlazor;

namespace BrabeTia.Public.Apps
{
    [Authorize(Roles = "Admin")]
    [Layout(typeof(MainLayout)), Route("/contactusbannermanagement")]
    public class ContactUsBannerManagement : BaseComponent
    {
        /// <summary>
        /// Starts as an empty list so the field is never null; OnInitialized replaces it.
        /// </summary>
        protected List<BreadcrumbItem> items = new List<BreadcrumbItem>();

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // The sequence numbers 0 to 12 must stay fixed and unique per call site so Blazor can
            // diff renders correctly.
            builder.OpenComponent<PageHeader>(0);
            builder.AddAttribute(1, "items", items);
            builder.CloseComponent();
            builder.AddMarkupContent(2, "\n");
            builder.OpenComponent<MudContainer>(3);
            builder.AddAttribute(4, "MaxWidth", MaxWidth.False);
            builder.AddAttribute(5, "Class", "mt-4");
            // Each ChildContent is a nested RenderFragment, giving container, then card, then card
            // content, then the banner manager.
            builder.AddAttribute(6, "ChildContent", (RenderFragment)(cardBuilder =>
            {
                cardBuilder.OpenComponent<MudCard>(7);
                cardBuilder.AddAttribute(8, "ChildContent", (RenderFragment)(contentBuilder =>
                {
                    contentBuilder.OpenComponent<MudCardContent>(9);
                    contentBuilder.AddAttribute(10, "ChildContent", (RenderFragment)(bannerBuilder =>
                    {
                        bannerBuilder.OpenComponent<BannerItemManagement>(11);
                        bannerBuilder.AddAttribute(12, "PageGroupType", 6);
                        bannerBuilder.CloseComponent();
                    }));
                    contentBuilder.CloseComponent();
                }));
                cardBuilder.CloseComponent();
            }));
            builder.CloseComponent();
        }

        protected override void OnInitialized()
        {
            // The base call runs first so any BaseComponent setup is done before the breadcrumb
            // items are loaded.
            base.OnInitialized();
            items = _commonService.GetBreadcrumbItem(83);
        }
    }
}
