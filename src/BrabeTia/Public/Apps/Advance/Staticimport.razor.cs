/*
 * Renders an admin-only page listing StaticImports rows in a MudTable, with paging and sorting fed
 * through ServerReload. The table pulls each page from ServerReload, which filters by the current
 * search text and hands the query and table state to ToMudTableDataAsync. Typing in the search box
 * stores the text and asks the table to reload. Row buttons either navigate to the detail route or
 * run Delete. Delete confirms through a dialog, removes the row's file and database rows, and then
 * reloads the table.
 */
using BrabeTia.Exts;
using BrabeTia.Models.WebSites;
using BrabeTia;
using MudBlazor;
using Z.EntityFramework.Plus;
using BrabeTia.Shares.Shared;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace BrabeTia.Public.Apps.Advance
{
    [Authorize(Roles = "Admin")]
    [Layout(typeof(MainLayout))]
    [Route("/staticimport")]
    public class Staticimport : BaseComponent
    {
        /// <summary>
        /// Set by the reference capture, so OnSearch and Delete can call through it only after the
        /// table has rendered.
        /// </summary>
        MudTable<StaticImports> table;
        /// <summary>
        /// Null until the first search. ServerReload treats null and empty alike, as no filter.
        /// </summary>
        private string searchString;
        private List<BreadcrumbItem> items = new List<BreadcrumbItem>();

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
                container.OpenComponent<MudTable<StaticImports>>(6);
                // MudTable calls this delegate whenever it needs a page: on first render, on a
                // paging or sorting change, and on ReloadServerData. The lambda adapts it to
                // ServerReload and passes only the state.
                container.AddAttribute(7, "ServerData", new Func<TableState, CancellationToken, Task<TableData<StaticImports>>>((state, token) => ServerReload(state)));
                container.AddAttribute(8, "Dense", false);
                container.AddAttribute(9, "Hover", true);
                container.AddAttribute(10, "ToolBarContent", (RenderFragment)RenderToolBar);
                // There are five col entries, one for each header column. The first takes half the
                // width, the third and fourth are fixed at 160px, and the rest share what remains.
                container.AddAttribute(11, "ColGroup", (RenderFragment)(cols =>
                    cols.AddMarkupContent(12, "<col style=\"width: 50%\">\n            <col>\n            <col style=\"width: 160px;\">\n            <col style=\"width: 160px;\">\n            <col>")));
                container.AddAttribute(13, "HeaderContent", (RenderFragment)RenderHeader);
                // MudTable calls this once per row with that row's StaticImports, and RenderRow
                // fills the returned fragment. Each row's buttons capture their own object.
                container.AddAttribute(14, "RowTemplate", (RenderFragment<StaticImports>)(context => row => RenderRow(row, context)));
                container.AddAttribute(15, "PagerContent", (RenderFragment)(pager =>
                {
                    pager.OpenComponent<MudTablePager>(16);
                    // The page sizes offered in the pager come from the options service rather
                    // than being fixed here.
                    pager.AddAttribute(17, "PageSizeOptions", _optionsService.GetPageCount());
                    pager.CloseComponent();
                }));
                container.AddComponentReferenceCapture(18, value => table = (MudTable<StaticImports>)value);
                container.CloseComponent();
            }));
            builder.CloseComponent();
        }

        /// <summary>
        /// Lays out the add button on the left, then a spacer that pushes the search field to the
        /// right edge of the toolbar.
        /// </summary>
        private void RenderToolBar(RenderTreeBuilder builder)
        {
            builder.OpenComponent<MudIconButton>(0);
            builder.AddAttribute(1, "Icon", Icons.Material.Outlined.Add);
            builder.AddAttribute(2, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, Add));
            builder.CloseComponent();

            builder.OpenComponent<MudSpacer>(3);
            builder.CloseComponent();

            builder.OpenComponent<MudTextField<string>>(4);
            // Only ValueChanged is bound and no Value is set, so the field keeps its own text.
            // Each committed change runs OnSearch.
            builder.AddAttribute(5, "ValueChanged", EventCallback.Factory.Create<string>(this, s => OnSearch(s)));
            builder.AddAttribute(6, "Placeholder", "Search");
            builder.AddAttribute(7, "Adornment", Adornment.Start);
            builder.AddAttribute(8, "AdornmentIcon", Icons.Material.Filled.Search);
            builder.AddAttribute(9, "IconSize", Size.Medium);
            builder.AddAttribute(10, "Class", "mt-0");
            builder.CloseComponent();
        }

        private void RenderHeader(RenderTreeBuilder builder)
        {
            builder.OpenComponent<MudTh>(0);
            builder.AddAttribute(1, "ChildContent", (RenderFragment)(th => th.AddContent(2, "引用路徑/轉換路徑")));
            builder.CloseComponent();

            builder.OpenComponent<MudTh>(3);
            builder.AddAttribute(4, "ChildContent", (RenderFragment)(th =>
            {
                // This is the only sortable column. The label "SortBy" reaches ServerReload as
                // part of the TableState.
                th.OpenComponent<MudTableSortLabel<StaticImports>>(5);
                th.AddAttribute(6, "SortLabel", "SortBy");
                th.AddAttribute(7, "ChildContent", (RenderFragment)(label => label.AddContent(8, "載入順序")));
                th.CloseComponent();
            }));
            builder.CloseComponent();

            builder.OpenComponent<MudTh>(9);
            builder.AddAttribute(10, "ChildContent", (RenderFragment)(th => th.AddContent(11, "位置")));
            builder.CloseComponent();

            builder.OpenComponent<MudTh>(12);
            builder.AddAttribute(13, "ChildContent", (RenderFragment)(th => th.AddContent(14, "檔案名稱")));
            builder.CloseComponent();

            builder.OpenComponent<MudTh>(15);
            builder.AddAttribute(16, "ChildContent", (RenderFragment)(th => th.AddContent(17, "動作")));
            builder.CloseComponent();
        }

        private void RenderRow(RenderTreeBuilder builder, StaticImports context)
        {
            builder.OpenComponent<MudTd>(0);
            builder.AddAttribute(1, "DataLabel", "引用路徑/轉換路徑");
            builder.AddAttribute(2, "ChildContent", (RenderFragment)(td => td.AddContent(3, context.ImportStrings)));
            builder.CloseComponent();

            builder.OpenComponent<MudTd>(4);
            builder.AddAttribute(5, "DataLabel", "載入順序");
            builder.AddAttribute(6, "ChildContent", (RenderFragment)(td => td.AddContent(7, context.SortBy)));
            builder.CloseComponent();

            builder.OpenComponent<MudTd>(8);
            builder.AddAttribute(9, "DataLabel", "位置");
            builder.AddAttribute(10, "ChildContent", (RenderFragment)(td =>
            {
                // A SectionType of 0 is shown as Header, and any other value is shown as Body.
                if (context.SectionType == 0)
                {
                    td.AddMarkupContent(11, "<span>Header</span>");
                }
                else
                {
                    td.AddMarkupContent(12, "<span>Body</span>");
                }
            }));
            builder.CloseComponent();

            builder.OpenComponent<MudTd>(13);
            builder.AddAttribute(14, "DataLabel", "檔案名稱");
            builder.AddAttribute(15, "ChildContent", (RenderFragment)(td => td.AddContent(16, context.FileName)));
            builder.CloseComponent();

            builder.OpenComponent<MudTd>(17);
            builder.AddAttribute(18, "DataLabel", "操作");
            builder.AddAttribute(19, "ChildContent", (RenderFragment)(td =>
            {
                td.OpenComponent<MudButton>(20);
                // The view button navigates by StaticImportsId, while Delete matches rows by
                // StaticImportsKey.
                td.AddAttribute(21, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this,
                    () => _navigation.NavigateTo("/staticimport/data/" + context.StaticImportsId.ToString(), false, false)));
                td.AddAttribute(22, "ChildContent", (RenderFragment)(button => button.AddContent(23, "檢視")));
                td.CloseComponent();

                td.OpenComponent<MudTooltip>(24);
                td.AddAttribute(25, "Text", "Delete");
                td.AddAttribute(26, "ChildContent", (RenderFragment)(tooltip =>
                {
                    tooltip.OpenComponent<MudIconButton>(27);
                    tooltip.AddAttribute(28, "Icon", Icons.Material.Filled.Delete);
                    tooltip.AddAttribute(29, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, new Func<Task>(() => Delete(context))));
                    tooltip.CloseComponent();
                }));
                td.CloseComponent();
            }));
            builder.CloseComponent();
        }

        /// <summary>
        /// The query stays deferred while the optional filter is composed onto it. The filter
        /// matches rows whose FileName or Extenstion contains the search text; for example, a
        /// search for "css" keeps a row with that extension. Execution, paging and sorting all
        /// happen inside ToMudTableDataAsync with the table's state.
        /// </summary>
        private async Task<TableData<StaticImports>> ServerReload(TableState state)
        {
            IQueryable<StaticImports> data = _context.StaticImports.Select(a => (a)).AsQueryable();
            if (!string.IsNullOrEmpty(searchString))
            {
                data = data.Where(e =>
                    e.FileName.Contains(searchString) || e.Extenstion.Contains(searchString));
            }
            await Task.Run(() => { });
            return await data.ToMudTableDataAsync(state);
        }
        protected override void OnInitialized()
        {
            // The value 59 is passed to the breadcrumb lookup as it stands, before the first
            // render.
            items = _commonService.GetBreadcrumbItem(59);
            base.OnInitialized();
        }
        private async Task Add()
        {
            // Navigates to the same detail route that the view buttons use, with a newly generated
            // Guid in place of an existing row's id.
            await Task.Run(() =>
            {
                _navigation.NavigateTo("/staticimport/data/" + Guid.NewGuid().ToString(), false, false);
            });
        }
        // events
        private void OnSearch(string text)
        {
            // The text is stored before the reload because ReloadServerData calls ServerReload,
            // which reads searchString to build its filter.
            searchString = text;
            table.ReloadServerData();
        }
        protected async Task Delete(StaticImports data)
        {
            // Waits for the confirmation dialog. A cancelled dialog deletes nothing and leaves the
            // table as it is.
            var dialog = _dialogService.Show<DeleteConfirmDialog>();
            var result = await dialog.Result;
            if (result.Canceled == false)
            {
                // Uses a separate context built from _dbOptions, which is disposed when the using
                // block ends.
                using (var appContext = new BrabeTia.Context.BrabeTiaContext(_dbOptions))
                {
                    // The file on disk is removed first, and only when RealyPath is set and the
                    // file exists. A missing file therefore does not stop the rows from being
                    // deleted.
                    if (!string.IsNullOrEmpty(data.RealyPath) && File.Exists(data.RealyPath))
                    {
                        File.Delete(data.RealyPath);
                    }
                    // The Z.EntityFramework.Plus batch Delete runs as one set-based delete in the
                    // database without loading entities. It removes every row that shares this
                    // StaticImportsKey.
                    appContext.StaticImports.Where(e => e.StaticImportsKey == data.StaticImportsKey).Delete();
                    appContext.SaveChanges();
                }
                // Reloading pulls a fresh page through ServerReload so that the deleted row
                // disappears from the view.
                await table.ReloadServerData();
            }
        }
    }
}
