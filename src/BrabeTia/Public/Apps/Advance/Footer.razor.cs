/*
 * Admin-only page at /footer that lists the Footer rows of the current UI culture in a
 * server-paged MudTable, with search, add, view and delete. Its flow matches the body template
 * page. The table pulls pages through ServerReload, which filters by culture and by the shared
 * searchString. OnSearch and Delete refetch through the captured table reference. Add and view
 * navigate to /footer/data/{id}. Delete is confirmed by a dialog, skips the protected default
 * footer, and removes rows by FooterKey rather than by the displayed row's id.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using BrabeTia.Common;
using BrabeTia.Context;
using BrabeTia.Exts;
using BrabeTia.Models.WebSites;
using BrabeTia.Shares.Shared;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;
using System.Globalization;
using Z.EntityFramework.Plus;
namespace BrabeTia.Public.Apps.Advance;

[Authorize(Roles = "Admin")]
[Layout(typeof(MainLayout))]
[Route("/footer")]
public class Footer : BaseComponent
{
    /// <summary>
    /// Breadcrumbs for PageHeader, set in OnInitialized before the first render.
    /// </summary>
    List<BreadcrumbItem> items = new List<BreadcrumbItem>();
    /// <summary>
    /// Captured during rendering and null before that; used by OnSearch and Delete to reload.
    /// </summary>
    MudTable<BrabeTia.Models.WebSites.Footer> table;
    /// <summary>
    /// Nullable search text; null or empty turns the description filter off.
    /// </summary>
    string? searchString;
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<PageHeader>(0);
        builder.AddAttribute(1, "items", items);
        builder.CloseComponent();
        builder.OpenComponent<MudContainer>(2);
        builder.AddAttribute(3, "MaxWidth", MaxWidth.False);
        builder.AddAttribute(4, "Class", "mt-4");
        builder.AddAttribute(5, "ChildContent", (RenderFragment)(container =>
        {
            container.OpenComponent<MudTable<BrabeTia.Models.WebSites.Footer>>(6);
            // Only the TableState reaches ServerReload, which the table calls for every page, sort
            // or reload.
            container.AddAttribute(7, "ServerData", new Func<TableState, CancellationToken, Task<TableData<BrabeTia.Models.WebSites.Footer>>>((state, token) => ServerReload(state)));
            container.AddAttribute(8, "Dense", false);
            container.AddAttribute(9, "Hover", true);
            container.AddAttribute(10, "ToolBarContent", (RenderFragment)(toolbar =>
            {
                toolbar.OpenComponent<MudIconButton>(11);
                toolbar.AddAttribute(12, "Icon", Icons.Material.Outlined.Add);
                toolbar.AddAttribute(13, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, new Func<Task>(Add)));
                toolbar.CloseComponent();
                toolbar.OpenComponent<MudSpacer>(14);
                toolbar.CloseComponent();
                toolbar.OpenComponent<MudTextField<string>>(15);
                toolbar.AddAttribute(16, "ValueChanged", EventCallback.Factory.Create<string>(this, new Action<string>(OnSearch)));
                toolbar.AddAttribute(17, "Placeholder", "Search");
                toolbar.AddAttribute(18, "Adornment", Adornment.Start);
                toolbar.AddAttribute(19, "AdornmentIcon", Icons.Material.Filled.Search);
                toolbar.AddAttribute(20, "IconSize", Size.Medium);
                toolbar.AddAttribute(21, "Class", "mt-0");
                toolbar.CloseComponent();
            }));
            container.AddAttribute(22, "ColGroup", (RenderFragment)(cols =>
            {
                // Two columns: description at 80% of the width, actions in the remainder.
                cols.AddMarkupContent(23, "<col style=\"width: 80%\"><col>");
            }));
            container.AddAttribute(24, "HeaderContent", (RenderFragment)(header =>
            {
                header.OpenComponent<MudTh>(25);
                header.AddAttribute(26, "ChildContent", (RenderFragment)(th => th.AddMarkupContent(27, "描述")));
                header.CloseComponent();
                header.OpenComponent<MudTh>(28);
                header.AddAttribute(29, "ChildContent", (RenderFragment)(th => th.AddMarkupContent(30, "動作")));
                header.CloseComponent();
            }));
            // context is the Footer of the row being rendered; the view and delete lambdas capture
            // it.
            container.AddAttribute(31, "RowTemplate", (RenderFragment<BrabeTia.Models.WebSites.Footer>)(context => row =>
            {
                row.OpenComponent<MudTd>(32);
                row.AddAttribute(33, "DataLabel", "描述");
                row.AddAttribute(34, "ChildContent", (RenderFragment)(td => td.AddContent(35, context.Desc)));
                row.CloseComponent();
                row.OpenComponent<MudTd>(36);
                row.AddAttribute(37, "DataLabel", "操作");
                row.AddAttribute(38, "ChildContent", (RenderFragment)(td =>
                {
                    td.OpenComponent<MudButton>(39);
                    // View uses the row's FooterId in the data route.
                    td.AddAttribute(40, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => _navigation.NavigateTo($"/footer/data/{context.FooterId}")));
                    td.AddAttribute(41, "ChildContent", (RenderFragment)(button => button.AddMarkupContent(42, "檢視")));
                    td.CloseComponent();
                    td.OpenComponent<MudTooltip>(43);
                    td.AddAttribute(44, "Text", "Delete");
                    td.AddAttribute(45, "ChildContent", (RenderFragment)(tooltip =>
                    {
                        tooltip.OpenComponent<MudIconButton>(46);
                        tooltip.AddAttribute(47, "Icon", Icons.Material.Filled.Delete);
                        tooltip.AddAttribute(48, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Delete(context)));
                        tooltip.CloseComponent();
                    }));
                    td.CloseComponent();
                }));
                row.CloseComponent();
            }));
            container.AddAttribute(49, "PagerContent", (RenderFragment)(pager =>
            {
                pager.OpenComponent<MudTablePager>(50);
                pager.AddAttribute(51, "PageSizeOptions", _optionsService.GetPageCount());
                pager.CloseComponent();
            }));
            // Keeps the table instance so later calls can reload it.
            container.AddComponentReferenceCapture(52, reference => table = (MudTable<BrabeTia.Models.WebSites.Footer>)reference);
            container.CloseComponent();
        }));
        builder.CloseComponent();
    }
    async Task<TableData<BrabeTia.Models.WebSites.Footer>> ServerReload(TableState state)
    {
        // Only rows whose LCID equals the current culture's are listed; under en-US (LCID 1033), a
        // footer stored with LCID 1028 is not shown.
        var data = _context.Footer
            .AsQueryable()
            .Where(a => a.LCID == CultureInfo.CurrentCulture.LCID);
        //關鍵字
        if (!string.IsNullOrEmpty(searchString))
        {
            // Case of match follows the database's Contains translation; the filter is added only
            // when searchString has text.
            data = data.Where(e => e.Desc.Contains(searchString));
        }
        await Task.Run(() =>
        {
        });
        return await data.ToMudTableDataAsync(state);
    }
    protected override void OnInitialized()
    {
        // Breadcrumbs must be ready before the first render, so they load here rather than after
        // rendering.
        items = _commonService.GetBreadcrumbItem(60);
        base.OnInitialized();
    }
    async Task Add()
    {
        await Task.Run(() =>
        {
            // A new Guid stands in for the FooterId, on the same route the view button uses.
            _navigation.NavigateTo($"/footer/data/{Guid.NewGuid()}");
        });
    }
    private void OnSearch(string text)
    {
        searchString = text;
        table.ReloadServerData();
    }
    protected async Task Delete(BrabeTia.Models.WebSites.Footer data)
    {
        // The footer whose FooterId equals Constants.預設頁腳ID is never deleted; its button does
        // nothing.
        if (data.FooterId != Constants.預設頁腳ID)
        {
            //提示刪除警告
            var dialog = _dialogService.Show<DeleteConfirmDialog>();
            var result = await dialog.Result;
            // Cancelling the dialog ends the method with no change.
            if (result.Canceled)
            {
                return;
            }
            using BrabeTiaContext _db = new BrabeTiaContext(this._dbOptions);
            // The filter matches on FooterKey with no LCID condition, so every Footer row sharing
            // the clicked row's FooterKey is removed in one batch DELETE, including rows of other
            // cultures not shown in the table.
            _db.Footer
                .Where(e => e.FooterKey == data.FooterKey)
                .Delete();
            _db.SaveChanges();
            // Reload so the list reflects the rows just removed.
            await table.ReloadServerData();
        }
    }
}
