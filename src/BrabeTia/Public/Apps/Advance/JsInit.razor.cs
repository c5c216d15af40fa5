/*
 * An admin-only Blazor page that lists JsOnInit records in a server-paged MudTable whose markup is
 * built by hand in BuildRenderTree. The table fetches rows through ServerReload, which applies the
 * searchString filter that OnSearch sets and passes the query and table state to
 * ToMudTableDataAsync. Add and each row's view button both navigate to the detail route, Add with
 * a freshly generated Guid and view with the row's id. Delete asks for confirmation, removes the
 * row through a new context, then reloads through the captured table reference.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;
using Z.EntityFramework.Plus;
using BrabeTia.Context;
using BrabeTia.Models.WebSites;
using BrabeTia.Exts;
using BrabeTia.Shares.Shared;

namespace BrabeTia.Public.Apps.Advance
{
    [Route("/jsinit")]
    [Layout(typeof(MainLayout))]
    [Authorize(Roles = "Admin")]
    public class JsInits : BaseComponent
    {
        /// <summary>
        /// Assigned by the reference capture during the first render, so OnSearch and Delete can
        /// only reload the table once the page has rendered.
        /// </summary>
        MudTable<JsOnInit>? table;
        List<BreadcrumbItem> items = new List<BreadcrumbItem>();
        /// <summary>
        /// A null or empty value means no filter; ServerReload reads it on every reload, so a
        /// change takes effect only after a reload.
        /// </summary>
        string? searchString;

        /// <summary>
        /// Sequence numbers are fixed literals, and each must stay unique and unchanged so Blazor's
        /// diffing can match frames between renders.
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
                container.OpenComponent<MudTable<JsOnInit>>(6);
                // Each page change, sort change and ReloadServerData call reaches the database
                // through this delegate.
                container.AddAttribute(7, "ServerData", new Func<TableState, CancellationToken, Task<TableData<JsOnInit>>>((state, token) => ServerReload(state)));
                container.AddAttribute(8, "Dense", false);
                container.AddAttribute(9, "Hover", true);
                container.AddAttribute(10, "ToolBarContent", (RenderFragment)(toolbar =>
                {
                    toolbar.OpenComponent<MudIconButton>(11);
                    toolbar.AddAttribute(12, "Icon", Icons.Material.Outlined.Add);
                    toolbar.AddAttribute(13, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, Add));
                    toolbar.CloseComponent();

                    toolbar.OpenComponent<MudSpacer>(14);
                    toolbar.CloseComponent();

                    toolbar.OpenComponent<MudTextField<string>>(15);
                    // Every text change stores the new filter and reloads immediately, starting
                    // again from the table's current state.
                    toolbar.AddAttribute(16, "ValueChanged", EventCallback.Factory.Create<string>(this, s => OnSearch(s)));
                    toolbar.AddAttribute(17, "Placeholder", "Search");
                    toolbar.AddAttribute(18, "Adornment", Adornment.Start);
                    toolbar.AddAttribute(19, "AdornmentIcon", Icons.Material.Filled.Search);
                    toolbar.AddAttribute(20, "IconSize", Size.Medium);
                    toolbar.AddAttribute(21, "Class", "mt-0");
                    toolbar.CloseComponent();
                }));
                container.AddAttribute(22, "ColGroup", (RenderFragment)(cols =>
                {
                    // The name column takes 80% of the width and the action column gets the rest.
                    cols.AddMarkupContent(23, "<col style=\"width: 80%\">\n            <col>");
                }));
                container.AddAttribute(24, "HeaderContent", (RenderFragment)(header =>
                {
                    header.OpenComponent<MudTh>(25);
                    header.AddAttribute(26, "ChildContent", (RenderFragment)(th => th.AddMarkupContent(27, "名稱")));
                    header.CloseComponent();

                    header.OpenComponent<MudTh>(28);
                    header.AddAttribute(29, "ChildContent", (RenderFragment)(th => th.AddMarkupContent(30, "動作")));
                    header.CloseComponent();
                }));
                // MudTable invokes this template once per record, so context is the row being
                // drawn.
                container.AddAttribute(31, "RowTemplate", (RenderFragment<JsOnInit>)(context => row =>
                {
                    row.OpenComponent<MudTd>(32);
                    row.AddAttribute(33, "DataLabel", "名稱");
                    row.AddAttribute(34, "ChildContent", (RenderFragment)(td => td.AddContent(35, context.JsOnInitName)));
                    row.CloseComponent();

                    row.OpenComponent<MudTd>(36);
                    row.AddAttribute(37, "DataLabel", "操作");
                    row.AddAttribute(38, "ChildContent", (RenderFragment)(td =>
                    {
                        td.OpenComponent<MudButton>(39);
                        // Uses the same detail route as Add, but passes the existing record's id.
                        td.AddAttribute(40, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => _navigation.NavigateTo("/jsinit/data/" + context.JsOnInitId.ToString())));
                        td.AddAttribute(41, "ChildContent", (RenderFragment)(btn => btn.AddMarkupContent(42, "檢視")));
                        td.CloseComponent();

                        td.OpenComponent<MudTooltip>(43);
                        td.AddAttribute(44, "Text", "Delete");
                        td.AddAttribute(45, "ChildContent", (RenderFragment)(tip =>
                        {
                            tip.OpenComponent<MudIconButton>(46);
                            tip.AddAttribute(47, "Icon", Icons.Material.Filled.Delete);
                            tip.AddAttribute(48, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Delete(context)));
                            tip.CloseComponent();
                        }));
                        td.CloseComponent();
                    }));
                    row.CloseComponent();
                }));
                container.AddAttribute(49, "PagerContent", (RenderFragment)(pager =>
                {
                    pager.OpenComponent<MudTablePager>(50);
                    // The choice of page sizes comes from the options service rather than being
                    // fixed on this page.
                    pager.AddAttribute(51, "PageSizeOptions", _optionsService.GetPageCount());
                    pager.CloseComponent();
                }));
                // The captured instance lets other methods call ReloadServerData after searching
                // or deleting.
                container.AddComponentReferenceCapture(52, r => table = (MudTable<JsOnInit>)r);
                container.CloseComponent();
            }));
            builder.CloseComponent();
        }

        private async Task<TableData<JsOnInit>> ServerReload(TableState state)
        {
            // The query stays composable and is not run until ToMudTableDataAsync receives it.
            IQueryable<JsOnInit> data = _context.JsOnInit.Select(a => a).AsQueryable();
            #region Filtering
            if (!string.IsNullOrEmpty(searchString))
            {
                // A substring match on the name, evaluated with whatever searchString holds when
                // this reload runs.
                data = data.Where(e => e.JsOnInitName.Contains(searchString));
            }
            #endregion

            await Task.Run(() =>
            {

            });

            return await data.ToMudTableDataAsync(state);
        }

        protected override void OnInitialized()
        {
            // The breadcrumbs are fetched once before the first render so PageHeader has them
            // immediately.
            items = _commonService.GetBreadcrumbItem(70);

            base.OnInitialized();
        }

        async Task Add()
        {
            await Task.Run(() =>
            {
                // The detail route is opened with an id generated here instead of one taken from
                // an existing row.
                _navigation.NavigateTo("/jsinit/data/" + Guid.NewGuid().ToString());
            });
        }

        void OnSearch(string text)
        {
            searchString = text;
            // Setting the field before the reload is what makes ServerReload see the new text.
            table.ReloadServerData();
        }

        //metodo para eliminar
        protected async Task Delete(JsOnInit data)
        {
            // If the dialog is canceled, the method returns before any database work.
            var dialog = _dialogService.Show<DeleteConfirmDialog>();
            var result = await dialog.Result;
            if (result.Canceled)
            {
                return;
            }

            // The delete runs in its own context built from _dbOptions, which is disposed when the
            // block ends.
            using (var _context = new BrabeTiaContext(_dbOptions))
            {
                // The EF Plus batch Delete removes the matching rows in the database without
                // loading them as entities.
                _context.JsOnInit.Where(e => e.JsOnInitId == data.JsOnInitId).Delete();

                _context.SaveChanges();
            }
            // Refetches the current page so the removed row disappears from the table.
            await table.ReloadServerData();
        }
    }
}
