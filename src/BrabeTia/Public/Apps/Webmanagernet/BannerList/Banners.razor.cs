/*
 * Admin page that lists the current culture's banners in a server-paged MudBlazor table, with
 * search, sorting, view, add, delete and copy-to-culture actions. BuildRenderTree lays out the
 * page by hand, and the table calls ServerReload for each page it shows. ServerReload filters
 * _context.Banners by culture and by the search bar, and applies the sort state. Route values for
 * page, sort direction and sort label, plus search parameters read once in OnInitialized, seed
 * that state. Delete, StartSearch and CopyCulture each end by asking the captured table reference
 * to reload.
 */
using BrabeTia.Exts;
using BrabeTia.Models.ViewModel;
using BrabeTia.Models.WebSites;
using BrabeTia.Shares.Shared;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Routing;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.AspNetCore.Http;
using MudBlazor;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Z.EntityFramework.Plus;
using BannerModel = BrabeTia.Models.WebSites.Banners;

namespace BrabeTia.Public.Apps.Webmanagernet.BannerList
{
    [Authorize(Roles = "Admin")]
    [Layout(typeof(MainLayout))]
    [Route("/banner")]
    [Route("/banner/{CurrentPage:int}")]
    [Route("/banner/{CurrentPage:int}/{SoryType:int}")]
    [Route("/banner/{CurrentPage:int}/{SoryType:int}/{SortLabel}")]
    public class Banners : BaseComponent
    {
        [Parameter]
        public int CurrentPage { get; set; }

        /// <summary>
        /// Holds the sort column across navigation. It is filled from the route, or from the table
        /// whenever the user sorts, and is written back into the view link.
        /// </summary>
        [Parameter] public string SortLabel { get; set; } = "";
        /// <summary>
        /// Sort direction stored as an int so it fits the route. ServerReload casts it straight to
        /// SortDirection, so it must be a defined value of that enum.
        /// </summary>
        [Parameter]
        public int SoryType { get; set; }
        /// <summary>
        /// Seeds searchBar.KeyWord in OnInitialized. It is not part of any route template, so it
        /// only arrives when set as a component parameter.
        /// </summary>
        [Parameter]
        public string searchString { get; set; }
        /// <summary>
        /// Date text for the created-date filter. It is parsed once in OnInitialized, and "@" is
        /// treated like an empty value.
        /// </summary>
        [Parameter]
        public string sDate { get; set; }
        [Parameter]
        public string eDate { get; set; }

        /// <summary>
        /// Set by the reference capture at the end of the table markup, so it stays null until the
        /// first render. Delete, StartSearch and CopyCulture call ReloadServerData on it.
        /// </summary>
        MudTable<BannerModel> table;
        /// <summary>
        /// Bound two-way to the table's multi-selection. It decides whether the copy button appears
        /// and is the set handed to CopyBanner.
        /// </summary>
        private HashSet<BannerModel> selectedItems1 = new HashSet<BannerModel>();
        private List<BreadcrumbItem> items = new List<BreadcrumbItem>();

        /// <summary>
        /// Builds the markup in code. Each sequence number must stay fixed for its source position
        /// so the renderer can diff correctly; the gaps between numbers are harmless.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<PageHeader>(0);
            builder.AddAttribute(1, "items", items);
            builder.CloseComponent();
            builder.OpenComponent<MudContainer>(3);
            builder.AddAttribute(4, "MaxWidth", MaxWidth.False);
            builder.AddAttribute(5, "Class", "mt-4");
            builder.AddAttribute(6, "ChildContent", (RenderFragment)(container =>
            {
                container.OpenComponent<MudCard>(7);
                container.AddAttribute(8, "ChildContent", (RenderFragment)(card =>
                {
                    card.OpenComponent<MudCardContent>(9);
                    card.AddAttribute(10, "ChildContent", (RenderFragment)(content =>
                    {
                        content.OpenComponent<SearchBar>(11);
                        content.AddAttribute(12, "ViewSearchBar", searchBar);
                        // Search results come back through StartSearch, which swaps in the new
                        // searchBar and reloads the table.
                        content.AddAttribute(13, "DoSearch", EventCallback.Factory.Create<ViewSearchBar>(this, StartSearch));
                        content.CloseComponent();
                    }));
                    card.CloseComponent();
                }));
                container.CloseComponent();
                container.AddMarkupContent(14, "<br>");

                container.OpenComponent<MudTable<BannerModel>>(15);
                // The route page number sets the table's starting page; with the bare /banner
                // route it stays 0.
                container.AddAttribute(16, "CurrentPage", CurrentPage);
                container.AddAttribute(17, "Hover", true);
                // The cancellation token is ignored, so each page request runs ServerReload with
                // the table state alone.
                container.AddAttribute(18, "ServerData", new Func<TableState, CancellationToken, Task<TableData<BannerModel>>>((state, token) => ServerReload(state)));
                container.AddAttribute(19, "Dense", false);
                container.AddAttribute(20, "MultiSelection", true);
                container.AddAttribute(21, "SelectedItems", selectedItems1);
                container.AddAttribute(22, "SelectedItemsChanged", EventCallback.Factory.Create<HashSet<BannerModel>>(this, value => selectedItems1 = value));
                container.AddAttribute(23, "ToolBarContent", (RenderFragment)(toolbar =>
                {
                    // The copy button is rendered only while at least one row is selected. The
                    // toolbar re-renders after SelectedItemsChanged updates selectedItems1.
                    if (selectedItems1.Any())
                    {
                        toolbar.OpenComponent<MudButton>(24);
                        toolbar.AddAttribute(25, "Variant", Variant.Filled);
                        toolbar.AddAttribute(26, "Color", Color.Primary);
                        toolbar.AddAttribute(27, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, CopyCulture));
                        toolbar.AddAttribute(28, "ChildContent", (RenderFragment)(b => b.AddMarkupContent(29, "複製")));
                        toolbar.CloseComponent();
                    }
                    toolbar.OpenComponent<MudIconButton>(30);
                    toolbar.AddAttribute(31, "Icon", Icons.Material.Outlined.Add);
                    toolbar.AddAttribute(32, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, Add));
                    toolbar.CloseComponent();
                }));
                container.AddAttribute(33, "ColGroup", (RenderFragment)(cols =>
                {
                    cols.AddMarkupContent(34, "<col style=\"width: 10%\">\n            <col style=\"width: 60%\">\n            <col style=\"width: 10%\">\n            <col style=\"width: 10%\">\n            <col>");
                }));
                container.AddAttribute(35, "HeaderContent", (RenderFragment)(header =>
                {
                    header.OpenComponent<MudTh>(36);
                    header.AddAttribute(37, "ChildContent", (RenderFragment)(th =>
                    {
                        th.OpenComponent<MudTableSortLabel<BannerModel>>(38);
                        th.AddAttribute(39, "SortLabel", "BannerName");
                        th.AddAttribute(40, "ChildContent", (RenderFragment)(b => b.AddMarkupContent(41, "Banner名稱")));
                        th.CloseComponent();
                    }));
                    header.CloseComponent();

                    header.OpenComponent<MudTh>(43);
                    header.AddAttribute(44, "ChildContent", (RenderFragment)(th =>
                    {
                        th.OpenComponent<MudTableSortLabel<BannerModel>>(45);
                        th.AddAttribute(46, "SortLabel", "CreatedTime");
                        th.AddAttribute(47, "ChildContent", (RenderFragment)(b => b.AddMarkupContent(48, "建立時間")));
                        th.CloseComponent();
                    }));
                    header.CloseComponent();

                    header.OpenComponent<MudTh>(50);
                    header.AddAttribute(51, "ChildContent", (RenderFragment)(th =>
                    {
                        th.OpenComponent<MudTableSortLabel<BannerModel>>(52);
                        th.AddAttribute(53, "SortLabel", "LastUpdatedTime");
                        th.AddAttribute(54, "ChildContent", (RenderFragment)(b => b.AddMarkupContent(55, "最後更新")));
                        th.CloseComponent();
                    }));
                    header.CloseComponent();

                    header.OpenComponent<MudTh>(57);
                    header.AddAttribute(58, "ChildContent", (RenderFragment)(b => b.AddMarkupContent(59, "動作")));
                    header.CloseComponent();
                }));
                container.AddAttribute(60, "RowTemplate", (RenderFragment<BannerModel>)(context => row =>
                {
                    row.OpenComponent<MudTd>(61);
                    row.AddAttribute(62, "DataLabel", "Banner名稱");
                    row.AddAttribute(63, "ChildContent", (RenderFragment)(b => b.AddContent(64, context.BannerName)));
                    row.CloseComponent();

                    row.OpenComponent<MudTd>(66);
                    row.AddAttribute(67, "DataLabel", "建立時間");
                    // CreatedTime is read with .Value, so every listed row is expected to carry
                    // it. Only LastUpdatedTime is null-checked and shown blank when missing.
                    row.AddAttribute(68, "ChildContent", (RenderFragment)(b => b.AddContent(69, context.CreatedTime.Value.ToString("yyyy/MM/dd"))));
                    row.CloseComponent();

                    row.OpenComponent<MudTd>(71);
                    row.AddAttribute(72, "DataLabel", "最後更新");
                    row.AddAttribute(73, "ChildContent", (RenderFragment)(b => b.AddContent(74, context.LastUpdatedTime.HasValue ? context.LastUpdatedTime.Value.ToString("yyyy/MM/dd") : "")));
                    row.CloseComponent();

                    row.OpenComponent<MudTd>(76);
                    row.AddAttribute(77, "DataLabel", "操作");
                    row.AddAttribute(78, "ChildContent", (RenderFragment)(td =>
                    {
                        td.OpenComponent<MudButton>(79);
                        td.AddAttribute(80, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () =>
                        {
                            // Carries the list's page and sort into the detail URL. For example,
                            // page 2, direction 1 and label "BannerName" give
                            // /banner/data/{id}/2/1/BannerName; with an empty SortLabel the URL
                            // ends in a slash.
                            _navigation.NavigateTo("/banner/data/" + context.BannerId.ToString() + "/" + CurrentPage.ToString() + "/" + SoryType.ToString() + "/" + SortLabel, false);
                        }));
                        td.AddAttribute(81, "ChildContent", (RenderFragment)(b => b.AddMarkupContent(82, "檢視")));
                        td.CloseComponent();

                        td.OpenComponent<MudTooltip>(84);
                        td.AddAttribute(85, "Text", "Delete");
                        td.AddAttribute(86, "ChildContent", (RenderFragment)(tip =>
                        {
                            tip.OpenComponent<MudIconButton>(87);
                            tip.AddAttribute(88, "Icon", Icons.Material.Filled.Delete);
                            // Passes the row's own banner so Delete knows both its BannerId and
                            // BannerKey.
                            tip.AddAttribute(89, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, new Func<Task>(() => Delete(context))));
                            tip.CloseComponent();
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
                container.AddComponentReferenceCapture(93, value => table = (MudTable<BannerModel>)value);
                container.CloseComponent();
            }));
            builder.CloseComponent();
        }

        private async Task<TableData<BannerModel>> ServerReload(TableState state)
        {
            // Base query: only rows with PageGroupType 0 and an LCID equal to the current thread
            // culture's. Switching the UI culture therefore switches which banners are listed.
            IQueryable<BannerModel> data = _context.Banners.Where(a=>a.PageGroupType ==0 && a.LCID == System.Globalization.CultureInfo.CurrentCulture.LCID).AsQueryable();

            // The table's own sort wins and is copied into the parameters so the view link can
            // carry it. Only when the table has no sort yet, as on first load from a sorted URL,
            // are the route values pushed into the state.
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

            // The start date matches creation on that same calendar day only, not from that day
            // onward.
            if (searchBar.sDate.HasValue)
            {
                data = data.Where(e => e.CreatedTime.HasValue && e.CreatedTime.Value.Date == searchBar.sDate.Value.Date);
            }

            if (searchBar.eDate.HasValue)
            {
                // The end date likewise matches LastUpdatedTime on exactly that day, so rows never
                // updated are dropped whenever it is set.
                data = data.Where(e => e.LastUpdatedTime.HasValue && e.LastUpdatedTime.Value.Date == searchBar.eDate.Value.Date);
            }
            if (!string.IsNullOrEmpty(searchBar.KeyWord))
            {
                // Keyword filter is a substring match on BannerName and is combined with any date
                // filters.
                data = data.Where(e=> e.BannerName.Contains(searchBar.KeyWord));
            }

            await Task.Run(() => {
                return;
            });

            // The filtered query and the possibly updated state go to ToMudTableData, which builds
            // the page the table shows.
            return data.ToMudTableData(state);
        }


        protected override void OnInitialized()
        {
            // Breadcrumb trail fetched by key 83 and passed to PageHeader.
            items = _commonService.GetBreadcrumbItem(83);

            if (!string.IsNullOrEmpty(searchString))
            {
                searchBar.KeyWord = searchString;
            }

            if (!string.IsNullOrEmpty(sDate) && sDate != "@")
            {
                // DateTime.Parse runs with the current culture and throws on text it cannot read,
                // which stops initialization.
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
            await Task.Run(() => {
                // A fresh Guid in the data route stands for the id of a banner that does not exist
                // yet.
                _navigation.NavigateTo("/banner/data/"+Guid.NewGuid().ToString(),  false);
            });
        }

        protected async Task Delete(BannerModel data)
        {
            // Nothing is touched unless the confirmation dialog returns without being canceled.
            var dialog = await _dialogService.Show<DeleteConfirmDialog>().Result;
            if (dialog.Canceled)
            {
                return;
            }
            // Uses its own context built from _dbOptions, disposed when the method ends, rather
            // than the shared _context.
            using var _db = new Context.BrabeTiaContext(_dbOptions);
            // Image files are handled first, because finding them needs the BannerItems rows that
            // are removed later.
            foreach (var item in _db.BannerItems.Where(e => e.BannerId == data.BannerId)){
                var files = _db.ResourceImagesFiles.Where(e => e.ResourceImagesFilesId == item.ResourceImagesFilesId).FirstOrDefault();
                if (files != null)
                {
                    // The file on disk is removed only if its SavePath exists, and then its
                    // ResourceImagesFiles row is removed by the batch Delete.
                    if (File.Exists(files.SavePath))
                    {
                        File.Delete(files.SavePath);
                    }
                    _db.ResourceImagesFiles.Where(e => e.ResourceImagesFilesId == item.ResourceImagesFilesId).Delete();
                }
            }

            
            // Banners rows are matched by BannerKey, so every row sharing that key is removed.
            // BannerItems are matched only by this row's BannerId.
            _db.Banners.Where(e => e.BannerKey == data.BannerKey).Delete();
            _db.BannerItems.Where(e => e.BannerId == data.BannerId).Delete();
            _db.SaveChanges();
            // Reloading reruns ServerReload so the deleted row leaves the current page.
            await table.ReloadServerData();
        }

        protected void StartSearch(ViewSearchBar data)
        {
            searchBar = data;
            // The reload reads the searchBar just assigned, so the assignment must come first.
            table.ReloadServerData();
        }

        protected async Task CopyCulture()
        {
            DialogResult dialog = await _dialogService.Show<CopyCultureDialog>().Result;
            if (!dialog.Canceled)
            {
                // The dialog's Data is expected to be a CultureInfo; the "as" cast yields null for
                // anything else.
                System.Globalization.CultureInfo cultureInfo = dialog.Data as System.Globalization.CultureInfo;
                // Copies the currently selected banners into the chosen culture. The returned
                // header and message are shown as given, and the table is reloaded afterward.
                var result = _copyCultureService.CopyBanner(cultureInfo, selectedItems1);
                await _dialogService.ShowMessageBox(
                    result.Header,
                    result.DefaultMessage, yesText: "OK", options: new DialogOptions() { NoHeader = true });
                await table.ReloadServerData();
            }
        }

    }
}
