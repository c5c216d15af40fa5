/*
 * Shows a paged, sortable table of orders with a search bar, built in code through
 * RenderTreeBuilder. The table pulls each page from ServerReload, which filters by the search
 * bar's dates and keyword and fills readable names for pay, pickup and status codes. ServerReload
 * also records the page and sort in the route parameters, and those go into each 检视 link, so a
 * route carrying them reopens the list at that page and sort. StartSearch replaces the search
 * values and makes the table reload, which needs the table reference captured during rendering.
 */
using BrabeTia.Exts;
using BrabeTia.Models.Orders;
using BrabeTia.Models.ViewModel;
using BrabeTia.Shares.Shared;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.EntityFrameworkCore;
using MudBlazor;

namespace BrabeTia.Public.Apps.Orders
{
    /// <summary>
    /// The members' orders: search by order number, buyer or e-mail and by order date, paged and
    /// sorted on the server; 檢視 opens the order with the list's page and sort in its route.
    /// </summary>
    [Authorize(Roles = "Admin")]
    [Layout(typeof(MainLayout))]
    [Route("/ordermasterformember")]
    [Route("/ordermasterformember/{CurrentPage:int}")]
    [Route("/ordermasterformember/{CurrentPage:int}/{SoryType:int}")]
    [Route("/ordermasterformember/{CurrentPage:int}/{SoryType:int}/{SortLabel}")]
    public class OrderMasterForMember : BaseComponent
    {
        /// <summary>
        /// Page index from the route, handed to the table as its starting page and updated on every
        /// reload.
        /// </summary>
        [Parameter] public int CurrentPage { get; set; } = 0;
        /// <summary>
        /// Sort direction stored as the int value of MudBlazor's SortDirection.
        /// </summary>
        [Parameter] public int SoryType { get; set; } = 0;
        [Parameter] public string SortLabel { get; set; } = "";
        protected List<BreadcrumbItem> items = new List<BreadcrumbItem>();
        protected MudTable<OrderMaster> table;

        protected override void OnInitialized()
        {
            items = _commonService.GetBreadcrumbItem(90);
        }

        protected void StartSearch(ViewSearchBar data)
        {
            searchBar = data;
            // table is set by the reference capture in BuildRenderTree, so this needs a finished
            // first render.
            table.ReloadServerData();
        }

        protected async Task<TableData<OrderMaster>> ServerReload(TableState state)
        {
            using var db = _dbContextFactory.CreateDbContext();
            var data = db.OrderMaster.AsNoTracking();
            // A sort chosen in the table wins and is copied to the parameters for the row links.
            // Otherwise a sort from the route is pushed into state. With neither, orders come
            // newest key first.
            if (!string.IsNullOrEmpty(state.SortLabel))
            {
                SortLabel = state.SortLabel;
                SoryType = (int)state.SortDirection;
            }
            else if (!string.IsNullOrEmpty(SortLabel))
            {
                state.SortLabel = SortLabel;
                state.SortDirection = (SortDirection)SoryType;
            }
            else
            {
                data = data.OrderByDescending(e => e.OrderMasterKey);
            }
            if (searchBar.sDate.HasValue)
                data = data.Where(e => e.CreatedTime >= searchBar.sDate.Value.Date);
            if (searchBar.eDate.HasValue)
                data = data.Where(e => e.CreatedTime < searchBar.eDate.Value.Date.AddDays(1));
            if (!string.IsNullOrEmpty(searchBar.KeyWord))
                data = data.Where(e => e.OrderNo.Contains(searchBar.KeyWord) || e.Contactor.Contains(searchBar.KeyWord) || e.EMail.Contains(searchBar.KeyWord));
            // Recorded before the query so each row's link carries the page being shown.
            CurrentPage = state.Page;
            // The filtered query goes to ToMudTableDataAsync together with state, which holds the
            // page, page size and sort.
            var result = await data.ToMudTableDataAsync(state);
            var payTypes = _optionsService.GetPayType();
            var pickTypes = _optionsService.GetPickType();
            var statuses = _optionsService.GetOrderStatus();
            // Names are filled only for the rows of this page; a code missing from a lookup leaves
            // the name null.
            foreach (var e in result.Items)
            {
                e.PayTypeName = payTypes.GetValueOrDefault(e.PayType);
                e.PickupTypeName = pickTypes.GetValueOrDefault(e.PickupType);
                e.StatusCodeName = statuses.GetValueOrDefault(e.StatusCode);
            }
            return result;
        }

        /// <summary>
        /// Numbering restarts at 0 inside each RenderFragment because each fragment has its own
        /// builder; each number marks one position in the code and must not change between renders,
        /// for Blazor's diffing.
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
                container.OpenComponent<MudCard>(0);
                container.AddAttribute(1, "ChildContent", (RenderFragment)(card =>
                {
                    card.OpenComponent<MudCardContent>(0);
                    card.AddAttribute(1, "ChildContent", (RenderFragment)(content =>
                    {
                        content.OpenComponent<SearchBar>(0);
                        content.AddAttribute(1, "ViewSearchBar", searchBar);
                        content.AddAttribute(2, "DoSearch", EventCallback.Factory.Create<ViewSearchBar>(this, StartSearch));
                        content.CloseComponent();
                    }));
                    card.CloseComponent();
                }));
                container.CloseComponent();
                container.AddMarkupContent(2, "<br>");
                container.OpenComponent<MudTable<OrderMaster>>(3);
                container.AddAttribute(4, "CurrentPage", CurrentPage);
                // Wraps ServerReload in the delegate the table calls for each page, sort or
                // reload; the CancellationToken is not forwarded.
                container.AddAttribute(5, "ServerData", new Func<TableState, CancellationToken, Task<TableData<OrderMaster>>>((state, token) => ServerReload(state)));
                container.AddAttribute(6, "Hover", true);
                // Page size comes from the site settings, and the pager offers the sizes from
                // _optionsService.
                container.AddAttribute(7, "RowsPerPage", _settingService.GetSetting().RowsPerPage);
                container.AddAttribute(8, "HeaderContent", (RenderFragment)(header =>
                {
                    // The first argument is the label stored in SortLabel and carried in the
                    // route; the second is the header text.
                    AddSortHeader(header, "OrderNo", "訂單編號");
                    AddSortHeader(header, "CreatedTime", "訂單日期");
                    AddSortHeader(header, "Contactor", "購買人");
                    AddSortHeader(header, "PayType", "付款方式");
                    AddSortHeader(header, "PickupType", "取貨方式");
                    AddSortHeader(header, "StatusCode", "訂單狀態");
                    AddSortHeader(header, "FTotal", "總金額");
                    header.OpenComponent<MudTh>(1);
                    header.AddAttribute(2, "ChildContent", (RenderFragment)(th => th.AddMarkupContent(0, "動作")));
                    header.CloseComponent();
                }));
                container.AddAttribute(9, "RowTemplate", (RenderFragment<OrderMaster>)(context => row =>
                {
                    AddTextCell(row, "訂單編號", context.OrderNo);
                    AddTextCell(row, "訂單日期", context.CreatedTime?.ToString("yyyy/MM/dd HH:mm"));
                    AddTextCell(row, "購買人", context.Contactor);
                    AddTextCell(row, "付款方式", context.PayTypeName);
                    AddTextCell(row, "取貨方式", context.PickupTypeName);
                    AddTextCell(row, "訂單狀態", context.StatusCodeName);
                    // N0 shows the total with group separators and no decimals in the current
                    // culture.
                    AddTextCell(row, "總金額", context.FTotal.ToString("N0"));
                    row.OpenComponent<MudTd>(1);
                    row.AddAttribute(2, "DataLabel", "動作");
                    row.AddAttribute(3, "ChildContent", (RenderFragment)(cell =>
                    {
                        cell.OpenComponent<MudButton>(0);
                        cell.AddAttribute(1, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () =>
                            _navigation.NavigateTo($"/addordermasterformember/data/{context.OrderMasterId}/{CurrentPage}/{SoryType}/{SortLabel}")));
                        cell.AddAttribute(2, "ChildContent", (RenderFragment)(button => button.AddMarkupContent(0, "檢視")));
                        cell.CloseComponent();
                    }));
                    row.CloseComponent();
                }));
                container.AddAttribute(10, "PagerContent", (RenderFragment)(pager =>
                {
                    pager.OpenComponent<MudTablePager>(0);
                    pager.AddAttribute(1, "PageSizeOptions", _optionsService.GetPageCount());
                    pager.CloseComponent();
                }));
                // Keeps the table instance so StartSearch can call ReloadServerData.
                container.AddComponentReferenceCapture(11, component => table = (MudTable<OrderMaster>)component);
                container.CloseComponent();
            }));
            builder.CloseComponent();
        }

        /// <summary>
        /// Adds one sortable header cell; its sequence numbers repeat on each call, as they would
        /// inside a loop.
        /// </summary>
        private static void AddSortHeader(RenderTreeBuilder builder, string sortLabel, string title)
        {
            builder.OpenComponent<MudTh>(0);
            builder.AddAttribute(1, "ChildContent", (RenderFragment)(th =>
            {
                th.OpenComponent<MudTableSortLabel<OrderMaster>>(0);
                th.AddAttribute(1, "SortLabel", sortLabel);
                th.AddAttribute(2, "ChildContent", (RenderFragment)(label => label.AddMarkupContent(0, title)));
                th.CloseComponent();
            }));
            builder.CloseComponent();
        }

        /// <summary>
        /// AddContent inserts the text as a text node, so markup characters in order data are shown
        /// rather than parsed.
        /// </summary>
        private static void AddTextCell(RenderTreeBuilder builder, string label, string text)
        {
            builder.OpenComponent<MudTd>(0);
            builder.AddAttribute(1, "DataLabel", label);
            builder.AddAttribute(2, "ChildContent", (RenderFragment)(cell => cell.AddContent(0, text)));
            builder.CloseComponent();
        }
    }
}
