/*
 * Admin list page for investor classes in the current UI culture, drawn by a hand-written render
 * tree around a MudTable whose rows are fetched through ServerReload. OnInitialized seeds the
 * shared searchBar from the search parameters, and StartSearch, Delete and CopyCulture each end by
 * asking the captured table reference to reload. ServerReload keeps the table's sort state and the
 * route's page, sort direction and sort label in step, so the detail links built in each row carry
 * them. Selected rows are held in selectedItems1, which decides whether the copy button shows and
 * is what CopyCulture sends to the copy service.
 */
using BrabeTia.Exts;
using BrabeTia.Models.ViewModel;
using BrabeTia.Shares.Shared;
using BlazorContextMenu;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using Z.EntityFramework.Plus;

namespace BrabeTia.Public.Apps.Investors
{
    /// <summary>
    /// Only users in the Admin role can open the page; the routes let page number, sort direction
    /// and sort label be restored from the path.
    /// </summary>
    [Authorize(Roles = "Admin")]
    [Layout(typeof(MainLayout))]
    [Route("/investorsclass")]
    [Route("/investorsclass/{CurrentPage:int}")]
    [Route("/investorsclass/{CurrentPage:int}/{SoryType:int}")]
    [Route("/investorsclass/{CurrentPage:int}/{SoryType:int}/{SortLabel}")]
    public class InvestorsClass : BaseComponent
    {
        /// <summary>
        /// SoryType holds a MudBlazor SortDirection as an int, and SortLabel holds the column's
        /// sort label string; ServerReload writes both back whenever the table sorts.
        /// </summary>
        [Parameter] public int CurrentPage { get; set; }
        [Parameter] public int SoryType { get; set; }
        [Parameter] public string SortLabel { get; set; } = "";
        /// <summary>
        /// These three are read only once, in OnInitialized, to fill the search bar before the
        /// first load.
        /// </summary>
        [Parameter] public string searchString { get; set; }
        [Parameter] public string sDate { get; set; }
        [Parameter] public string eDate { get; set; }

        /// <summary>
        /// Set by the reference capture when the tree is built, so it stays null until the first
        /// render; the handlers that call ReloadServerData are only reachable from rendered
        /// buttons.
        /// </summary>
        MudTable<Models.WebSites.InvestorsClass> table;
        List<BreadcrumbItem> items = new List<BreadcrumbItem>();

        #region 勾選用
        /// <summary>
        /// Rows ticked in the multi-selection table; the set is replaced, not mutated, whenever the
        /// table reports a change.
        /// </summary>
        HashSet<Models.WebSites.InvestorsClass> selectedItems1 = new HashSet<Models.WebSites.InvestorsClass>();
        #endregion 勾選用

        /// <summary>
        /// 畫面配置
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // Sequence numbers in this method are fixed constants that Blazor uses to diff
            // renders, so each must stay unique and unchanged between renders; new elements need
            // new numbers rather than renumbering.
            builder.OpenComponent<PageHeader>(0);
            builder.AddAttribute(1, "items", items);
            builder.CloseComponent();
            builder.AddMarkupContent(2, "\n\n");

            builder.OpenComponent<MudContainer>(3);
            builder.AddAttribute(4, "MaxWidth", MaxWidth.False);
            builder.AddAttribute(5, "Class", "mt-4");
            builder.AddAttribute(6, "ChildContent", (RenderFragment)(container =>
            {
                container.OpenComponent<MudCard>(7);
                container.AddAttribute(8, "ChildContent", (RenderFragment)(card =>
                {
                    card.OpenComponent<MudCardContent>(9);
                    card.AddAttribute(10, "ChildContent", (RenderFragment)(cardContent =>
                    {
                        cardContent.OpenComponent<SearchBar>(11);
                        cardContent.AddAttribute(12, "ViewSearchBar", searchBar);
                        cardContent.AddAttribute(13, "DoSearch", EventCallback.Factory.Create<ViewSearchBar>(this, StartSearch));
                        cardContent.CloseComponent();
                    }));
                    card.CloseComponent();
                }));
                container.CloseComponent();
                container.AddMarkupContent(14, "\n    <br>\n    ");

                container.OpenComponent<MudTable<Models.WebSites.InvestorsClass>>(15);
                container.AddAttribute(16, "Hover", true);
                container.AddAttribute(17, "CurrentPage", CurrentPage);
                // The table asks for each page through ServerReload; the cancellation token is not
                // passed on.
                container.AddAttribute(18, "ServerData", new Func<TableState, CancellationToken, Task<TableData<Models.WebSites.InvestorsClass>>>((state, token) => ServerReload(state)));
                container.AddAttribute(19, "Dense", false);
                container.AddAttribute(20, "MultiSelection", true);
                container.AddAttribute(21, "SelectedItems", selectedItems1);
                // Storing the new set and letting the component re-render is what makes the
                // toolbar show or hide the copy button.
                container.AddAttribute(22, "SelectedItemsChanged", EventCallback.Factory.Create<HashSet<Models.WebSites.InvestorsClass>>(this, value =>
                {
                    selectedItems1 = value;
                }));

                container.AddAttribute(23, "ToolBarContent", (RenderFragment)(toolBar =>
                {
                    // The copy button appears only while at least one row is selected, because
                    // CopyCulture works on selectedItems1.
                    if (selectedItems1.Any())
                    {
                        toolBar.OpenComponent<MudButton>(24);
                        toolBar.AddAttribute(25, "Variant", Variant.Filled);
                        toolBar.AddAttribute(26, "Color", Color.Primary);
                        toolBar.AddAttribute(27, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, CopyCulture));
                        toolBar.AddAttribute(28, "ChildContent", (RenderFragment)(button => button.AddMarkupContent(29, "複製")));
                        toolBar.CloseComponent();
                    }
                    toolBar.OpenComponent<MudIconButton>(30);
                    toolBar.AddAttribute(31, "Icon", Icons.Material.Outlined.Add);
                    toolBar.AddAttribute(32, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, Add));
                    toolBar.CloseComponent();
                }));

                container.AddAttribute(33, "ColGroup", (RenderFragment)(colGroup =>
                {
                    colGroup.AddMarkupContent(34, "<col style=\"width: 10%\">\n            <col style=\"width: 60%\">\n            <col style=\"width: 10%\">\n            <col style=\"width: 10%\">\n            <col>");
                }));

                container.AddAttribute(35, "HeaderContent", (RenderFragment)(header =>
                {
                    header.OpenComponent<MudTh>(36);
                    header.AddAttribute(37, "ChildContent", (RenderFragment)(th =>
                    {
                        th.OpenComponent<MudTableSortLabel<Models.WebSites.InvestorsClass>>(38);
                        th.AddAttribute(39, "SortLabel", "InvestorsClassName");
                        th.AddAttribute(40, "ChildContent", (RenderFragment)(label => label.AddMarkupContent(41, "分類名稱")));
                        th.CloseComponent();
                    }));
                    header.CloseComponent();
                    header.AddMarkupContent(42, "\n            ");

                    header.OpenComponent<MudTh>(43);
                    header.AddAttribute(44, "ChildContent", (RenderFragment)(th =>
                    {
                        th.OpenComponent<MudTableSortLabel<Models.WebSites.InvestorsClass>>(45);
                        th.AddAttribute(46, "SortLabel", "CreatedTime");
                        th.AddAttribute(47, "ChildContent", (RenderFragment)(label => label.AddMarkupContent(48, "建立時間")));
                        th.CloseComponent();
                    }));
                    header.CloseComponent();
                    header.AddMarkupContent(49, "\n            ");

                    header.OpenComponent<MudTh>(50);
                    header.AddAttribute(51, "ChildContent", (RenderFragment)(th =>
                    {
                        th.OpenComponent<MudTableSortLabel<Models.WebSites.InvestorsClass>>(52);
                        th.AddAttribute(53, "SortLabel", "LastUpdatedTime");
                        th.AddAttribute(54, "ChildContent", (RenderFragment)(label => label.AddMarkupContent(55, "最後更新")));
                        th.CloseComponent();
                    }));
                    header.CloseComponent();
                    header.AddMarkupContent(56, "\n            ");

                    header.OpenComponent<MudTh>(57);
                    header.AddAttribute(58, "ChildContent", (RenderFragment)(th => th.AddMarkupContent(59, "動作")));
                    header.CloseComponent();
                }));

                // Each row renders name, creation date, last update date and actions; dates are
                // formatted as yyyy/MM/dd.
                container.AddAttribute(60, "RowTemplate", (RenderFragment<Models.WebSites.InvestorsClass>)(context => row =>
                {
                    row.OpenComponent<MudTd>(61);
                    row.AddAttribute(62, "DataLabel", "分類名稱");
                    row.AddAttribute(63, "ChildContent", (RenderFragment)(td => td.AddContent(64, context.InvestorsClassName)));
                    row.CloseComponent();
                    row.AddMarkupContent(65, "\n            ");

                    row.OpenComponent<MudTd>(66);
                    row.AddAttribute(67, "DataLabel", "建立時間");
                    // CreatedTime is read with .Value, so every row is expected to carry a
                    // creation time, whereas a missing LastUpdatedTime below becomes an empty
                    // cell.
                    row.AddAttribute(68, "ChildContent", (RenderFragment)(td => td.AddContent(69, context.CreatedTime.Value.ToString("yyyy/MM/dd"))));
                    row.CloseComponent();
                    row.AddMarkupContent(70, "\n            ");

                    row.OpenComponent<MudTd>(71);
                    row.AddAttribute(72, "DataLabel", "最後更新");
                    row.AddAttribute(73, "ChildContent", (RenderFragment)(td => td.AddContent(74, context.LastUpdatedTime.HasValue ? context.LastUpdatedTime.Value.ToString("yyyy/MM/dd") : "")));
                    row.CloseComponent();
                    row.AddMarkupContent(75, "\n            ");

                    row.OpenComponent<MudTd>(76);
                    row.AddAttribute(77, "DataLabel", "操作");
                    row.AddAttribute(78, "ChildContent", (RenderFragment)(td =>
                    {
                        td.OpenComponent<MudButton>(79);
                        td.AddAttribute(80, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () =>
                        {
                            // The detail path carries the row id plus the current page, sort
                            // direction and sort label, matching the segments of this page's own
                            // routes.
                            _navigation.NavigateTo($"/investorsclass/data/{context.InvestorsClassId}/{CurrentPage}/{SoryType}/{SortLabel}", false, false);
                        }));
                        td.AddAttribute(81, "ChildContent", (RenderFragment)(button => button.AddMarkupContent(82, "檢視")));
                        td.CloseComponent();
                        td.AddMarkupContent(83, "\n                ");

                        td.OpenComponent<MudTooltip>(84);
                        td.AddAttribute(85, "Text", "Delete");
                        td.AddAttribute(86, "ChildContent", (RenderFragment)(tooltip =>
                        {
                            tooltip.OpenComponent<MudIconButton>(87);
                            tooltip.AddAttribute(88, "Icon", Icons.Material.Filled.Delete);
                            // Delete receives the row object and removes by its key, not by the id
                            // used in the detail link.
                            tooltip.AddAttribute(89, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Delete(context)));
                            tooltip.CloseComponent();
                        }));
                        td.CloseComponent();
                    }));
                    row.CloseComponent();
                }));

                container.AddAttribute(90, "PagerContent", (RenderFragment)(pager =>
                {
                    pager.OpenComponent<MudTablePager>(91);
                    pager.AddAttribute(92, "PageSizeOptions", _optionsService.GetPageCount());
                    pager.CloseComponent();
                }));

                // Captures the MudTable instance so the handlers can call ReloadServerData on it.
                container.AddComponentReferenceCapture(93, reference => table = (MudTable<Models.WebSites.InvestorsClass>)reference);
                container.CloseComponent();
            }));
            builder.CloseComponent();
        }

        /// <summary>
        /// 伺服器資料需求
        /// </summary>
        /// <param name="state"></param>
        /// <returns></returns>
        private async Task<TableData<Models.WebSites.InvestorsClass>> ServerReload(TableState state)
        {
            #region Query
            // Only rows whose LCID equals the current culture's LCID are listed, so switching UI
            // culture shows a different set of rows.
            IQueryable<Models.WebSites.InvestorsClass> data = (from a in _context.InvestorsClass
                               where a.LCID == CultureInfo.CurrentCulture.LCID
                               select a).AsQueryable();

            // When the table already has a sort (the user clicked a header), it is copied into
            // SortLabel and SoryType; otherwise, on a first load from a route such as
            // /investorsclass/2/1/CreatedTime, the route's label and direction are pushed into the
            // table state so the page opens sorted by CreatedTime with direction (SortDirection)1.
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

            // Both date filters match a single calendar day, not a range: sDate filters on the
            // creation date and eDate on the last update date, and rows with no value for that
            // field drop out.
            if (searchBar.sDate != null)
            {
                data = data.Where(e => e.CreatedTime.HasValue && e.CreatedTime.Value.Date == (searchBar.sDate as DateTime?).Value.Date);
            }
            if (searchBar.eDate != null)
            {
                data = data.Where(e => e.LastUpdatedTime.HasValue && e.LastUpdatedTime.Value.Date == (searchBar.eDate as DateTime?).Value.Date);
            }
            // Keyword search is a substring match on the class name only.
            if (!string.IsNullOrEmpty(searchBar.KeyWord))
            {
                data = data.Where(e => e.InvestorsClassName.Contains(searchBar.KeyWord));
            }

            #endregion Query

            await Task.Run(() =>
            {
            });

            // The filtered query and the table state, with its sort possibly restored above, are
            // handed to ToMudTableData to build the page returned to the table.
            return data.ToMudTableData(state);
        }

        protected override void OnInitialized()
        {
            items = _commonService.GetBreadcrumbItem(83);

            // An empty searchString leaves the keyword as it was in searchBar.
            if (!String.IsNullOrEmpty(searchString))
            {
                searchBar.KeyWord = searchString;
            }
            // "@" is treated the same as an empty value; any other text goes to DateTime.Parse
            // with the current culture, which throws FormatException if it cannot be read.
            if (!String.IsNullOrEmpty(sDate) && sDate != "@")
            {
                searchBar.sDate = DateTime.Parse(sDate);
            }
            if (!String.IsNullOrEmpty(eDate) && eDate != "@")
            {
                searchBar.eDate = DateTime.Parse(eDate);
            }


            base.OnInitialized();
        }

        /// <summary>
        /// 開啟資料
        /// </summary>
        /// <returns></returns>
        private async Task Add()
        {
            await Task.Run(() =>
            {
                // A fresh GUID is used as the id in the detail path, and no page or sort segments
                // are added.
                string GUID = Guid.NewGuid().ToString();
                _navigation.NavigateTo($"/investorsclass/data/{GUID}", false, false);
            });
        }

        /// <summary>
        /// 刪除資料
        /// </summary>
        /// <param name="data"></param>
        protected async Task Delete(Models.WebSites.InvestorsClass data)
        {
            // Nothing is deleted unless the confirmation dialog closes without being cancelled.
            var dialog = _dialogService.Show<DeleteConfirmDialog>();
            var result = await dialog.Result;

            if (result.Canceled)
            {
                return;
            }

            // A separate context is built from _dbOptions and disposed when the method returns,
            // instead of using the shared _context that ServerReload reads from.
            using var entryDBContext = new Context.BrabeTiaContext(_dbOptions);

            // The Z.EntityFramework.Plus batch Delete removes every row whose InvestorsClassKey
            // matches, with no LCID condition, and runs in the database without loading the rows
            // first.
            entryDBContext.InvestorsClass.Where(e => e.InvestorsClassKey == data.InvestorsClassKey).Delete();
            entryDBContext.SaveChanges();

            // Reloads the table so the removed row disappears from the current page.
            await table.ReloadServerData();
        }

        /// <summary>
        /// 啟動搜尋功能
        /// </summary>
        protected void StartSearch(ViewSearchBar data)
        {
            // The search bar's new values replace the shared searchBar before reloading, because
            // ServerReload reads its filters from that field.
            searchBar = data;
            table.ReloadServerData();
        }

        /// <summary>
        /// 複製語系
        /// </summary>
        /// <returns></returns>
        protected async Task CopyCulture()
        {
            var dialog = _dialogService.Show<CopyCultureDialog>();
            var result = await dialog.Result;

            if (!result.Canceled)
            {
                // The dialog's Data is cast with as, so anything other than a CultureInfo arrives
                // at the copy service as null.
                System.Globalization.CultureInfo _Culture = result.Data as System.Globalization.CultureInfo;

                // All currently selected rows are passed along with the chosen culture, and the
                // returned header and message are shown to the user as they come back.
                var returnvalue = _copyCultureService.CopyInvestorsClass(_Culture, selectedItems1);

                await _dialogService.ShowMessageBox(returnvalue.Header, returnvalue.DefaultMessage, yesText: "OK", options: new DialogOptions() { NoHeader = true });

                // The table is reloaded after the message box closes; selectedItems1 is not
                // cleared here.
                await table.ReloadServerData();
            }
        }
    }
}
