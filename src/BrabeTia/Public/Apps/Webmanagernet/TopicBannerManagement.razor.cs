/*
 * Shows an admin-only page with a breadcrumb header and a card holding two tabs, each hosting a
 * BannerItemManagement component. The two tabs differ only in their label and the PageGroupType
 * value passed down (3 or 4), so each child component works on its own group. OnInitialized loads
 * the breadcrumb items before the first render, and BuildRenderTree passes them to PageHeader. The
 * MudTabs instance is captured into a field once rendering has run.
 */
using BrabeTia.Context;
using BrabeTia.Models.WebSites;
using BrabeTia.Shares.Shared;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using MudBlazor;
using System.Collections.Generic;

namespace BrabeTia.Public.Apps.Webmanagernet
{
    /// <summary>
    /// 最新消息,主題報導管理
    /// </summary>
    [Authorize(Roles = "Admin")]
    [Layout(typeof(MainLayout))]
    [Route("/topicbannermanagement")]
    public class TopicBannerManagement : BaseComponent
    {
        /// <summary>
        /// 操作項目集合
        /// </summary>
        protected List<BreadcrumbItem> items = new List<BreadcrumbItem>();
        /// <summary>
        /// Filled by the reference capture in BuildRenderTree, so it is still null during
        /// OnInitialized and while the first render is being built.
        /// </summary>
        protected MudTabs tabs;
        protected override void OnInitialized()
        {
            base.OnInitialized();
            // Breadcrumbs come from the shared service keyed by PageOption.PageBanner and are read
            // only here, so they stay the same for the life of the component.
            items = _commonService.GetBreadcrumbItem(PageOption.PageBanner);
        }

        /// <summary>
        /// The tree is written by hand; each integer passed to Open/Add calls is a sequence number
        /// that must stay fixed for that source position so the renderer can diff one render
        /// against the next.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<PageHeader>(0);
            builder.AddAttribute(1, "items", items);
            builder.CloseComponent();

            builder.OpenComponent<MudContainer>(3);
            builder.AddAttribute(4, "MaxWidth", MaxWidth.False);
            builder.AddAttribute(5, "Class", "mt-4");
            // Each nested ChildContent is a RenderFragment lambda with its own builder (container,
            // card, content, panels, panel), so every Open call must be closed inside the same
            // lambda that opened it.
            builder.AddAttribute(6, "ChildContent", (RenderFragment)(container =>
            {
                container.OpenComponent<MudCard>(7);
                container.AddAttribute(8, "ChildContent", (RenderFragment)(card =>
                {
                    card.OpenComponent<MudCardContent>(9);
                    card.AddAttribute(10, "ChildContent", (RenderFragment)(content =>
                    {
                        content.OpenComponent<MudTabs>(11);
                        content.AddAttribute(12, "Elevation", 2);
                        content.AddAttribute(13, "Rounded", true);
                        content.AddAttribute(14, "ApplyEffectsToContainer", true);
                        content.AddAttribute(15, "PanelClass", "pa-6");
                        content.AddAttribute(16, "ChildContent", (RenderFragment)(panels =>
                        {
                            panels.OpenComponent<MudTabPanel>(17);
                            panels.AddAttribute(18, "Text", "最新消息");
                            panels.AddAttribute(19, "ChildContent", (RenderFragment)(panel =>
                            {
                                panel.OpenElement(20, "div");
                                panel.AddAttribute(21, "class", "d-flex");
                                panel.OpenComponent<BannerItemManagement>(22);
                                // This value (3 here, 4 in the second panel) and the tab text are
                                // the only differences between the two panels;
                                // BannerItemManagement receives it as its PageGroupType parameter.
                                panel.AddAttribute(23, "PageGroupType", 3);
                                panel.CloseComponent();
                                panel.CloseElement();
                            }));
                            panels.CloseComponent();

                            panels.OpenComponent<MudTabPanel>(25);
                            panels.AddAttribute(26, "Text", "主題文章");
                            panels.AddAttribute(27, "ChildContent", (RenderFragment)(panel =>
                            {
                                panel.OpenElement(28, "div");
                                panel.AddAttribute(29, "class", "d-flex");
                                panel.OpenComponent<BannerItemManagement>(30);
                                panel.AddAttribute(31, "PageGroupType", 4);
                                panel.CloseComponent();
                                panel.CloseElement();
                            }));
                            panels.CloseComponent();
                        }));
                        // The capture is added after the tab attributes and before CloseComponent,
                        // because Blazor expects attributes on a component frame to come before
                        // its reference capture.
                        content.AddComponentReferenceCapture(32, value => tabs = (MudTabs)value);
                        content.CloseComponent();
                    }));
                    card.CloseComponent();
                }));
                container.CloseComponent();
            }));
            builder.CloseComponent();
        }
    }

}
