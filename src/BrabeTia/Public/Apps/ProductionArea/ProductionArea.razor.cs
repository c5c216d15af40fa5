/*
 * Admin-only page that lists production areas for the current culture in a server-paged MudBlazor
 * table, with a search bar, an add button and per-row view and delete actions. The render tree is
 * built by hand, and the table's ServerData callback calls ServerReload. ServerReload filters the
 * context's rows by culture LCID and by the shared searchBar values, then passes the query and
 * table state to ToMudTableData. Sort label and direction are copied between the route parameters
 * and the table state, so the View link can carry them to the detail page. StartSearch and Delete
 * reload through the captured table reference, so they depend on the first render having finished.
 */
using BrabeTia.Context;
using BrabeTia.Exts;
using BrabeTia.Models.ProductionArea;
using BrabeTia.Models.ViewModel;
using BrabeTia.Shares.Shared;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.EntityFrameworkCore;
using MoreLinq.Extensions;
using MudBlazor;
using Z.EntityFramework.Plus;

using BreadcrumbItem = MudBlazor.BreadcrumbItem;
using Color = MudBlazor.Color;
using AreaItem = BrabeTia.Models.ProductionArea.ProductionArea;


namespace BrabeTia.Public.Apps.ProductionArea 
{
    /// <summary>
    /// The routes go from shortest to longest, and each segment needs every earlier one, so a
    /// search keyword in the URL can only appear after a page, a sort direction and a sort label.
    /// </summary>
    [Microsoft.AspNetCore.Authorization.Authorize(Roles = "Admin")]
    [Microsoft.AspNetCore.Components.Layout(typeof(BrabeTia.Shares.Shared.MainLayout))]
    [Microsoft.AspNetCore.Components.Route("/productionarea")]
    [Microsoft.AspNetCore.Components.Route("/productionarea/{CurrentPage:int}")]
    [Microsoft.AspNetCore.Components.Route("/productionarea/{CurrentPage:int}/{SoryType:int}")]
    [Microsoft.AspNetCore.Components.Route("/productionarea/{CurrentPage:int}/{SoryType:int}/{SortLabel}")]
    [Microsoft.AspNetCore.Components.Route("/productionarea/{CurrentPage:int}/{SoryType:int}/{SortLabel}/{searchString}")]
    [Microsoft.AspNetCore.Components.Route("/productionarea/{CurrentPage:int}/{SoryType:int}/{SortLabel}/{searchString}/{ClassId}")]


    public class ProductionArea : BaseComponent
    {

        [Parameter] public int CurrentPage { get; set; }
        /// <summary>
        /// Holds MudBlazor's SortDirection as an int so it can travel in the URL and be cast back
        /// in ServerReload.
        /// </summary>
        [Parameter] public int SoryType { get; set; }
        [Parameter] public string SortLabel { get; set; } = "";
        [Parameter] public string? searchString { get; set; }
        [Parameter] public string? sDate { get; set; }
        [Parameter] public string? eDate { get; set; }
        [Parameter] public string? ClassId { get; set; }
        private List<BreadcrumbItem> items = new List<BreadcrumbItem>();

        /// <summary>
        /// Set by the reference capture at the end of BuildRenderTree, so it is null until the
        /// first render completes.
        /// </summary>
        MudTable<BrabeTia.Models.ProductionArea.ProductionArea> table;

        /// <summary>
        /// Sequence numbers are fixed literals, as the diffing renderer requires, and each nested
        /// RenderFragment lambda builds one child component's content.
        /// </summary>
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
                container.OpenComponent<MudCard>(6);
                container.AddAttribute(7, "ChildContent", (RenderFragment)(card =>
                {
                    card.OpenComponent<MudCardContent>(8);
                    card.AddAttribute(9, "ChildContent", (RenderFragment)(content =>
                    {
                        content.OpenComponent<SearchBar>(10);
                        content.AddAttribute(11, "ViewSearchBar", searchBar);
                        content.AddAttribute(12, "DoSearch", EventCallback.Factory.Create<ViewSearchBar>(this, StartSearch));
                        content.CloseComponent();
                    }));
                    card.CloseComponent();
                }));
                container.CloseComponent();
                container.AddMarkupContent(13, "\n    <br>\n    ");

                container.OpenComponent<MudTable<AreaItem>>(14);
                container.AddAttribute(15, "CurrentPage", CurrentPage);
                // The cancellation token is not passed on, so each load runs to completion even if
                // the table abandons it.
                container.AddAttribute(16, "ServerData", new Func<TableState, CancellationToken, Task<TableData<AreaItem>>>((state, token) => ServerReload(state)));
                container.AddAttribute(17, "Dense", false);
                container.AddAttribute(18, "Hover", true);
                container.AddAttribute(19, "ToolBarContent", (RenderFragment)(toolbar =>
                {
                    toolbar.OpenComponent<MudIconButton>(20);
                    toolbar.AddAttribute(21, "Icon", Icons.Material.Outlined.Add);
                    toolbar.AddAttribute(22, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, Add));
                    toolbar.CloseComponent();
                }));
                container.AddAttribute(23, "ColGroup", (RenderFragment)(cols =>
                {
                    // The first three columns take 60%, 10% and 10% of the width, and the action
                    // column gets the rest.
                    cols.AddMarkupContent(24, "<col style=\"width: 60%\">\n            <col style=\"width: 10%\">\n            <col style=\"width: 10%\">\n            <col>");
                }));
                container.AddAttribute(25, "HeaderContent", (RenderFragment)(header =>
                {
                    header.OpenComponent<MudTh>(26);
                    header.AddAttribute(27, "ChildContent", (RenderFragment)(th =>
                    {
                        th.OpenComponent<MudTableSortLabel<AreaItem>>(28);
                        th.AddAttribute(29, "SortLabel", "ProductionAreaName");
                        th.AddAttribute(30, "ChildContent", (RenderFragment)(label => label.AddContent(31, "項目名稱")));
                        th.CloseComponent();
                    }));
                    header.CloseComponent();

                    header.OpenComponent<MudTh>(32);
                    header.AddAttribute(33, "ChildContent", (RenderFragment)(th =>
                    {
                        th.OpenComponent<MudTableSortLabel<AreaItem>>(34);
                        th.AddAttribute(35, "SortLabel", "CreatedTime");
                        th.AddAttribute(36, "ChildContent", (RenderFragment)(label => label.AddContent(37, "建立時間")));
                        th.CloseComponent();
                    }));
                    header.CloseComponent();

                    header.OpenComponent<MudTh>(38);
                    header.AddAttribute(39, "ChildContent", (RenderFragment)(th =>
                    {
                        th.OpenComponent<MudTableSortLabel<AreaItem>>(40);
                        th.AddAttribute(41, "SortLabel", "LastUpdatedTime");
                        th.AddAttribute(42, "ChildContent", (RenderFragment)(label => label.AddContent(43, "最後更新")));
                        th.CloseComponent();
                    }));
                    header.CloseComponent();

                    header.OpenComponent<MudTh>(44);
                    header.AddAttribute(45, "ChildContent", (RenderFragment)(th => th.AddContent(46, "動作")));
                    header.CloseComponent();
                }));
                // The RenderFragment<AreaItem> is invoked once per row with the item as context,
                // which the cells and button handlers close over.
                container.AddAttribute(47, "RowTemplate", (RenderFragment<AreaItem>)(context => row =>
                {
                    row.OpenComponent<MudTd>(48);
                    row.AddAttribute(49, "DataLabel", "產區名稱");
                    row.AddAttribute(50, "ChildContent", (RenderFragment)(td => td.AddContent(51, context.ProductionAreaName)));
                    row.CloseComponent();

                    row.OpenComponent<MudTd>(52);
                    row.AddAttribute(53, "DataLabel", "建立時間");
                    // CreatedTime, like LastUpdateTime below, falls back to an empty string when null.
                    row.AddAttribute(54, "ChildContent", (RenderFragment)(td => td.AddContent(55, context.CreatedTime.HasValue ? context.CreatedTime.Value.ToString("yyyy/MM/dd") : "")));
                    row.CloseComponent();

                    row.OpenComponent<MudTd>(56);
                    row.AddAttribute(57, "DataLabel", "最後更新");
                    row.AddAttribute(58, "ChildContent", (RenderFragment)(td => td.AddContent(59, context.LastUpdateTime.HasValue ? context.LastUpdateTime.Value.ToString("yyyy/MM/dd") : "")));
                    row.CloseComponent();

                    row.OpenComponent<MudTd>(60);
                    row.AddAttribute(61, "DataLabel", "操作");
                    row.AddAttribute(62, "ChildContent", (RenderFragment)(td =>
                    {
                        td.OpenComponent<MudButton>(63);
                        td.AddAttribute(64, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () =>
                        {
                            // Builds /productionarea/data/{id}/{page}/{direction}/{label}, so the
                            // detail page receives the list position and sort, though the search
                            // keyword is not included.
                            _navigation.NavigateTo("/productionarea/data/" + context.ProductionAreaId.ToString() + "/" + CurrentPage.ToString() + "/" + SoryType.ToString() + "/" + SortLabel, false);
                        }));
                        td.AddAttribute(65, "ChildContent", (RenderFragment)(button => button.AddContent(66, "檢視")));
                        td.CloseComponent();

                        td.OpenComponent<MudTooltip>(67);
                        td.AddAttribute(68, "Text", "Delete");
                        td.AddAttribute(69, "ChildContent", (RenderFragment)(tip =>
                        {
                            tip.OpenComponent<MudIconButton>(70);
                            tip.AddAttribute(71, "Icon", Icons.Material.Filled.Delete);
                            // The lambda captures this row's item, so the click deletes that row
                            // and not the last one rendered.
                            tip.AddAttribute(72, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Delete(context)));
                            tip.CloseComponent();
                        }));
                        td.CloseComponent();
                    }));
                    row.CloseComponent();
                }));
                container.AddAttribute(73, "PagerContent", (RenderFragment)(pager =>
                {
                    pager.OpenComponent<MudTablePager>(74);
                    // The page-size choices come from the options service on every render of the
                    // pager.
                    pager.AddAttribute(75, "PageSizeOptions", _optionsService.GetPageCount());
                    pager.CloseComponent();
                }));
                // Stores the rendered MudTable so the code can call ReloadServerData on it later.
                container.AddComponentReferenceCapture(76, component => table = (MudTable<AreaItem>)component);
                container.CloseComponent();
            }));
            builder.CloseComponent();
        }

        /// <summary>
        /// Runs on each page, sort or reload request from the table and returns one page of rows
        /// plus the total count through ToMudTableData.
        /// </summary>
        private async Task<TableData<BrabeTia.Models.ProductionArea.ProductionArea>> ServerReload(TableState state)
        {
            // Only rows whose LCID equals the current thread culture's LCID are listed, so
            // switching language shows a different set.
            var data = _context.ProductionArea.Where(a => a.LCID == System.Globalization.CultureInfo.CurrentCulture.LCID).AsQueryable();
            // A label in the table state means the user sorted in the table, so it overwrites the
            // route values that the View link reuses. Otherwise a label from the URL is pushed
            // into the state so the first load sorts as the URL says.
            if (!string.IsNullOrEmpty(state.SortLabel))
            {
                SortLabel = state.SortLabel;
                SoryType = (int)state.SortDirection;
            }
            else if (!string.IsNullOrEmpty(SortLabel))
            {
                state.SortLabel = SortLabel;
                // For example, SoryType 2 becomes SortDirection.Descending and 0 becomes None.
                state.SortDirection = (SortDirection)SoryType;
            }

            if (searchBar.sDate != null)
            {
                // This is an exact-day match, not a range: time of day is ignored and rows with a
                // null CreatedTime are excluded.
                data = data.Where(e => e.CreatedTime != null && e.CreatedTime.Value.Date == searchBar.sDate.Value.Date);
            }
            if (searchBar.eDate != null)
            {
                // The second date is matched against LastUpdateTime on the same calendar day,
                // again excluding nulls.
                data = data.Where(e => e.LastUpdateTime != null && e.LastUpdateTime.Value.Date == searchBar.eDate.Value.Date);
            }
            if (!string.IsNullOrEmpty(searchBar.KeyWord))
            {
                // Adds a Contains condition on the name, and it is skipped for a null or empty
                // keyword.
                data = data.Where(e => e.ProductionAreaName.Contains(searchBar.KeyWord));
            }

            await Task.Run(() =>
            {

            });
            // The filtered query is not executed until ToMudTableData applies the paging and
            // sorting from state.
            return data.ToMudTableData(state);
        }

        protected override void OnInitialized()
        {
            // Fills the breadcrumb list that BuildRenderTree passes to PageHeader.
            items = _commonService.GetBreadcrumbItem(83);

            // Route values seed searchBar before the first render, so the first ServerReload
            // already applies them.
            if (!string.IsNullOrEmpty(searchString))
            {
                searchBar.KeyWord = searchString;
            }
            // "@" is treated like an empty value. Any other text goes to DateTime.Parse, which
            // throws a FormatException if it cannot read it as a date.
            if (!string.IsNullOrEmpty(sDate) && sDate != "@")
            {
                searchBar.sDate = DateTime.Parse(sDate);
            }
            if (!string.IsNullOrEmpty(eDate) && eDate != "@")
            {
                searchBar.eDate = DateTime.Parse(eDate);
            }
            base.OnInitialized();
        }

        private async Task Add()
        {
            await Task.Run(() =>
            {
                // A freshly generated Guid opens the data page with an id that no existing row
                // has.
                _navigation.NavigateTo("/productionarea/data/"+Guid.NewGuid().ToString(), false);
            });
        }

        protected async Task Delete(BrabeTia.Models.ProductionArea.ProductionArea data)
        {
            // Nothing is deleted unless the confirm dialog is closed without being cancelled.
            var result = await _dialogService.Show<DeleteConfirmDialog>().Result;
            if (result.Canceled)
                return;

            // A short-lived context built from _dbOptions does the delete and is disposed when the
            // method ends.
            using var _dbcontext = new BrabeTiaContext(_dbOptions);
            // The batch Delete from Z.EntityFramework.Plus sends the DELETE straight to the
            // database without loading entities. It removes every row with this ProductionAreaKey,
            // whatever its LCID.
            _dbcontext.ProductionArea
                .Where(e => e.ProductionAreaKey == data.ProductionAreaKey)
                .Delete();
            // The batch delete has already run, so this call only saves changes that the new
            // context is tracking.
            _dbcontext.SaveChanges();

            // The table is reloaded so the deleted row disappears and the total count is
            // recalculated.
            await table.ReloadServerData();
        }
        protected void StartSearch(ViewSearchBar data)
        {
            // The whole searchBar object is replaced, so ServerReload reads the new keyword and
            // dates on its next run.
            searchBar = data;
            // The returned Task is not awaited, so StartSearch returns before the table has
            // refreshed.
            table.ReloadServerData();

        }
    }
}
