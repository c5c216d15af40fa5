/*
 * Admin-only page, reached by several routes, that shows a breadcrumb header above a banner
 * management component for the banner whose Guid is in the route, with a link back to the banner
 * list. The breadcrumbs are loaded once on initialization and passed to the header on each render.
 */
using BrabeTia.Shares.Shared;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using MudBlazor;
using System.Transactions;

namespace BrabeTia.Public.Apps.Webmanagernet.Datas;

[Authorize(Roles = "Admin")]
[Layout(typeof(MainLayout))]
[Route("/pagebanners/data/{Id:guid}")]
[Route("/pagebanners/data/{Id:guid}/{CurrentPage:int}")]
[Route("/pagebanners/data/{Id:guid}/{CurrentPage:int}/{SoryType:int}")]
[Route("/pagebanners/data/{Id:guid}/{CurrentPage:int}/{SoryType:int}/{SortLabel}")]
public class PageBannersData : BaseComponent
{

    /// <summary>
    /// Routes that leave out trailing segments keep these defaults.
    /// </summary>
    [Parameter] public Guid Id { get; set; } = Guid.Empty;


    [Parameter] public int CurrentPage { get; set; } = 0;

    [Parameter] public int SoryType { get; set; } = 0;

    [Parameter] public string SortLabel { get; set; } = "";
    
    private List<BreadcrumbItem> items = new List<BreadcrumbItem>();

    protected override void OnInitialized()
    {
        // Loaded before the first render, so the header never gets an empty list.
        items = _commonService.GetBreadcrumbItem(83);

        base.OnInitialized();
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Sequence numbers are fixed literals so the renderer's diff can match frames between
        // renders. Changing them per render would force children to rebuild.
        builder.OpenComponent<PageHeader>(0);
        builder.AddAttribute(1, "items", items);
        builder.CloseComponent();
        builder.AddMarkupContent(2, "\n");
        builder.OpenComponent<BannerItemManagement>(3);
        builder.AddAttribute(4, "PageGroupType", 1);
        builder.AddAttribute(5, "BannerId", Id);
        builder.AddAttribute(6, "GoBackUrl", "/pagebanners");
        builder.CloseComponent();
    }
}
