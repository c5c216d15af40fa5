/*
 * Shows administrators a server-paged, sortable, multi-select table of banners for the current UI
 * culture, with a search bar above it. The table gets each page from ServerReload, which filters
 * by page group, culture, dates and keyword, and writes the sort back into the component's
 * parameters so the view link can carry it. Row buttons open the detail route or delete a banner,
 * its items and their image files after a confirmation dialog. The toolbar either starts a new
 * banner or copies the selected banners into another culture. Delete and copy both end by
 * reloading the table, and OnInitialized seeds the search model before the table's first load.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using BrabeTia.Models.WebSites;
using Microsoft.AspNetCore.Components.Authorization;
using BrabeTia.Shares.Shared;
using System.IO;
using Microsoft.AspNetCore.Authorization;
using System.Globalization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using BrabeTia.Context;
using BrabeTia.Exts;
using Z.EntityFramework.Plus;

namespace BrabeTia.Public.Apps.Webmanagernet
{
    /// <summary>
    /// Only users in the Admin role can reach this component, at /pagebanners, inside MainLayout.
    /// </summary>
    [Authorize(Roles = "Admin")]
    [Layout(typeof(MainLayout))]
    [Route("/pagebanners")]
    public class PageBanners_ : BaseComponent
    {
        /// <summary>
        /// Holds the column the list is sorted by. ServerReload updates it when the user sorts, and
        /// restores it into the table state when that state has none. The view link also embeds it.
        /// </summary>
        [Parameter]
        public string SortLabel { get; set; } = "";
        [Parameter]
        public int CurrentPage { get; set; }

        /// <summary>
        /// Integer form of MudBlazor.SortDirection, converted both ways in ServerReload. It is only
        /// read back when SortLabel is non-empty.
        /// </summary>
        [Parameter]
        public int SoryType { get; set; }
        /// <summary>
        /// When non-empty, OnInitialized copies it into the search bar's keyword.
        /// </summary>
        [Parameter]
        public string searchString { get; set; }
        /// <summary>
        /// Parsed with DateTime.Parse under the current culture. An empty value or "@" means no
        /// filter, and text that does not parse throws during initialization.
        /// </summary>
        [Parameter]
        public string sDate { get; set; }
        [Parameter]
        public string eDate { get; set; }

        /// <summary>
        /// Replaced by OnInitialized with the breadcrumb list from _commonService.
        /// </summary>
        private List<MudBlazor.BreadcrumbItem> items = new List<MudBlazor.BreadcrumbItem>();

        /// <summary>
        /// Sequence numbers are fixed literals, so the renderer can match frames between renders.
        /// The copy button's frames 23–28 appear only while rows are selected.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<PageHeader>(0);
            builder.AddAttribute(1, "items", items);
            builder.CloseComponent();

            builder.OpenComponent<MudBlazor.MudContainer>(2);
            builder.AddAttribute(3, "MaxWidth", MudBlazor.MaxWidth.False);
            builder.AddAttribute(4, "Class", "mt-4");
            builder.AddAttribute(5, "ChildContent", (RenderFragment)(containerBuilder =>
            {
                containerBuilder.OpenComponent<MudBlazor.MudCard>(6);
                containerBuilder.AddAttribute(7, "ChildContent", (RenderFragment)(cardBuilder =>
                {
                    cardBuilder.OpenComponent<MudBlazor.MudCardContent>(8);
                    cardBuilder.AddAttribute(9, "ChildContent", (RenderFragment)(contentBuilder =>
                    {
                        contentBuilder.OpenComponent<SearchBar>(10);
                        contentBuilder.AddAttribute(11, "ViewSearchBar", searchBar);
                        // A search from the bar goes to StartSearch, which swaps in the new search
                        // model and reloads the table.
                        contentBuilder.AddAttribute(12, "DoSearch", EventCallback.Factory.Create<Models.ViewModel.ViewSearchBar>(this, StartSearch));
                        contentBuilder.CloseComponent();
                    }));
                    cardBuilder.CloseComponent();
                }));
                containerBuilder.CloseComponent();

                containerBuilder.AddMarkupContent(13, "<br>");

                containerBuilder.OpenComponent<MudBlazor.MudTable<Banners>>(14);
                containerBuilder.AddAttribute(15, "Hover", true);
                containerBuilder.AddAttribute(16, "CurrentPage", CurrentPage);
                // The table calls this on paging, page-size or sort changes and on
                // ReloadServerData. The cancellation token is dropped and only the state reaches
                // ServerReload.
                containerBuilder.AddAttribute(17, "ServerData", new Func<MudBlazor.TableState, CancellationToken, Task<MudBlazor.TableData<Banners>>>((state, token) => ServerReload(state)));
                containerBuilder.AddAttribute(18, "Dense", false);
                containerBuilder.AddAttribute(19, "MultiSelection", true);
                containerBuilder.AddAttribute(20, "SelectedItems", selectedItems1);
                // The selection is bound by hand: replacing the field and re-rendering is what
                // makes the copy button show or hide.
                containerBuilder.AddAttribute(21, "SelectedItemsChanged", EventCallback.Factory.Create<HashSet<Banners>>(this, selected => { selectedItems1 = selected; }));

                containerBuilder.AddAttribute(22, "ToolBarContent", (RenderFragment)(toolBarBuilder =>
                {
                    // The copy button is shown only when at least one row is selected, because
                    // CopyCulture works on selectedItems1.
                    if (selectedItems1.Any())
                    {
                        toolBarBuilder.OpenComponent<MudBlazor.MudButton>(23);
                        toolBarBuilder.AddAttribute(24, "Variant", MudBlazor.Variant.Filled);
                        toolBarBuilder.AddAttribute(25, "Color", MudBlazor.Color.Primary);
                        toolBarBuilder.AddAttribute(26, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, new Func<Task>(CopyCulture)));
                        toolBarBuilder.AddAttribute(27, "ChildContent", (RenderFragment)(buttonBuilder => buttonBuilder.AddContent(28, "複製")));
                        toolBarBuilder.CloseComponent();
                    }

                    toolBarBuilder.OpenComponent<MudBlazor.MudIconButton>(29);
                    toolBarBuilder.AddAttribute(30, "Icon", MudBlazor.Icons.Material.Outlined.Add);
                    toolBarBuilder.AddAttribute(31, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, new Func<Task>(Add)));
                    toolBarBuilder.CloseComponent();
                }));

                containerBuilder.AddAttribute(32, "ColGroup", (RenderFragment)(colBuilder =>
                {
                    colBuilder.AddMarkupContent(33, "<col style=\"width: 10%\"><col style=\"width: 60%\"><col style=\"width: 10%\"><col style=\"width: 10%\"><col>");
                }));

                containerBuilder.AddAttribute(34, "HeaderContent", (RenderFragment)(headerBuilder =>
                {
                    headerBuilder.OpenComponent<MudBlazor.MudTh>(35);
                    headerBuilder.AddAttribute(36, "ChildContent", (RenderFragment)(thBuilder =>
                    {
                        thBuilder.OpenComponent<MudBlazor.MudTableSortLabel<Banners>>(37);
                        // The table hands these labels back as state.SortLabel, and they are
                        // stored in SortLabel and put into the view URL.
                        thBuilder.AddAttribute(38, "SortLabel", "BannerName");
                        thBuilder.AddAttribute(39, "ChildContent", (RenderFragment)(labelBuilder => labelBuilder.AddContent(40, "Banner名稱")));
                        thBuilder.CloseComponent();
                    }));
                    headerBuilder.CloseComponent();

                    headerBuilder.OpenComponent<MudBlazor.MudTh>(41);
                    headerBuilder.AddAttribute(42, "ChildContent", (RenderFragment)(thBuilder =>
                    {
                        thBuilder.OpenComponent<MudBlazor.MudTableSortLabel<Banners>>(43);
                        thBuilder.AddAttribute(44, "SortLabel", "CreatedTime");
                        thBuilder.AddAttribute(45, "ChildContent", (RenderFragment)(labelBuilder => labelBuilder.AddContent(46, "建立時間")));
                        thBuilder.CloseComponent();
                    }));
                    headerBuilder.CloseComponent();

                    headerBuilder.OpenComponent<MudBlazor.MudTh>(47);
                    headerBuilder.AddAttribute(48, "ChildContent", (RenderFragment)(thBuilder =>
                    {
                        thBuilder.OpenComponent<MudBlazor.MudTableSortLabel<Banners>>(49);
                        thBuilder.AddAttribute(50, "SortLabel", "LastUpdatedTime");
                        thBuilder.AddAttribute(51, "ChildContent", (RenderFragment)(labelBuilder => labelBuilder.AddContent(52, "最後更新")));
                        thBuilder.CloseComponent();
                    }));
                    headerBuilder.CloseComponent();

                    headerBuilder.OpenComponent<MudBlazor.MudTh>(53);
                    headerBuilder.AddAttribute(54, "ChildContent", (RenderFragment)(thBuilder => thBuilder.AddContent(55, "動作")));
                    headerBuilder.CloseComponent();
                }));

                containerBuilder.AddAttribute(56, "RowTemplate", (RenderFragment<Banners>)(banner => rowBuilder =>
                {
                    rowBuilder.OpenComponent<MudBlazor.MudTd>(57);
                    rowBuilder.AddAttribute(58, "DataLabel", "Banner名稱");
                    rowBuilder.AddAttribute(59, "ChildContent", (RenderFragment)(tdBuilder => tdBuilder.AddContent(60, banner.BannerName)));
                    rowBuilder.CloseComponent();

                    rowBuilder.OpenComponent<MudBlazor.MudTd>(61);
                    rowBuilder.AddAttribute(62, "DataLabel", "建立時間");
                    // Dates are shown as yyyy/MM/dd.
                    rowBuilder.AddAttribute(63, "ChildContent", (RenderFragment)(tdBuilder => tdBuilder.AddContent(64, banner.CreatedTime.Value.ToString("yyyy/MM/dd"))));
                    rowBuilder.CloseComponent();

                    rowBuilder.OpenComponent<MudBlazor.MudTd>(65);
                    rowBuilder.AddAttribute(66, "DataLabel", "最後更新");
                    // A banner that was never updated shows an empty cell instead of a date.
                    rowBuilder.AddAttribute(67, "ChildContent", (RenderFragment)(tdBuilder => tdBuilder.AddContent(68, banner.LastUpdatedTime.HasValue ? banner.LastUpdatedTime.Value.ToString("yyyy/MM/dd") : "")));
                    rowBuilder.CloseComponent();

                    rowBuilder.OpenComponent<MudBlazor.MudTd>(69);
                    rowBuilder.AddAttribute(70, "DataLabel", "操作");
                    rowBuilder.AddAttribute(71, "ChildContent", (RenderFragment)(tdBuilder =>
                    {
                        tdBuilder.OpenComponent<MudBlazor.MudButton>(72);
                        tdBuilder.AddAttribute(73, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, new Action(() =>
                        {
                            // Puts the banner id, current page, sort direction and sort label into
                            // the detail route. For example, page 2 sorted by CreatedTime gives
                            // /pagebanners/data/{id}/2/{direction}/CreatedTime.
                            _navigation.NavigateTo($"/pagebanners/data/{banner.BannerId}/{CurrentPage}/{SoryType}/{SortLabel}");
                        })));
                        tdBuilder.AddAttribute(74, "ChildContent", (RenderFragment)(buttonBuilder => buttonBuilder.AddContent(75, "檢視")));
                        tdBuilder.CloseComponent();

                        tdBuilder.OpenComponent<MudBlazor.MudTooltip>(76);
                        tdBuilder.AddAttribute(77, "Text", "Delete");
                        tdBuilder.AddAttribute(78, "ChildContent", (RenderFragment)(tooltipBuilder =>
                        {
                            tooltipBuilder.OpenComponent<MudBlazor.MudIconButton>(79);
                            tooltipBuilder.AddAttribute(80, "Icon", MudBlazor.Icons.Material.Filled.Delete);
                            // The lambda captures this row's banner, so each delete button acts on
                            // its own row.
                            tooltipBuilder.AddAttribute(81, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, new Func<Task>(() => Delete(banner))));
                            tooltipBuilder.CloseComponent();
                        }));
                        tdBuilder.CloseComponent();
                    }));
                    rowBuilder.CloseComponent();
                }));

                containerBuilder.AddAttribute(82, "PagerContent", (RenderFragment)(pagerBuilder =>
                {
                    pagerBuilder.OpenComponent<MudBlazor.MudTablePager>(83);
                    // The page-size choices come from _optionsService, not from the table
                    // defaults.
                    pagerBuilder.AddAttribute(84, "PageSizeOptions", _optionsService.GetPageCount());
                    pagerBuilder.CloseComponent();
                }));

                // Captures the table instance for Delete, StartSearch and CopyCulture. It stays
                // null until the first render completes.
                containerBuilder.AddComponentReferenceCapture(85, value => table = (MudBlazor.MudTable<Banners>)value);
                containerBuilder.CloseComponent();
            }));
            builder.CloseComponent();
        }

        private async Task<MudBlazor.TableData<Banners>> ServerReload(MudBlazor.TableState state)
        {
            // Lists only banners with PageGroupType 1 whose LCID matches the current UI culture,
            // so changing the culture changes the whole set.
            var data = _context.Banners.Where(a => a.PageGroupType == 1 && a.LCID == CultureInfo.CurrentCulture.LCID).AsQueryable();

            // A sort chosen by the user wins and is remembered. For example, clicking Banner名稱
            // ascending stores "BannerName" and (int)Ascending. On a later load whose state has no
            // label, those two values are written back into the state.
            if (!string.IsNullOrEmpty(state.SortLabel))
            {
                SortLabel = state.SortLabel;
                SoryType = Convert.ToInt32(state.SortDirection);
            }
            else if (!string.IsNullOrEmpty(SortLabel))
            {
                state.SortLabel = SortLabel;
                state.SortDirection = (MudBlazor.SortDirection)SoryType;
            }

            // Each date filter matches one calendar day, not a range. sDate is compared with the
            // creation date and eDate with the last-update date, and rows with a null date drop
            // out whenever that filter is set.
            if (searchBar.sDate != null)
            {
                data = data.Where(e =>
                    e.CreatedTime.HasValue && e.CreatedTime.Value.Date == searchBar.sDate.Value.Date);
            }

            if (searchBar.eDate != null)
            {
                data = data.Where(e =>
                    e.LastUpdatedTime.HasValue && e.LastUpdatedTime.Value.Date == searchBar.eDate.Value.Date);
            }

            if (!string.IsNullOrEmpty(searchBar.KeyWord))
            {
                // The keyword is a substring match on BannerName, run by the database provider.
                data = data.Where(e => e.BannerName.Contains(searchBar.KeyWord));
            }

            await Task.Run(() => { });

            // Paging and sorting of the filtered query are left to ToMudTableData, using the table
            // state.
            return data.ToMudTableData(state);
        }

        private HashSet<Banners> selectedItems1 = new HashSet<Banners>();
        /// <summary>
        /// This runs before the first render, so the search model is seeded before the table asks
        /// for its first page.
        /// </summary>
        protected override void OnInitialized()
        {
            // Loads the breadcrumb trail for this page from _commonService.
            items = _commonService.GetBreadcrumbItem(83);

            if (!string.IsNullOrEmpty(searchString))
            {
                searchBar.KeyWord = searchString;
            }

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

        MudBlazor.MudTable<Banners> table;

        /// <summary>
        /// Opens the detail route with a fresh Guid as the id and without the page or sort
        /// segments.
        /// </summary>
        private async Task Add()
        {
            await Task.Run(() => { _navigation.NavigateTo($"/pagebanners/data/{Guid.NewGuid().ToString()}"); });
        }

        /// <summary>
        /// Asks for confirmation first; a cancelled dialog leaves everything untouched.
        /// </summary>
        protected async Task Delete(Banners data)
        {
            var result = await _dialogService.Show<DeleteConfirmDialog>().Result;
            if (result.Canceled)
                return;

            // Uses its own short-lived context built from _dbOptions, which is disposed once the
            // deletes finish.
            using (BrabeTiaContext context = new BrabeTiaContext(_dbOptions))
            {
                // For each item of the banner, looks up its image record. If one exists, the file
                // at SavePath is removed from disk when present, and then the record is deleted.
                foreach (var item in context.BannerItems.Where(e => e.BannerId == data.BannerId))
                {
                    var getFileData = context.ResourceImagesFiles.Where(e => e.ResourceImagesFilesId == item.ResourceImagesFilesId).FirstOrDefault();

                    if (getFileData != null)
                    {
                        if (File.Exists(getFileData.SavePath))
                        {
                            File.Delete(getFileData.SavePath);
                        }

                        // The Z.EntityFramework.Plus Delete runs at once as a batch statement,
                        // bypassing change tracking.
                        context.ResourceImagesFiles.Where(e => e.ResourceImagesFilesId == item.ResourceImagesFilesId).Delete();
                    }
                }

                // Removes the banner rows sharing this BannerKey, then every item with this
                // BannerId.
                context.Banners.Where(e => e.BannerKey == data.BannerKey).Delete();
                context.BannerItems.Where(e => e.BannerId == data.BannerId).Delete();
                context.SaveChanges();
            }

            // Reloads the table so the deleted row disappears, keeping the current page and sort
            // state.
            await table.ReloadServerData();
        }

        /// <summary>
        /// Replaces the whole search model with the bar's values and asks the table for fresh data,
        /// which ServerReload then filters.
        /// </summary>
        protected void StartSearch(Models.ViewModel.ViewSearchBar data)
        {
            searchBar = data;
            table.ReloadServerData();
        }

        /// <summary>
        /// Opens a dialog that returns the target culture, then copies the selected banners into it
        /// through _copyCultureService.
        /// </summary>
        protected async Task CopyCulture()
        {
            var result = await _dialogService.Show<CopyCultureDialog>().Result;

            if (!result.Canceled)
            {
                // If the dialog's Data is not a CultureInfo, `as` yields null, and that null is
                // passed on to CopyBanner.
                var data = result.Data as CultureInfo;

                var returnMessage = _copyCultureService.CopyBanner(data, selectedItems1);

                // Shows the service's returned header and message in a header-less box with a
                // single OK button.
                await _dialogService.ShowMessageBox(
                    title: returnMessage.Header,
                    message: returnMessage.DefaultMessage,
                    yesText: "OK", options: new MudBlazor.DialogOptions { NoHeader = true });

                // Reloads the table after the user dismisses the message, so copies made into the
                // current culture show up.
                await table.ReloadServerData();
            }
        }
    }
}
