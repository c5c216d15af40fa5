/*
 * Admin page that edits the per-culture FAQ metadata and lists question-and-answer records of type
 * 0 for the current culture in a server-paged table. BuildRenderTree builds the markup by hand:
 * first a FAQ card whose fields write into faqSetting and save through OnSend, then a MudTable
 * that pulls its rows from ServerReload. Route parameters carry the page, sort direction and sort
 * label, and ServerReload keeps them in step with the table state so ordering comes back when the
 * user returns from the detail page. Row and toolbar actions change data and then reload the table
 * through the captured table reference, which exists only after the first render.
 */
namespace BrabeTia.Public.Apps.Webmanagernet
{
    using BrabeTia.Context;
    using BrabeTia.Exts;
    using BrabeTia.Models.Core;
    using BrabeTia.Models.WebSites;
    using BrabeTia.Shares.Shared;
    using Microsoft.AspNetCore.Authorization;
    using Microsoft.AspNetCore.Components;
    using Microsoft.AspNetCore.Components.Rendering;
    using Microsoft.AspNetCore.Components.Web;
    using Microsoft.EntityFrameworkCore;
    using Microsoft.EntityFrameworkCore.Storage;
    using MudBlazor;
    using MudBlazor.Interfaces;
    using System.Globalization;
    using System.Linq.Expressions;
    using Z.EntityFramework.Plus;
    using System.Collections.Generic;
  
    /// <summary>
    /// The three optional segments are positional, so a sort label can only be given together with
    /// a page and a sort type.
    /// </summary>
    [Authorize(Roles = "Admin")]
    [Layout(typeof(MainLayout))]
    [Route("/qamanagerent")]
    [Route("/qamanagerent/{CurrentPage:int}")]
    [Route("/qamanagerent/{CurrentPage:int}/{SoryType:int}")]
    [Route("/qamanagerent/{CurrentPage:int}/{SoryType:int}/{SortLabel}")]
    public class QAManagerent : BaseComponent
    {
        /// <summary>
        /// Passed to the table's CurrentPage and echoed into detail links so the list can be
        /// reopened on the same page.
        /// </summary>
        [Parameter]
        public int CurrentPage { get; set; }

        /// <summary>
        /// Integer form of the table's SortDirection; ServerReload casts it both ways, so its
        /// values must match that enum's numbering.
        /// </summary>
        [Parameter]
        public int SoryType { get; set; }

        /// <summary>
        /// Column label of the last sort; empty means there is no sort to restore.
        /// </summary>
        [Parameter]
        public string SortLabel { get; set; } = "";

        /// <summary>
        /// Set by the component reference capture in RenderTable and null until the table has
        /// rendered once, so every handler that reloads the table relies on that first render.
        /// </summary>
        private MudTable<QAndARecord> table;
        /// <summary>
        /// Title filter read by ServerReload; null or empty means no filter.
        /// </summary>
        private string searchString;

        protected AppSetting appSetting { get; set; } = new AppSetting();
        /// <summary>
        /// Entry being edited for the current culture; OnInitialized makes it either the matching
        /// item of faqSettingList or a new one that OnSend adds.
        /// </summary>
        protected FaqSetting faqSetting { get; set; } = new FaqSetting();

        /// <summary>
        /// After OnInitialized this is the same list object as appSetting.FaqSetting, so edits made
        /// through faqSetting change it in place.
        /// </summary>
        protected List<FaqSetting> faqSettingList { get; set; } = new List<FaqSetting>();

        /// <summary>
        /// Sequence numbers are scoped to each fragment, which is why nested lambdas restart at 0;
        /// they must stay fixed literals so the renderer's diff can match frames between renders.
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
                // RenderFaqCard draws the three text fields and the save button into the card.
                container.AddAttribute(1, "ChildContent", (RenderFragment)RenderFaqCard);
                container.CloseComponent();
                container.AddMarkupContent(2, "<br>");
                // The table is added as a fragment so RenderTable runs inside the container's
                // builder.
                container.AddContent(3, (RenderFragment)RenderTable);
            }));
            builder.CloseComponent();
        }

        private void RenderFaqCard(RenderTreeBuilder card)
        {
            card.OpenComponent<MudCardHeader>(0);
            card.AddAttribute(1, "ChildContent", (RenderFragment)(header => header.AddContent(0, "FAQ設定")));
            card.CloseComponent();

            card.OpenComponent<MudCardContent>(2);
            card.AddAttribute(3, "ChildContent", (RenderFragment)(content =>
            {
                // Each field gets the current value and a setter lambda; typing runs the setter,
                // which writes straight into faqSetting, and nothing is persisted until OnSend.
                // The lengths in the labels are advice only and are not enforced here.
                content.AddContent(0, FaqTextField("標題(建議27個中文字 或是 54個英文字)", faqSetting.FaqTitle, value => faqSetting.FaqTitle = value));
                content.AddContent(1, FaqTextField("關鍵字", faqSetting.FaqKeyWords, value => faqSetting.FaqKeyWords = value));
                content.AddContent(2, FaqTextField("描述(建議75個中文字 或是 150個英文字)", faqSetting.FaqDesc, value => faqSetting.FaqDesc = value));
            }));
            card.CloseComponent();

            card.OpenComponent<MudPaper>(4);
            card.AddAttribute(5, "Class", "pa-4 justify-center my-4 mud-text-align-center");
            card.AddAttribute(6, "ChildContent", (RenderFragment)(paper =>
            {
                paper.OpenComponent<MudButton>(0);
                paper.AddAttribute(1, "Variant", Variant.Filled);
                paper.AddAttribute(2, "Color", Color.Primary);
                // Saving persists the whole appSetting object, not only the FAQ fields.
                paper.AddAttribute(3, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OnSend));
                paper.AddAttribute(4, "ChildContent", (RenderFragment)(text => text.AddContent(0, "儲存")));
                paper.CloseComponent();
            }));
            card.CloseComponent();
        }

        /// <summary>
        /// Returns a fragment so the three fields share one layout; the value is captured at render
        /// time, so the field shows faqSetting as of the last render.
        /// </summary>
        private RenderFragment FaqTextField(string label, string value, Action<string> setValue) => field =>
        {
            field.OpenComponent<MudTextField<string>>(0);
            field.AddAttribute(1, "Label", label);
            field.AddAttribute(2, "Lines", 1);
            field.AddAttribute(3, "Value", value);
            // An EventCallback created on this component re-renders it after setValue runs, which
            // refreshes the captured value.
            field.AddAttribute(4, "ValueChanged", EventCallback.Factory.Create<string>(this, setValue));
            field.CloseComponent();
        };

        private void RenderTable(RenderTreeBuilder builder)
        {
            builder.OpenComponent<MudTable<QAndARecord>>(0);
            builder.AddAttribute(1, "Hover", true);
            builder.AddAttribute(2, "CurrentPage", CurrentPage);
            // The table's cancellation token is dropped, so a reload cannot be cancelled through
            // it.
            builder.AddAttribute(3, "ServerData", new Func<TableState, CancellationToken, Task<TableData<QAndARecord>>>((state, token) => ServerReload(state)));
            builder.AddAttribute(4, "Dense", false);
            builder.AddAttribute(5, "MultiSelection", true);
            // Selection is two-way bound: SelectedItemsChanged replaces selectedItems1, and the
            // toolbar's copy button appears once a row is ticked.
            builder.AddAttribute(6, "SelectedItems", selectedItems1);
            builder.AddAttribute(7, "SelectedItemsChanged", EventCallback.Factory.Create<HashSet<QAndARecord>>(this, value => selectedItems1 = value));
            builder.AddAttribute(8, "ToolBarContent", (RenderFragment)RenderToolBar);
            builder.AddAttribute(9, "ColGroup", (RenderFragment)(cols => cols.AddMarkupContent(0,
                "<col style=\"width: 10%\"><col style=\"width: 40%\"><col style=\"width: 20%\"><col style=\"width: 20%\"><col>")));
            builder.AddAttribute(10, "HeaderContent", (RenderFragment)RenderHeader);
            builder.AddAttribute(11, "RowTemplate", (RenderFragment<QAndARecord>)RenderRow);
            builder.AddAttribute(12, "PagerContent", (RenderFragment)(pager =>
            {
                pager.OpenComponent<MudTablePager>(0);
                // The page size choices come from the options service.
                pager.AddAttribute(1, "PageSizeOptions", _optionsService.GetPageCount());
                pager.CloseComponent();
            }));
            // Captures the rendered MudTable so OnSearch, Delete, CopyData and CopyCulture can
            // call ReloadServerData.
            builder.AddComponentReferenceCapture(13, reference => table = (MudTable<QAndARecord>)reference);
            builder.CloseComponent();
        }

        private void RenderToolBar(RenderTreeBuilder toolbar)
        {
            // The copy-to-culture button appears only while at least one row is selected;
            // CopyCulture then works on selectedItems1.
            if (selectedItems1.Any())
            {
                toolbar.OpenComponent<MudButton>(0);
                toolbar.AddAttribute(1, "Variant", Variant.Filled);
                toolbar.AddAttribute(2, "Color", Color.Primary);
                toolbar.AddAttribute(3, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, CopyCulture));
                toolbar.AddAttribute(4, "ChildContent", (RenderFragment)(text => text.AddContent(0, "複製")));
                toolbar.CloseComponent();
            }

            toolbar.OpenComponent<MudIconButton>(5);
            toolbar.AddAttribute(6, "Icon", Icons.Material.Outlined.Add);
            toolbar.AddAttribute(7, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, Add));
            toolbar.CloseComponent();

            toolbar.OpenComponent<MudTextField<string>>(8);
            // Only ValueChanged is bound, with no Value, so the field keeps its own text; each
            // change goes to OnSearch, which reloads from the server.
            toolbar.AddAttribute(9, "ValueChanged", EventCallback.Factory.Create<string>(this, OnSearch));
            toolbar.AddAttribute(10, "Placeholder", "Search");
            toolbar.AddAttribute(11, "Adornment", Adornment.Start);
            toolbar.AddAttribute(12, "AdornmentIcon", Icons.Material.Filled.Search);
            toolbar.AddAttribute(13, "IconSize", Size.Medium);
            toolbar.AddAttribute(14, "Class", "mt-0");
            toolbar.CloseComponent();
        }

        private void RenderHeader(RenderTreeBuilder header)
        {
            header.AddContent(0, HeaderCell("標題"));
            header.AddContent(1, HeaderCell("分類"));
            header.AddContent(2, HeaderCell("動作"));
        }

        private static RenderFragment HeaderCell(string title) => cell =>
        {
            cell.OpenComponent<MudTh>(0);
            cell.AddAttribute(1, "ChildContent", (RenderFragment)(text => text.AddContent(0, title)));
            cell.CloseComponent();
        };

        /// <summary>
        /// Builds one row per record; the button lambdas capture that record, so each click acts on
        /// its own row.
        /// </summary>
        private RenderFragment RenderRow(QAndARecord record) => row =>
        {
            row.OpenComponent<MudTd>(0);
            row.AddAttribute(1, "DataLabel", "標題");
            row.AddAttribute(2, "ChildContent", (RenderFragment)(cell => cell.AddContent(0, record.QATitle)));
            row.CloseComponent();

            row.OpenComponent<MudTd>(3);
            row.AddAttribute(4, "DataLabel", "分類");
            row.AddAttribute(5, "ChildContent", (RenderFragment)(cell => cell.AddContent(0, record.QAndARecordClassName)));
            row.CloseComponent();

            row.OpenComponent<MudTd>(6);
            row.AddAttribute(7, "DataLabel", "操作");
            row.AddAttribute(8, "ChildContent", (RenderFragment)(cell =>
            {
                cell.OpenComponent<MudButton>(0);
                // The link carries the record id plus the current page, sort type and sort label,
                // e.g. /qamanagerent/data/{id}/2/1/QATitle for page 2, SoryType 1 and label
                // QATitle, so the detail page can lead back to the same view.
                cell.AddAttribute(1, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () =>
                    _navigation.NavigateTo("/qamanagerent/data/" + record.QAndARecordId + "/" + CurrentPage + "/" + SoryType + "/" + SortLabel)));
                cell.AddAttribute(2, "ChildContent", (RenderFragment)(text => text.AddContent(0, "檢視")));
                cell.CloseComponent();

                cell.OpenComponent<MudButton>(3);
                // Copy inserts a duplicate record at once, with no confirmation.
                cell.AddAttribute(4, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => CopyData(record)));
                cell.AddAttribute(5, "ChildContent", (RenderFragment)(text => text.AddContent(0, "複製")));
                cell.CloseComponent();

                cell.OpenComponent<MudTooltip>(6);
                cell.AddAttribute(7, "Text", "Delete");
                cell.AddAttribute(8, "ChildContent", (RenderFragment)(tip =>
                {
                    tip.OpenComponent<MudIconButton>(0);
                    tip.AddAttribute(1, "Icon", Icons.Material.Filled.Delete);
                    // Delete asks for confirmation before removing anything.
                    tip.AddAttribute(2, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Delete(record)));
                    tip.CloseComponent();
                }));
                cell.CloseComponent();
            }));
            row.CloseComponent();
        };

        /// <summary>
        /// Called by the table for every page, sort or reload request. Builds one query over
        /// records with QAType 0 in the current culture's LCID and joins each to its class name
        /// through a correlated subquery, so a record with no matching class still appears with a
        /// null name. Rows are projected into new QAndARecord objects, and any field not listed
        /// stays at its default.
        /// </summary>
        private async Task<TableData<QAndARecord>> ServerReload(TableState state)
        {
            var querysearch = (from a in _context.QAndARecord
                               let b = (from b1 in _context.QAndARecordClass
                                        where b1.QAndARecordClassKey == a.QAndARecordClassKey
                                        select b1.QAndARecordClassName).FirstOrDefault()
                               where a.QAType == 0 && a.LCID == CultureInfo.CurrentCulture.LCID
                               select new QAndARecord
                               {
                                   SexTitle = a.SexTitle,
                                   ContactorName = a.ContactorName,
                                   MainQAndARecordKey = a.MainQAndARecordKey,
                                   PQAndARecordKey = a.PQAndARecordKey,
                                   QAContent = a.QAContent,
                                   QATitle = a.QATitle,
                                   QAType = a.QAType,
                                   ContactPhone = a.ContactPhone,
                                   CreatedBy = a.CreatedBy,
                                   CreatedTime = a.CreatedTime,
                                   Email = a.Email,
                                   IsHeader = a.IsHeader,
                                   LastUpdatedBy = a.LastUpdatedBy,
                                   LastUpdatedTime = a.LastUpdatedTime,
                                   ReplayName = a.ReplayName,
                                   ReplayQAContent = a.ReplayQAContent,
                                   ReplayTime = a.ReplayTime,
                                   QAndARecordKey = a.QAndARecordKey,
                                   QAndARecordClassName = b,
                                   QAndARecordId = a.QAndARecordId,
                               }).AsQueryable();

            // The Contains filter on the title is applied before sorting and paging, so the total
            // count reflects the search.
            if (!string.IsNullOrEmpty(searchString))
            {
                querysearch = querysearch.Where(e => e.QATitle.Contains(searchString));
            }

            // Sort is synced both ways. When the user sorts, the table's label and direction are
            // copied into the route-bound properties so detail links carry them. When the table
            // has no sort but the route gave one, as on a first load from
            // /qamanagerent/2/1/QATitle, the state is seeded with label QATitle and direction
            // (SortDirection)1 before the query runs.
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

            await Task.Run(() => { });

            // The BrabeTia.Exts extension receives the state, including any sort restored above,
            // and returns the page of rows for the table.
            return await querysearch.ToMudTableDataAsync<QAndARecord>(state);
        }

        /// <summary>
        /// Breadcrumb trail shown by PageHeader; filled in OnInitialized.
        /// </summary>
        private List<BreadcrumbItem> items = new List<BreadcrumbItem>();

        /// <summary>
        /// Runs once before the first render, so faqSetting is never null when the card renders.
        /// </summary>
        protected override void OnInitialized()
        {
            items = _commonService.GetBreadcrumbItem(71);
            appSetting = _settingService.GetSetting();
            faqSettingList = appSetting.FaqSetting;
            // Takes the first entry for the current culture; it is the same object as the one in
            // the list, so edits in the card update faqSettingList directly.
            faqSetting = faqSettingList.Where(e => e.LCID == CultureInfo.CurrentCulture.LCID).FirstOrDefault();
            // If this culture has no entry yet, a new one tagged with the current LCID is used,
            // and OnSend adds it to the list on save.
            if(faqSetting == null)
            {
                faqSetting = new FaqSetting()
                {
                    LCID = CultureInfo.CurrentCulture.LCID
                };
            }

            base.OnInitialized();
        }

        private async Task Add()
        {
      

            // Opens the detail route with a new GUID and no page or sort segments, so the list
            // state is not carried along.
            await Task.Run(() => _navigation.NavigateTo($"/qamanagerent/data/{Guid.NewGuid()}"));
        }
        /// <summary>
        /// Stores the text and asks the table to fetch again, and ServerReload then reads
        /// searchString; the reload task is not awaited here.
        /// </summary>
        private void OnSearch(string text)
        {
            searchString = text;
            table.ReloadServerData();
        }

        /// <summary>
        /// Rows ticked in the table; the whole set is replaced on each SelectedItemsChanged and
        /// passed to CopyCulture.
        /// </summary>
        private HashSet<QAndARecord> selectedItems1 = new HashSet<QAndARecord>();

        /// <summary>
        /// Confirms through a dialog, then removes the rows and reloads the table; a cancelled
        /// dialog leaves everything unchanged.
        /// </summary>
        protected async Task Delete(QAndARecord data)
        {

            var dialog = _dialogService.Show<DeleteConfirmDialog>();


            var result = await dialog.Result;

            if (result.Canceled)
            {
                return;
            }

            // A separate context built from _dbOptions is created and disposed here.
            using (var _context=new BrabeTiaContext(_dbOptions))
            {


                // The Z.EntityFramework.Plus batch Delete sends a DELETE straight to the database
                // without loading or tracking entities. It removes every row whose QAndARecordKey
                // matches, not only the row shown, and the SaveChanges that follows has no tracked
                // changes to write.
                _context.QAndARecord.Where(e => e.QAndARecordKey == data.QAndARecordKey).Delete();

                _context.SaveChanges();
            }
  

            // Reloads so the removed rows disappear and the total count updates.
            await table.ReloadServerData();
        }

        /// <summary>
        /// Duplicates the record with the given key inside a transaction, using a context from the
        /// factory. The copy gets a new id, the current user and time as creator and updater, and
        /// its title with " 複製" appended; the other listed fields come from the stored row.
        /// </summary>
        protected void CopyData(QAndARecord data)
        {
            var user = _userService.getCurrentUser();

            using (var context = _dbContextFactory.CreateDbContext())
            using (IDbContextTransaction dbTransaction = context.Database.BeginTransaction())
            {
                try
                {
                    // Loads the full row by key, because the table row is a projection that lacks
                    // fields such as LCID and the extra contents. If no row matches, dbdata is
                    // null and the property reads throw, which the catch turns into a rollback.
                    var dbdata = context.QAndARecord.Where(e => e.QAndARecordKey == data.QAndARecordKey).FirstOrDefault();
                    var dbset = context.QAndARecord;
                    var item = new QAndARecord()
                    {
                        QAndARecordId = Guid.NewGuid(),

                        QAContent = dbdata.QAContent,

                        ExtContent1 = dbdata.ExtContent1,

                        ExtContent2 = dbdata.ExtContent2,

                        ExtContent3 = dbdata.ExtContent3,

                        SexTitle = dbdata.SexTitle,

                        IsHeader = dbdata.IsHeader,
                        LastUpdatedBy = user.UserInfoId,
                        LastUpdatedTime = DateTime.Now,
                        CreatedBy = user.UserInfoId,
                        CreatedTime = DateTime.Now,
                        QATitle = dbdata.QATitle + " 複製",
                        ContactorName = dbdata.ContactorName,
                        ContactPhone = dbdata.ContactPhone,
                        LCID = dbdata.LCID,
                        MainQAndARecordKey = dbdata.MainQAndARecordKey,
                        Email = dbdata.Email,
                        QAndARecordClassId = dbdata.QAndARecordClassId,
                        QAndARecordClassKey = dbdata.QAndARecordClassKey,
                        PQAndARecordKey = dbdata.PQAndARecordKey,

                        QAType = dbdata.QAType,

                    };
                    dbset.Add(item);
                    context.SaveChanges();
                    // Commits only after SaveChanges succeeds; any exception above skips it.
                    dbTransaction.Commit();

                }
                catch (Exception ex)
                {
                    // A failure is only rolled back and logged by its message; the user sees no
                    // dialog.
                    dbTransaction.Rollback();
                    Serilog.Log.Error(ex.Message);
                }

            }
            // Reloads whether or not the copy succeeded, and the reload is not awaited.
            table.ReloadServerData();
        }

        /// <summary>
        /// Saves the FAQ card into the app settings and reports the outcome in a message box.
        /// </summary>
        protected async Task OnSend()
        {
            try
            {
                // Adds faqSetting only when the list has no entry for this culture, that is, when
                // OnInitialized created a new one; otherwise the edits already live in the list
                // item.
                if (!faqSettingList.Where(e => e.LCID == CultureInfo.CurrentCulture.LCID).Any())
                {
                    faqSettingList.Add(faqSetting);
                }
       
                appSetting.FaqSetting = faqSettingList;
   
                // Result blocks until the save task finishes; true shows the done message and
                // false shows the failure message.
                if (_settingService.SaveSetting(appSetting).Result)
                {
                    await _dialogService.ShowMessageBox("", $"完成", "OK");
                }
                else
                {
                    await _dialogService.ShowMessageBox("", $"失敗", "OK");
                }
            }
            catch (Exception ex)
            {
                // Any exception, including one from the save, is logged with its stack trace and
                // shown to the user as a failure.
                Serilog.Log.Error(ex, "");

                await _dialogService.ShowMessageBox("", $"失敗", "OK");
            }
        }

        /// <summary>
        /// Copies the selected rows into another culture chosen in a dialog, then reports the
        /// service's result.
        /// </summary>
        protected async Task CopyCulture()
        {
            var result =await _dialogService.Show<CopyCultureDialog>().Result;
            if (!result.Canceled)
            {
                // If the dialog's data is not a CultureInfo, culture becomes null and is passed on
                // as it is.
                var culture= result.Data as CultureInfo;

                // The service receives the live selection set, and its returned header and message
                // are shown in a message box without a dialog header.
                var rtn = _copyCultureService.CopyQARecord(culture,
                selectedItems1);

                await _dialogService.ShowMessageBox(rtn.Header, rtn.DefaultMessage, "OK",options: new DialogOptions(){ 
                    NoHeader =true
                });
                // Reloads after the message box closes, so any copies made into the current
                // culture appear.
                await table.ReloadServerData();
            }
        }

    }
}
