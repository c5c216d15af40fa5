/*
 * Shows one contact-us record to admins and lets them change its reply status or write and send a
 * reply. OnInitialized loads the record by Id (only rows with QAType 1) and goes back to the list
 * if nothing matches. The render tree shows the contact details as disabled fields, a status
 * select and a textarea that JavaScript turns into a rich-text editor after the first render.
 * OnSave stores only the selected status and audit fields. OnSend reads the editor text through
 * JavaScript, writes the reply with ReplyType 2 and queues a Hangfire job that sends the mail.
 * CurrentPage, SoryType and SortLabel are kept so that every return to the list lands on the same
 * page and sort.
 */
using BrabeTia.Context;
using BrabeTia.Models.Core;
using BrabeTia.Models.WebSites;
using BrabeTia.Service.Commons;
using BrabeTia.Service.Orders.InterFaces;
using BrabeTia.Shares.Shared;
using Hangfire;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.EntityFrameworkCore;
using Microsoft.JSInterop;
using MudBlazor;
using Serilog;
using System.Data;
using System.Linq;
using Z.EntityFramework.Plus;

namespace BrabeTia.Public.Apps.Webmanagernet.Datas
{
    /// <summary>
    /// Only Id is required. On the shorter routes CurrentPage and SoryType stay 0 and SortLabel
    /// stays "", so the back URL becomes "/contactus/0/0/".
    /// </summary>
    [Route("/contactus/data/{Id:guid}")]
    [Route("/contactus/data/{Id:guid}/{CurrentPage:int}")]
    [Route("/contactus/data/{Id:guid}/{CurrentPage:int}/{SoryType:int}")]
    [Route("/contactus/data/{Id:guid}/{CurrentPage:int}/{SoryType:int}/{SortLabel}")]
    [Authorize(Roles = "Admin")]
    [Layout(typeof(MainLayout))]
    public class ContactUsManagerentData : BaseComponent
    {
        /// <summary>
        /// Filled in by the component reference capture when the MudForm renders.
        /// </summary>
        private MudForm form;
        /// <summary>
        /// Two-way bound to the form's IsValid through IsValidChanged.
        /// </summary>
        private bool success;

        [Parameter]
        public int CurrentPage { get; set; }
        [Parameter]
        public int SoryType { get; set; }

        [Inject] MailService _mailService { get; set; }
        /// <summary>
        /// 聯絡資料編號
        /// </summary>
        [Parameter]
        public Guid Id { get; set; } = Guid.Empty;
        /// <summary>
        /// 排序依據欄位
        /// </summary>
        [Parameter]
        public string SortLabel { get; set; } = "";
        private List<BreadcrumbItem> items = new List<BreadcrumbItem>();
        /// <summary>
        /// Replaced in OnInitialized by the projected query result, which is null when no record
        /// matches.
        /// </summary>
        protected QAndARecord data { get; set; } = new QAndARecord();
        private string[] errors = Array.Empty<string>();

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // When OnInitialized found no record it has already started navigating away, so
            // nothing is rendered and BuildFormContent never reads a null data.
            if (data == null)
            {
                return;
            }
            // Keeps disabled inputs black so the read-only contact fields stay readable.
            builder.AddMarkupContent(0, "<style>\n    .mud-input.mud-disabled {\n        color:black;\n    }\n</style>\n");
            builder.OpenComponent<PageHeader>(1);
            builder.AddAttribute(2, "items", items);
            builder.CloseComponent();
            builder.AddMarkupContent(3, "\n");
            builder.OpenComponent<MudContainer>(4);
            builder.AddAttribute(5, "MaxWidth", MaxWidth.False);
            builder.AddAttribute(6, "Class", "mt-4");
            builder.AddAttribute(7, "ChildContent", (RenderFragment)(container =>
            {
                container.OpenComponent<MudCard>(8);
                container.AddAttribute(9, "ChildContent", (RenderFragment)(card =>
                {
                    card.OpenComponent<MudCardContent>(10);
                    card.AddAttribute(11, "ChildContent", (RenderFragment)(content =>
                    {
                        content.OpenElement(12, "div");
                        content.AddAttribute(13, "class", "row");
                        content.OpenElement(14, "div");
                        content.AddAttribute(15, "class", "col-10");
                        content.OpenComponent<MudForm>(16);
                        content.AddAttribute(17, "Style", "width:100%");
                        content.AddAttribute(18, "IsValid", success);
                        content.AddAttribute(19, "IsValidChanged", EventCallback.Factory.Create<bool>(this, value => success = value));
                        content.AddAttribute(20, "Errors", errors);
                        content.AddAttribute(21, "ErrorsChanged", EventCallback.Factory.Create<string[]>(this, value => errors = value));
                        // The form body is a separate fragment, so BuildFormContent numbers its
                        // sequences from 0 without clashing with these.
                        content.AddAttribute(22, "ChildContent", (RenderFragment)BuildFormContent);
                        content.AddComponentReferenceCapture(23, reference => form = (MudForm)reference);
                        content.CloseComponent();
                        content.CloseElement();
                        content.CloseElement();
                    }));
                    card.CloseComponent();
                }));
                container.CloseComponent();
                container.AddMarkupContent(24, "\n\n    ");
                container.OpenComponent<MudPaper>(25);
                container.AddAttribute(26, "Class", "pa-4 justify-center my-4 mud-text-align-center");
                container.AddAttribute(27, "ChildContent", (RenderFragment)(paper =>
                {
                    paper.OpenComponent<MudButton>(28);
                    paper.AddAttribute(29, "Variant", Variant.Filled);
                    paper.AddAttribute(30, "Color", Color.Primary);
                    // Save persists only the status; the red button sends the reply; the third
                    // button returns to the list with the paging and sort values unchanged.
                    paper.AddAttribute(31, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OnSave));
                    paper.AddAttribute(32, "ChildContent", (RenderFragment)(text => text.AddMarkupContent(33, "儲存")));
                    paper.CloseComponent();
                    paper.AddMarkupContent(34, "\n        ");
                    paper.OpenComponent<MudButton>(35);
                    paper.AddAttribute(36, "Variant", Variant.Filled);
                    paper.AddAttribute(37, "Color", Color.Error);
                    paper.AddAttribute(38, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OnSend));
                    paper.AddAttribute(39, "ChildContent", (RenderFragment)(text => text.AddMarkupContent(40, "回覆")));
                    paper.CloseComponent();
                    paper.AddMarkupContent(41, "\n        ");
                    paper.OpenComponent<MudButton>(42);
                    paper.AddAttribute(43, "Variant", Variant.Filled);
                    paper.AddAttribute(44, "Color", Color.Secondary);
                    paper.AddAttribute(45, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => _navigation.NavigateTo($"/contactus/{CurrentPage}/{SoryType}/{SortLabel}", false)));
                    paper.AddAttribute(46, "Class", "mx-2");
                    paper.AddAttribute(47, "ChildContent", (RenderFragment)(text => text.AddMarkupContent(48, "返回")));
                    paper.CloseComponent();
                }));
                container.CloseComponent();
            }));
            builder.CloseComponent();
        }

        private void BuildFormContent(RenderTreeBuilder builder)
        {
            //狀態選單
            builder.OpenComponent<MudSelect<int>>(0);
            builder.AddAttribute(1, "Label", "狀態");
            builder.AddAttribute(2, "Variant", Variant.Outlined);
            // Picking a status changes only data.ReplyType in memory. OnSave persists it, while
            // OnSend ignores it and writes 2.
            builder.AddAttribute(3, "Value", data.ReplyType);
            builder.AddAttribute(4, "ValueChanged", EventCallback.Factory.Create<int>(this, value => data.ReplyType = value));
            builder.AddAttribute(5, "ChildContent", (RenderFragment)(options =>
            {
                // Each option's int key becomes the select value and its text the label.
                foreach (var item in _optionsService.GetQandAReplyType())
                {
                    options.OpenComponent<MudSelectItem<int>>(6);
                    options.AddAttribute(7, "Value", item.Key);
                    // The foreach variable is fresh on each pass, so each option's lambda shows
                    // its own text.
                    options.AddAttribute(8, "ChildContent", (RenderFragment)(text => text.AddContent(9, item.Value)));
                    options.CloseComponent();
                }
            }));
            builder.CloseComponent();

            // Each field gets its own outer sequence (10–16) so the region-local numbering inside
            // the helper can repeat. The fields are disabled and only display the loaded values.
            AddReadOnlyTextField(builder, 10, "詢問人", data.ContactorName, value => data.ContactorName = value);
            AddReadOnlyTextField(builder, 11, "詢問電話", data.ContactPhone, value => data.ContactPhone = value);
            AddReadOnlyTextField(builder, 12, "E-Mail", data.Email, value => data.Email = value);
            AddReadOnlyTextField(builder, 13, "詢問標題", data.QATitle, value => data.QATitle = value);
            AddReadOnlyTextField(builder, 14, "延伸欄位1", data.ExtContent1, value => data.ExtContent1 = value);
            AddReadOnlyTextField(builder, 15, "延伸欄位2", data.ExtContent2, value => data.ExtContent2 = value);
            AddReadOnlyTextField(builder, 16, "延伸欄位3", data.ExtContent3, value => data.ExtContent3 = value);

            builder.AddMarkupContent(17, "\n                        ");
            // Disabled date picker that shows when the inquiry was created.
            builder.OpenComponent<MudDatePicker>(18);
            builder.AddAttribute(19, "Label", "詢問時間");
            builder.AddAttribute(20, "Disabled", true);
            builder.AddAttribute(21, "Date", data.CreatedTime);
            builder.AddAttribute(22, "DateChanged", EventCallback.Factory.Create<DateTime?>(this, value => data.CreatedTime = value));
            builder.CloseComponent();

            builder.AddMarkupContent(23, "\n\n                        <br>\n                        ");
            builder.OpenElement(24, "div");
            builder.AddMarkupContent(25, "<span>詢問內容:</span>\n                            ");
            builder.OpenElement(26, "span");
            // AddContent renders the inquiry text as an encoded text node, not as markup.
            builder.AddContent(27, data.QAContent);
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(28, "\n                        <br>\n                        <hr>\n                        <br>\n                        ");

            //回覆內容編輯區
            builder.OpenElement(29, "div");
            builder.AddAttribute(30, "class", "d-flex");
            builder.OpenElement(31, "textarea");
            // OnSend passes this id to TinyMceGetValue to read the editor's content.
            builder.AddAttribute(32, "id", "ReplayQAContent");
            builder.AddAttribute(33, "name", "ReplayQAContent");
            builder.AddAttribute(34, "class", "mceEditor");
            builder.AddAttribute(35, "value", BindConverter.FormatValue(data.ReplayQAContent));
            // Binds on change to data.ReplayQAContent, but OnSend takes the reply from the editor
            // through JavaScript instead of relying on this binding.
            builder.AddAttribute(36, "onchange", EventCallback.Factory.CreateBinder(this, value => data.ReplayQAContent = value, data.ReplayQAContent));
            builder.SetUpdatesAttributeName("value");
            builder.CloseElement();
            builder.CloseElement();
        }

        /// <summary>
        /// OpenRegion gives each call its own sequence space. That lets the inner 0–6 numbers be
        /// reused across the seven calls while the caller's sequence tells them apart.
        /// </summary>
        private void AddReadOnlyTextField(RenderTreeBuilder builder, int sequence, string label, string value, Action<string> valueChanged)
        {
            builder.OpenRegion(sequence);
            builder.AddMarkupContent(0, "\n                        ");
            builder.OpenComponent<MudTextField<string>>(1);
            builder.AddAttribute(2, "Label", label);
            builder.AddAttribute(3, "Variant", Variant.Outlined);
            builder.AddAttribute(4, "Disabled", true);
            builder.AddAttribute(5, "Value", value);
            builder.AddAttribute(6, "ValueChanged", EventCallback.Factory.Create<string>(this, valueChanged));
            builder.CloseComponent();
            builder.CloseRegion();
        }

        /// <summary>
        /// Runs a synchronous query on a short-lived context from the factory. It filters by Id and
        /// QAType == 1 and projects the columns into a new QAndARecord. FirstOrDefault yields null
        /// when the Id is unknown or the record has another QAType.
        /// </summary>
        protected override void OnInitialized()
        {
            // 取得 Datacontext
            using var _context = _dbContextFactory.CreateDbContext();
            //頁面區塊選單
            items = _commonService.GetBreadcrumbItem(92);
            //取得資料
            data = _context.QAndARecord.Where(a => a.QAndARecordId == Id && a.QAType == 1).Select(a => new QAndARecord
            {
                CreatedBy = a.CreatedBy,
                CreatedTime = a.CreatedTime,
                LastUpdatedBy = a.LastUpdatedBy,
                LastUpdatedTime = a.LastUpdatedTime,
                QAndARecordClassId = a.QAndARecordClassId,
                QAndARecordClassKey = a.QAndARecordClassKey,
                QAndARecordId = a.QAndARecordId,
                QAndARecordKey = a.QAndARecordKey,

                SexTitle = a.SexTitle,
                ContactorName = a.ContactorName,
                ContactPhone = a.ContactPhone,
                Email = a.Email,

                IsHeader = a.IsHeader,
                MainQAndARecordKey = a.MainQAndARecordKey,
                PQAndARecordKey = a.PQAndARecordKey,
                QAContent = a.QAContent,
                QATitle = a.QATitle,
                QAType = a.QAType,
                ExtContent1 = a.ExtContent1,
                ExtContent2 = a.ExtContent2,
                ExtContent3 = a.ExtContent3,

                ReplayQAContent = a.ReplayQAContent,
                ReplayName = a.ReplayName,
                ReplayTime = a.ReplayTime,
                ReplyType = a.ReplyType
            }).FirstOrDefault();

            // Leaves for the list with the same paging and sort. base.OnInitialized is skipped on
            // this path.
            if (data == null)
            {
                _navigation.NavigateTo($"/contactus/{CurrentPage}/{SoryType}/{SortLabel}", false);
                return;
            }

            base.OnInitialized();
        }

        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            // Runs once because the textarea exists in the DOM only after the first render;
            // unloading first keeps only one editor instance on the page.
            if (firstRender)
            {
                await _jSRuntime.InvokeVoidAsync("TinyMceUnLoad");     //清除editor用
                await _jSRuntime.InvokeVoidAsync("TinyMceLoader");
            }
        }

        /// <summary>
        /// Reads the reply, writes it together with reply metadata and ReplyType 2, then queues the
        /// mail job. Any exception is logged and shown as a failure dialog.
        /// </summary>
        private async Task OnSend()
        {
            // Each handler creates its own context from _dbOptions, and it is disposed when the
            // method returns.
            using var _context = new BrabeTiaContext(_dbOptions);
            try
            {
                var user = _userService.getCurrentUser();

                // Pulls the current editor HTML by the textarea id, since the editor holds the
                // text rather than the bound field.
                var result = await _jSRuntime.InvokeAsync<string>("TinyMceGetValue", "ReplayQAContent");
                // Keeps the in-memory record in step with what is written below.
                data.ReplayQAContent = result;

                // The Z.EntityFramework.Plus batch Update runs an UPDATE directly in the database
                // without tracking entities. Here it filters by Id alone, and both timestamps use
                // DateTime.Now at execution.
                _context.QAndARecord.Where(e => e.QAndARecordId == Id)
                    .Update(e => new QAndARecord
                    {
                        ReplayQAContent = result,

                        LastUpdatedTime = DateTime.Now,
                        LastUpdatedBy = user.UserInfoId,
                        ReplayName = user.EmpName,
                        ReplayTime = DateTime.Now,
                        ReplyType = 2
                    });
                await _context.SaveChangesAsync();

                // Hangfire stores the job with data.QAndARecordKey evaluated now and runs
                // SendContactMail later on a background worker. A mail failure there does not
                // reach this dialog.
                BackgroundJob.Enqueue<IOrderInfoService>(x => x.SendContactMail(data.QAndARecordKey));

                // Shown once the update has run and the job is queued, before the mail is actually
                // sent.
                await _dialogService.ShowMessageBox("", "完成", "OK");
            }
            catch (Exception ex)
            {
                // Logs the exception with an empty message template; the user sees only the
                // generic failure dialog.
                Log.Error(ex, "");
                await _dialogService.ShowMessageBox("", "失敗", "OK");
            }
        }

        /// <summary>
        /// Stores only the selected ReplyType plus LastUpdatedBy/LastUpdatedTime. Reply text typed
        /// in the editor is not saved here.
        /// </summary>
        protected async Task OnSave()
        {
            using var _context = new BrabeTiaContext(_dbOptions);

            try
            {
                var user = _userService.getCurrentUser();
                // Read once so the stored timestamp is a single fixed value.
                DateTime now = DateTime.Now;
                // Batch update that runs immediately, so no SaveChanges call is needed. Its filter
                // matches the one used when loading, so only the QAType 1 record with this Id
                // changes.
                _context.QAndARecord
                .Where(e => e.QAndARecordId == Id && e.QAType == 1)
                .Update(e => new QAndARecord
                        {
                            ReplyType = data.ReplyType,

                            LastUpdatedBy = user.UserInfoId,
                            LastUpdatedTime = now
                        });
                // Shown even if the filter matched no row, because the update's affected-row count
                // is not checked.
                await _dialogService.ShowMessageBox("", "儲存完成", "OK");
            }
            catch (Exception ex)
            {
                Log.Error(ex, "");
                await _dialogService.ShowMessageBox("", "儲存失敗", "OK");
            }
        }
    }
}
