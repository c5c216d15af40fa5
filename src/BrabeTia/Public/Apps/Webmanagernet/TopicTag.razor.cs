/*
 * Lists NewsTag categories of one DataType in the current UI culture as a server-paged,
 * multi-select MudTable for admins. Route segments carry the data type, page, sort values and an
 * optional parent id, so each category level has its own URL, and rows that have children link one
 * level down. OnParametersSet refreshes the parent name, breadcrumbs and options and reloads the
 * table, whose ServerData callback runs ServerReload against _context. Toolbar actions add a
 * category, filter by name and copy the selected rows to another culture. Row actions open the
 * detail page, or delete a row once checks for children and news items pass and the user confirms.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Globalization;
using System.IO;

using Blazored.LocalStorage;
using BlazorContextMenu;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Options;
using MudBlazor;

using Microsoft.Extensions.Logging;
using BrabeTia.Common;
using BrabeTia.Context;
using BrabeTia.Models.WebSites;
using System.Security.Policy;
using BrabeTia.Models.ViewModel;
using BrabeTia.Shares.Shared;
using Z.EntityFramework.Plus;

namespace BrabeTia.Public.Apps.Webmanagernet
{
    /// <summary>
    /// 主題頁面(Context)
    /// </summary>
    [Authorize(Roles = "Admin")]
    [Layout(typeof(MainLayout))]
    [Route("/topictag/{DataType:int}")]
    [Route("/topictag/{DataType:int}/{CurrentPage:int}")]
    [Route("/topictag/{DataType:int}/{CurrentPage:int}/{SoryType:int}")]
    [Route("/topictag/{DataType:int}/{CurrentPage:int}/{SoryType:int}/{SortLabel}")]
    [Route("/topictag/{DataType:int}/{CurrentPage:int}/{SoryType:int}/{SortLabel}/{ParaentId}")]
    public class TopicTag : BaseComponent
    {

        /// <summary>
        /// Set by the reference capture in BuildRenderTree, so it is null until the first render
        /// has run; OnParametersSet guards with ?. while the event handlers call it directly, since
        /// they can only fire after rendering.
        /// </summary>
        private MudTable<NewsTag> table;
        [Parameter]
        public int CurrentPage { get; set; }
        [Parameter]
        public int SoryType { get; set; }
        [Parameter]
        public string SortLabel { get; set; } = "";
        /// <summary>
        /// 資料類型
        /// </summary>
        [Parameter]
        public int DataType { get; set; } = 1;
        /// <summary>
        /// Parent category id as route text; the default empty-Guid string selects the top level.
        /// </summary>
        [Parameter]
        public string ParaentId { get; set; } = Guid.Empty.ToString();
        /// <summary>
        /// Name of the parent category, looked up in OnParametersSet and passed to PageHeader.
        /// </summary>
        private string ParaentName { get; set; } = "";
        /// <summary>
        /// 操作項目集合
        /// </summary>
        private List<BreadcrumbItem> items = new List<BreadcrumbItem>();
        protected string selectedClassId { get; set; } = Guid.Empty.ToString();
        private string searchString;
        /// <summary>
        /// Rows ticked in the table, kept in sync through SelectedItemsChanged; a non-empty set
        /// makes the copy button appear, and CopyCulture sends this set to the copy service.
        /// </summary>
        private HashSet<NewsTag> selectedItems1 = new HashSet<NewsTag>();

        /// <summary>
        /// Route segments cannot be empty, so an empty SortLabel is written as "@"; with DataType
        /// 1, page 0, sort 0 and no label, a child link becomes /topictag/1/0/0/@/{id}.
        /// </summary>
        private string SortLabelSegment => string.IsNullOrEmpty(SortLabel) ? "@" : SortLabel;

        private async Task<TableData<NewsTag>> ServerReload(TableState state)
        {
            // A null search becomes "", and Contains("") matches every name, so no search means no
            // name filter; lower-casing both sides makes the match case-insensitive.
            string keyword = (searchString ?? "").ToLower();
            // Top categories have no parent (null) or the empty Guid; so has the route without one.
            Guid parentId = string.IsNullOrEmpty(ParaentId) ? Guid.Empty : Guid.Parse(ParaentId);
            // Filters by parent, DataType and the current culture's LCID, orders by SortBy
            // ascending, then pages with a zero-based page index: PageSize 10 and Page 2 skip 20
            // rows and take rows 21 to 30.
            IQueryable<NewsTag> select = _context.NewsTag.AsNoTracking()
                                           .Where(e => (e.ParaentId ?? Guid.Empty) == parentId && e.DataType == DataType && e.LCID == CultureInfo.CurrentCulture.LCID && e.NewsTagName.ToLower().Contains(keyword))
                                           .OrderBy(e => e.SortBy)
                                           .Skip(state.PageSize * state.Page).Take(state.PageSize);
            // Left-joins the paged rows to their parent through ParaentId so a parent name can be
            // filled; DefaultIfEmpty keeps rows with no matching parent, and those get "".
            var result = from list in @select
                         join data in _context.NewsTag on list.ParaentId equals data.NewsTagId
                         into joined
                         from j in joined.DefaultIfEmpty()
                         orderby list.SortBy
                         select new NewsTag
                         {
                             // Builds new NewsTag objects; TagType is 1 for the two default
                             // category ids in Constants and 0 for every other id, and properties
                             // not listed keep their defaults.
                             NewsTagId = list.NewsTagId,
                             NewsTagKey = list.NewsTagKey,
                             NewsTagName = list.NewsTagName,
                             CourseId = list.CourseId,
                             DataType = list.DataType,
                             Description = list.Description,
                             SortBy = list.SortBy,
                             ParaentId = list.ParaentId,
                             TagType = (Constants.預設最新消息分類 == list.NewsTagId || Constants.預設主題報導分類 == list.NewsTagId)
                                       ? 1 : 0,
                             ParaentName = j == null ? "" : j.NewsTagName
                         };


            // TotalItems repeats the same filter without Skip/Take so the pager counts every
            // matching row, not just this page; both queries need the same conditions or the page
            // count stops matching the rows.
            return new TableData<NewsTag>()
            {
                Items = result.ToList(),
                TotalItems = _context.NewsTag.Where(e =>
                (e.ParaentId ?? Guid.Empty) == parentId &&
                e.DataType == DataType && e.LCID == CultureInfo.CurrentCulture.LCID
                && e.NewsTagName.ToLower().Contains(keyword)
                    ).AsNoTracking().Count()
            };
        }

        /// <summary>
        /// 頁面設定
        /// </summary>
        protected override void OnParametersSet()
        {
            // Runs on first load and again each time route values change while this component
            // stays on screen.
            base.OnParametersSet();
            // The parent name is looked up only for a real parent id; Guid.Parse needs a valid
            // Guid string here, and FirstOrDefault yields null when no tag has that id.
            if (!string.IsNullOrEmpty(ParaentId) && ParaentId != Guid.Empty.ToString())
            {
                Guid pid = Guid.Parse(ParaentId);
                ParaentName = _context.NewsTag.AsNoTracking().Where(e => e.NewsTagId == pid).Select(e => e.NewsTagName).FirstOrDefault();
            }
            // Breadcrumbs and the tag options are rebuilt on every parameter change because
            // DataType can differ from one route to the next.
            items = _commonService.GetBreadcrumbItem(PageOption.TopicTag);
            Items = _optionsService.GetNewsTagOptions(DataType, false, true, CultureInfo.CurrentCulture.LCID);
            // On the first call the table has not been captured yet, so ?. skips the call and the
            // table loads itself; on later navigations it reloads with the new route values.
            table?.ReloadServerData();
        }
        private Task OnItemChanged(BootstrapBlazor.Components.CascaderItem[] items)
        {
            // Takes the value of the last item in the cascader path, that is the deepest
            // selection; an empty array would throw, and a null Value becomes "".
            selectedClassId = items[items.Length - 1].Value ?? "";
            table.ReloadServerData();
            return Task.CompletedTask;
        }

        private async Task Add()
        {
            await Task.Run(() =>
            {
                // A new category gets a freshly generated Guid in the detail-page URL; false means
                // the navigation does not force a full page load.
                _navigation.NavigateTo($"/topictag/data/{DataType}/" +
                Guid.NewGuid().ToString()
                , false);
            });
        }

        private void OnSearch(string text)
        {
            // Stores the text that ServerReload reads, then reloads so the filter takes effect at
            // once.
            searchString = text;
            table.ReloadServerData();
        }

        /// <summary>
        /// 刪除
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        protected async Task Delete(NewsTag data)
        {
            // The first guard blocks deletion while any category names this one as its parent.
            if (_context.NewsTag.Where(e => e.ParaentId == data.NewsTagId).Any())
            {
                await _dialogService.ShowMessageBox("", "底下尚有分類，不可刪除");
                return;
            }
            // The second guard blocks deletion while any News row uses this tag's NewsTagKey; both
            // checks run before the confirm dialog opens.
            if (_context.News.Where(e => e.NewsTagKey == data.NewsTagKey).Any())
            {
                await _dialogService.ShowMessageBox("", "底下尚有項目，不可刪除");
                return;
            }
            var result = _dialogService.Show<DeleteConfirmDialog>();
            var resultResult = await result.Result;
            if (resultResult.Canceled)
            {
                return;
            }
            // Deletes through a separate context built from _dbOptions, disposed at the end of the
            // block; the filter is on NewsTagKey only, with no LCID condition, so every NewsTag
            // row sharing that key is removed.
            using (BrabeTiaContext context = new BrabeTiaContext(_dbOptions))
            {
                // Delete() is the Z.EntityFramework.Plus batch delete, which issues the DELETE
                // from the query rather than through tracked entities.
                context.NewsTag.Where(e => e.NewsTagKey == data.NewsTagKey).Delete();
                context.SaveChanges();
            }
            // Reloads so the removed row disappears and the total count updates.
            await table.ReloadServerData();
        }

        protected async Task CopyCulture()
        {
            var result = _dialogService.Show<CopyCultureDialog>();
            var resultResult = await result.Result;
            // Only a confirmed dialog goes on: its Data is read as the target CultureInfo (null if
            // it is another type) and handed with the selected rows to the copy service, whose
            // header and message are shown before the table reloads.
            if (!resultResult.Canceled)
            {
                var lcid = resultResult.Data as CultureInfo;
                ViewCopySuccess m = _copyCultureService.CopyNewsTag(lcid, selectedItems1);
                await _dialogService.ShowMessageBox(m.Header, m.DefaultMessage, "OK",
                            null, null, new DialogOptions() { NoHeader = true });
                await table.ReloadServerData();

            }
        }

        /// <summary>
        /// Builds the page by hand; RenderToolBar, RenderHeader and RenderRow use sequence numbers
        /// 17–35, 39–52 and 54–81, which fall between the numbers of the table attributes that hold
        /// them.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<PageHeader>(0);
            builder.AddAttribute(1, "items", items);
            builder.AddAttribute(2, "ParaentName", ParaentName);
            builder.CloseComponent();

            builder.OpenComponent<MudContainer>(4);
            builder.AddAttribute(5, "MaxWidth", MaxWidth.False);
            builder.AddAttribute(6, "Class", "mt-4");
            builder.AddAttribute(7, "ChildContent", (RenderFragment)(container =>
            {
                container.OpenComponent<MudTable<NewsTag>>(8);
                container.AddAttribute(9, "Hover", true);
                container.AddAttribute(10, "CurrentPage", CurrentPage);
                // MudTable passes a cancellation token, but only the TableState is handed on to
                // ServerReload.
                container.AddAttribute(11, "ServerData", new Func<TableState, CancellationToken, Task<TableData<NewsTag>>>((state, token) => ServerReload(state)));
                container.AddAttribute(12, "Dense", false);
                container.AddAttribute(13, "MultiSelection", true);
                container.AddAttribute(14, "SelectedItems", selectedItems1);
                // Together with SelectedItems this forms a two-way binding, so the field always
                // holds the table's current selection.
                container.AddAttribute(15, "SelectedItemsChanged", EventCallback.Factory.Create<HashSet<NewsTag>>(this, value =>
                {
                    selectedItems1 = value;
                }));
                container.AddAttribute(16, "ToolBarContent", (RenderFragment)RenderToolBar);
                container.AddAttribute(36, "ColGroup", (RenderFragment)(cols =>
                {
                    // The first column takes 10% of the width and the second 30%; the remaining
                    // columns share the rest.
                    cols.AddMarkupContent(37, "<col style=\"width: 10%\"><col style=\"width: 30%\"><col><col>");
                }));
                container.AddAttribute(38, "HeaderContent", (RenderFragment)RenderHeader);
                // RowTemplate is a RenderFragment<NewsTag>: given a tag, it returns a fragment
                // that renders that row through RenderRow.
                container.AddAttribute(53, "RowTemplate", (RenderFragment<NewsTag>)(tag => row => RenderRow(row, tag)));
                container.AddAttribute(82, "PagerContent", (RenderFragment)(pager =>
                {
                    pager.OpenComponent<MudTablePager>(83);
                    pager.AddAttribute(84, "PageSizeOptions", _optionsService.GetPageCount());
                    pager.CloseComponent();
                }));
                // Added after every attribute; this capture is what fills the table field.
                container.AddComponentReferenceCapture(85, value => table = (MudTable<NewsTag>)value);
                container.CloseComponent();
            }));
            builder.CloseComponent();
        }

        /// <summary>
        /// Renders the copy button (only when rows are selected), the add button, a spacer that
        /// pushes the search field to the right, then the search field.
        /// </summary>
        private void RenderToolBar(RenderTreeBuilder builder)
        {
            // Reads selectedItems1 each time the toolbar renders, so the copy button shows or
            // hides as the selection changes.
            if (selectedItems1.Any())
            {
                builder.OpenComponent<MudButton>(17);
                builder.AddAttribute(18, "Variant", Variant.Filled);
                builder.AddAttribute(19, "Color", Color.Primary);
                builder.AddAttribute(20, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, CopyCulture));
                builder.AddAttribute(21, "ChildContent", (RenderFragment)(text => text.AddMarkupContent(22, "複製")));
                builder.CloseComponent();
            }
            builder.OpenComponent<MudIconButton>(23);
            builder.AddAttribute(24, "Icon", Icons.Material.Outlined.Add);
            builder.AddAttribute(25, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, Add));
            builder.CloseComponent();

            builder.OpenComponent<MudSpacer>(27);
            builder.CloseComponent();

            builder.OpenComponent<MudTextField<string>>(29);
            // Only ValueChanged is bound, not Value, so the field keeps its own text and each
            // change goes to OnSearch.
            builder.AddAttribute(30, "ValueChanged", EventCallback.Factory.Create<string>(this, s => OnSearch(s)));
            builder.AddAttribute(31, "Placeholder", "Search");
            builder.AddAttribute(32, "Adornment", Adornment.Start);
            builder.AddAttribute(33, "AdornmentIcon", Icons.Material.Filled.Search);
            builder.AddAttribute(34, "IconSize", Size.Medium);
            builder.AddAttribute(35, "Class", "mt-0");
            builder.CloseComponent();
        }

        /// <summary>
        /// Renders three header cells; only the sort column carries a MudTableSortLabel, with the
        /// label "SortBy".
        /// </summary>
        private void RenderHeader(RenderTreeBuilder builder)
        {
            builder.OpenComponent<MudTh>(39);
            builder.AddAttribute(40, "ChildContent", (RenderFragment)(text => text.AddMarkupContent(41, "分類名稱")));
            builder.CloseComponent();

            builder.OpenComponent<MudTh>(43);
            builder.AddAttribute(44, "ChildContent", (RenderFragment)(th =>
            {
                th.OpenComponent<MudTableSortLabel<NewsTag>>(45);
                th.AddAttribute(46, "SortLabel", "SortBy");
                th.AddAttribute(47, "ChildContent", (RenderFragment)(text => text.AddMarkupContent(48, "排序")));
                th.CloseComponent();
            }));
            builder.CloseComponent();

            builder.OpenComponent<MudTh>(50);
            builder.AddAttribute(51, "ChildContent", (RenderFragment)(text => text.AddMarkupContent(52, "動作")));
            builder.CloseComponent();
        }

        /// <summary>
        /// Renders one row's three cells: name, sort value and actions.
        /// </summary>
        private void RenderRow(RenderTreeBuilder builder, NewsTag tag)
        {
            builder.OpenComponent<MudTd>(54);
            builder.AddAttribute(55, "DataLabel", "分類名稱");
            builder.AddAttribute(56, "ChildContent", (RenderFragment)(cell =>
            {
                // Runs one query per rendered row to find out whether the tag has children; if it
                // does, the name becomes a link, opened in a new tab, to this list one level down,
                // with this tag as ParaentId and the current page and sort segments.
                if (_context.NewsTag.Where(e => e.ParaentId == tag.NewsTagId).Any())
                {
                    cell.OpenElement(57, "a");
                    cell.AddAttribute(58, "style", "color: #0056b3;");
                    cell.AddAttribute(59, "target", "_blank");
                    cell.AddAttribute(60, "href", $"/topictag/{DataType}/{CurrentPage}/{SoryType}/{SortLabelSegment}/{tag.NewsTagId}");
                    cell.AddContent(61, tag.NewsTagName);
                    cell.CloseElement();
                    // The return stops the plain-text name below from also being added.
                    return;
                }
                cell.AddContent(62, tag.NewsTagName);
            }));
            builder.CloseComponent();

            builder.OpenComponent<MudTd>(64);
            builder.AddAttribute(65, "DataLabel", "排序");
            builder.AddAttribute(66, "ChildContent", (RenderFragment)(cell =>
            {
                cell.AddContent(67, (object)tag.SortBy);
            }));
            builder.CloseComponent();

            builder.OpenComponent<MudTd>(69);
            builder.AddAttribute(70, "DataLabel", "操作");
            builder.AddAttribute(71, "ChildContent", (RenderFragment)(cell =>
            {
                cell.OpenComponent<MudButton>(72);
                cell.AddAttribute(73, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () =>
                {
                    // View opens the detail page for this tag, carrying the current page and sort
                    // segments in the URL.
                    _navigation.NavigateTo($"/topictag/data/{DataType}/{tag.NewsTagId}/{CurrentPage}/{SoryType}/{SortLabelSegment}", false);
                }));
                cell.AddAttribute(74, "ChildContent", (RenderFragment)(text => text.AddMarkupContent(75, "檢視")));
                cell.CloseComponent();

                // The two default categories from Constants get no delete button; these are the
                // same ids that ServerReload marks with TagType 1.
                if (tag.NewsTagId != Constants.預設最新消息分類 && tag.NewsTagId != Constants.預設主題報導分類)
                {
                    cell.OpenComponent<MudTooltip>(76);
                    cell.AddAttribute(77, "Text", "Delete");
                    cell.AddAttribute(78, "ChildContent", (RenderFragment)(tip =>
                    {
                        tip.OpenComponent<MudIconButton>(79);
                        tip.AddAttribute(80, "Icon", Icons.Material.Filled.Delete);
                        // Clicking still goes through Delete's own checks for children and news
                        // items and its confirm dialog.
                        tip.AddAttribute(81, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Delete(tag)));
                        tip.CloseComponent();
                    }));
                    cell.CloseComponent();
                }
            }));
            builder.CloseComponent();
        }
    }
}
