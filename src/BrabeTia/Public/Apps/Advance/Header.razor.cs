/*
 * Lists the header records for the current culture in a server-paged MudBlazor table, built by
 * hand with RenderTreeBuilder and open only to the Admin role. The table gets its rows from
 * ServerReload, which applies a culture filter and the search text that OnSearch stores just
 * before it asks the table to reload. Each row offers two actions: navigate to that record's data
 * page, or run Delete. Delete asks for confirmation in a dialog, removes the rows through a
 * short-lived context and reloads the table through the reference captured while rendering. Add
 * goes to the same data page with a newly generated Guid.
 */
using BootstrapBlazor.Components;

using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

using MudBlazor;

using BrabeTia.Common;
using BrabeTia.Exts;
using BrabeTia.Models.WebSites;
using BrabeTia.Shares.Shared;
using Z.EntityFramework.Plus;
using Microsoft.EntityFrameworkCore;
using Microsoft.AspNetCore.Authorization;
using BrabeTia.Context;

namespace BrabeTia.Public.Apps.Advance
{
    [Route("/header")]
    [Layout(typeof(MainLayout))]
    [Authorize(Roles = "Admin")]
    public class Header : BaseComponent
    {
        /// <summary>
        /// Breadcrumb trail handed to PageHeader; OnInitialized replaces it before the first
        /// render.
        /// </summary>
        private List<MudBlazor.BreadcrumbItem> items = new List<MudBlazor.BreadcrumbItem>();
        /// <summary>
        /// Assigned by the reference capture in BuildTable, so it stays null until the table has
        /// rendered once. Delete and OnSearch both call through it.
        /// </summary>
        private MudTable<BrabeTia.Models.WebSites.Header> table;

        /// <summary>
        /// Sequence numbers restart at 0 inside each fragment method. They only need to be unique
        /// and stable within one builder call, so keep them as literals when adding attributes.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<PageHeader>(0);
            builder.AddAttribute(1, "items", items);
            builder.CloseComponent();

            builder.OpenComponent<MudContainer>(2);
            builder.AddAttribute(3, "MaxWidth", MudBlazor.MaxWidth.False);
            builder.AddAttribute(4, "Class", "mt-4");
            builder.AddAttribute(5, "ChildContent", (RenderFragment)BuildTable);
            builder.CloseComponent();
        }

        private void BuildTable(RenderTreeBuilder builder)
        {
            builder.OpenComponent<MudTable<BrabeTia.Models.WebSites.Header>>(0);
            // The cancellation token MudTable supplies is dropped here; only the paging and
            // sorting state reaches ServerReload.
            builder.AddAttribute(1, "ServerData", new Func<TableState, CancellationToken, Task<TableData<BrabeTia.Models.WebSites.Header>>>((state, token) => ServerReload(state)));
            builder.AddAttribute(2, "Dense", false);
            builder.AddAttribute(3, "Hover", true);
            builder.AddAttribute(4, "ToolBarContent", (RenderFragment)BuildToolBar);
            // The description column takes 80% of the width and the action column takes the rest.
            builder.AddAttribute(5, "ColGroup", (RenderFragment)(b => b.AddMarkupContent(0, "<col style=\"width: 80%\">\n<col>")));
            builder.AddAttribute(6, "HeaderContent", (RenderFragment)BuildHeaderContent);
            // Each row fragment closes over its own record, so the buttons built in BuildRow act
            // on that row only.
            builder.AddAttribute(7, "RowTemplate", (RenderFragment<BrabeTia.Models.WebSites.Header>)(context => b => BuildRow(b, context)));
            builder.AddAttribute(8, "PagerContent", (RenderFragment)BuildPager);
            builder.AddComponentReferenceCapture(9, value => table = (MudTable<BrabeTia.Models.WebSites.Header>)value);
            builder.CloseComponent();
        }

        private void BuildToolBar(RenderTreeBuilder builder)
        {
            builder.OpenComponent<MudIconButton>(0);
            builder.AddAttribute(1, "Icon", MudBlazor.Icons.Material.Outlined.Add);
            builder.AddAttribute(2, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, new Func<Task>(Add)));
            builder.CloseComponent();

            builder.OpenComponent<MudSpacer>(3);
            builder.CloseComponent();

            builder.OpenComponent<MudTextField<string>>(4);
            builder.AddAttribute(5, "ValueChanged", EventCallback.Factory.Create<string>(this, new Action<string>(s => OnSearch(s))));
            builder.AddAttribute(6, "Placeholder", "Search");
            builder.AddAttribute(7, "Adornment", MudBlazor.Adornment.Start);
            builder.AddAttribute(8, "AdornmentIcon", MudBlazor.Icons.Material.Filled.Search);
            builder.AddAttribute(9, "IconSize", MudBlazor.Size.Medium);
            builder.AddAttribute(10, "Class", "mt-0");
            builder.CloseComponent();
        }

        private void BuildHeaderContent(RenderTreeBuilder builder)
        {
            builder.OpenComponent<MudTh>(0);
            builder.AddAttribute(1, "ChildContent", (RenderFragment)(b => b.AddMarkupContent(0, "描述")));
            builder.CloseComponent();

            builder.OpenComponent<MudTh>(2);
            builder.AddAttribute(3, "ChildContent", (RenderFragment)(b => b.AddMarkupContent(0, "動作")));
            builder.CloseComponent();
        }

        private void BuildRow(RenderTreeBuilder builder, BrabeTia.Models.WebSites.Header context)
        {
            builder.OpenComponent<MudTd>(0);
            builder.AddAttribute(1, "DataLabel", "描述");
            builder.AddAttribute(2, "ChildContent", (RenderFragment)(b => b.AddContent(0, context.Desc)));
            builder.CloseComponent();

            builder.OpenComponent<MudTd>(3);
            builder.AddAttribute(4, "DataLabel", "操作");
            builder.AddAttribute(5, "ChildContent", (RenderFragment)(b =>
            {
                b.OpenComponent<MudButton>(0);
                b.AddAttribute(1, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, new Action(() =>
                {
                    // The view link is keyed by HeaderId, while Delete matches rows on HeaderKey.
                    _navigation.NavigateTo("/header/data/" + context.HeaderId.ToString());
                })));
                b.AddAttribute(2, "ChildContent", (RenderFragment)(b2 => b2.AddMarkupContent(0, "檢視")));
                b.CloseComponent();

                b.OpenComponent<MudTooltip>(3);
                b.AddAttribute(4, "Text", "Delete");
                b.AddAttribute(5, "ChildContent", (RenderFragment)(b2 =>
                {
                    b2.OpenComponent<MudIconButton>(0);
                    b2.AddAttribute(1, "Icon", MudBlazor.Icons.Material.Filled.Delete);
                    b2.AddAttribute(2, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, new Func<Task>(() => Delete(context))));
                    b2.CloseComponent();
                }));
                b.CloseComponent();
            }));
            builder.CloseComponent();
        }

        private void BuildPager(RenderTreeBuilder builder)
        {
            builder.OpenComponent<MudTablePager>(0);
            // The page size choices come from _optionsService rather than being fixed here.
            builder.AddAttribute(1, "PageSizeOptions", _optionsService.GetPageCount());
            builder.CloseComponent();
        }

        protected override void OnInitialized()
        {
            // The number 61 is passed unchanged to the breadcrumb lookup.
            items = _commonService.GetBreadcrumbItem(61);
            base.OnInitialized();
        }

        private async Task Add()
        {
            await Task.Run(() =>
            {
                _navigation.NavigateTo("/header/data/" + Guid.NewGuid().ToString());
            });
        }

        protected async Task Delete(BrabeTia.Models.WebSites.Header data)
        {
            // The record whose HeaderId equals Constants.預設頁首ID can't be removed; the method
            // returns before any dialog is shown.
            if (data.HeaderId == Constants.預設頁首ID)
            {
                return;
            }

            var dialogResult = await _dialogService.Show<DeleteConfirmDialog>().Result;

            if (dialogResult.Canceled)
            {
                return;
            }

            using (var brabeTiaContext = new BrabeTiaContext(_dbOptions))
            {
                // Deletes every row that shares this HeaderKey, not only the row for the current
                // culture. It runs as a Z.EntityFramework.Plus batch delete on a context built
                // from _dbOptions, so the _context that ServerReload queries is left untouched.
                brabeTiaContext.Header.Where(e => e.HeaderKey == data.HeaderKey).Delete();
                brabeTiaContext.SaveChanges();
            }

            // Refetches the current page so the removed row disappears from the table.
            await table.ReloadServerData();
        }

        /// <summary>
        /// Last text entered in the search box; null or empty means no description filter.
        /// </summary>
        string searchString;

        private async Task<TableData<BrabeTia.Models.WebSites.Header>> ServerReload(TableState state)
        {
            // Only rows whose LCID equals the current culture's LCID are listed, so records stored
            // for other cultures never appear on this page.
            IQueryable<BrabeTia.Models.WebSites.Header> data = _context.Header.Where(a => a.LCID == System.Globalization.CultureInfo.CurrentCulture.LCID).AsQueryable();

            if (!string.IsNullOrEmpty(searchString))
            {
                // The substring filter is composed into the query before the query is handed on
                // with the table state.
                data = data.Where(e => e.Desc.Contains(searchString));
            }

            await Task.Run(() => { });


            // The ToMudTableDataAsync extension turns the filtered query and the table state into
            // the page that MudTable shows.
            return await data.ToMudTableDataAsync(state);
        }

        private void OnSearch(string text)
        {
            // Stored before the reload so that ServerReload reads the new text when the table asks
            // for data.
            searchString = text;
            table.ReloadServerData();
        }
    }
}
