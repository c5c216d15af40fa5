/*
 * An admin-only editing page for a single Q&A record class, picked by the Guid in the route.
 * OnInitialized loads the row with that Id. If none exists, it prepares an unsaved record with a
 * default sort value. The render tree binds every form field directly to the `data` record. OnSend
 * inserts a bare row when the Id is missing, then overwrites its editable columns from `data`. The
 * back button rebuilds the list URL from the page, sort type and sort label carried in the route.
 */
using BrabeTia.Context;
using BrabeTia.Models.WebSites;
using BrabeTia.Shares.Shared;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.EntityFrameworkCore;
using MudBlazor;
using MudBlazor.Extensions;
using MudBlazor.Utilities;
using System.Collections.Generic;
using System.Globalization;
using Z.EntityFramework.Plus;

namespace BrabeTia.Public.Apps.Webmanagernet.Datas
{
    /// <summary>
    /// Four routes share the required Id. CurrentPage, SoryType and SortLabel are optional and keep
    /// their defaults when a shorter route matches.
    /// </summary>
    [Authorize(Roles = "Admin")]
    [Layout(typeof(MainLayout))]
    [Route("/qaclassmanagerent/data/{Id:guid}")]
    [Route("/qaclassmanagerent/data/{Id:guid}/{CurrentPage:int}")]
    [Route("/qaclassmanagerent/data/{Id:guid}/{CurrentPage:int}/{SoryType:int}")]
    [Route("/qaclassmanagerent/data/{Id:guid}/{CurrentPage:int}/{SoryType:int}/{SortLabel}")]
    public class QAClassManagerentData : BaseComponent
    {
        /// <summary>
        /// The tree is built by hand, with fixed sequence numbers per fragment. New elements need
        /// numbers that don't collide with ones already used in the same fragment, including the
        /// four-number blocks that AddTextField takes.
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
                container.OpenComponent<MudCard>(6);
                container.AddAttribute(7, "ChildContent", (RenderFragment)(card =>
                {
                    card.OpenComponent<MudCardContent>(8);
                    card.AddAttribute(9, "ChildContent", (RenderFragment)(content =>
                    {
                        content.OpenElement(10, "div");
                        content.AddAttribute(11, "class", "row");
                        content.OpenElement(12, "div");
                        content.AddAttribute(13, "class", "col-10");
                        content.OpenComponent<MudForm>(14);
                        content.AddAttribute(15, "Style", "width:100%");
                        // IsValid and Errors are two-way bound into `success` and `errors`, so the
                        // form's validation state is mirrored into those fields on every change.
                        content.AddAttribute(16, "IsValid", success);
                        content.AddAttribute(17, "IsValidChanged", EventCallback.Factory.Create<bool>(this, value => success = value));
                        content.AddAttribute(18, "Errors", errors);
                        content.AddAttribute(19, "ErrorsChanged", EventCallback.Factory.Create<string[]>(this, value => errors = value));
                        content.AddAttribute(20, "ChildContent", (RenderFragment)(fields =>
                        {
                            fields.OpenComponent<MudSwitch<bool>>(22);
                            fields.AddAttribute(23, "Label", "啟用");
                            fields.AddAttribute(24, "Color", Color.Primary);
                            // Each field reads from `data` and writes back through its
                            // ValueChanged callback, so edits change the record in memory only;
                            // nothing reaches the database until OnSend runs.
                            fields.AddAttribute(25, "Value", data.IsActive);
                            fields.AddAttribute(26, "ValueChanged", EventCallback.Factory.Create<bool>(this, value => data.IsActive = value));
                            fields.CloseComponent();

                            // AddTextField uses sequence numbers 27 to 30 here, which is why the
                            // next component starts at 31.
                            AddTextField(fields, 27, "分類名稱", data.QAndARecordClassName, value => data.QAndARecordClassName = value);

                            fields.OpenComponent<MudTextField<string>>(31);
                            fields.AddAttribute(32, "Label", "描述文字");
                            fields.AddAttribute(33, "Lines", 5);
                            fields.AddAttribute(34, "Value", data.QAndARecordClassDesc);
                            fields.AddAttribute(35, "ValueChanged", EventCallback.Factory.Create<string>(this, value => data.QAndARecordClassDesc = value));
                            fields.CloseComponent();

                            // Typed as int with a number input, so whatever the field parses goes
                            // straight into SortedBy.
                            fields.OpenComponent<MudTextField<int>>(36);
                            fields.AddAttribute(37, "Label", "排序");
                            fields.AddAttribute(38, "InputType", InputType.Number);
                            fields.AddAttribute(39, "Value", data.SortedBy);
                            fields.AddAttribute(40, "ValueChanged", EventCallback.Factory.Create<int>(this, value => data.SortedBy = value));
                            fields.CloseComponent();

                            fields.AddMarkupContent(41, "<br><hr><br>");
                            // Each AddTextField call is spaced four apart (42, 46, 50) because the
                            // helper emits the component plus three attributes.
                            AddTextField(fields, 42, "SEO標題(建議27個中文字 或是 54個英文字)", data.QAndARecordClassMetaTitle, value => data.QAndARecordClassMetaTitle = value);
                            AddTextField(fields, 46, "SEO關鍵字", data.QAndARecordClassMetaKeyWord, value => data.QAndARecordClassMetaKeyWord = value);
                            AddTextField(fields, 50, "SEO描述(建議75個中文字 或是 150個英文字)", data.QAndARecordClassMetaDesc, value => data.QAndARecordClassMetaDesc = value);

                            fields.AddMarkupContent(54, "<br><hr><br>");
                            AddTextField(fields, 55, "社群標題(建議27個中文字 或是 54個英文字)", data.QAndARecordClassMetaOGTitle, value => data.QAndARecordClassMetaOGTitle = value);
                            AddTextField(fields, 59, "社群類型", data.QAndARecordClassMetaOGType, value => data.QAndARecordClassMetaOGType = value);
                            AddTextField(fields, 63, "社群網址", data.QAndARecordClassMetaOGUrl, value => data.QAndARecordClassMetaOGUrl = value);
                            AddTextField(fields, 67, "社群圖樣", data.QAndARecordClassMetaOGimage, value => data.QAndARecordClassMetaOGimage = value);
                            AddTextField(fields, 71, "社群描述(建議75個中文字 或是 150個英文字)", data.QAndARecordClassMetaOGDesc, value => data.QAndARecordClassMetaOGDesc = value);
                        }));
                        // The reference capture comes after the form's attributes and child
                        // content, and it stores the rendered MudForm in `form`.
                        content.AddComponentReferenceCapture(21, value => form = (MudForm)value);
                        content.CloseComponent();
                        content.CloseElement();
                        content.CloseElement();
                    }));
                    card.CloseComponent();
                }));
                container.CloseComponent();

                container.OpenComponent<MudPaper>(80);
                container.AddAttribute(81, "Class", "pa-4 justify-center my-4 mud-text-align-center");
                container.AddAttribute(82, "ChildContent", (RenderFragment)(paper =>
                {
                    paper.OpenComponent<MudButton>(83);
                    paper.AddAttribute(84, "Variant", Variant.Filled);
                    paper.AddAttribute(85, "Color", Color.Primary);
                    paper.AddAttribute(86, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OnSend));
                    paper.AddAttribute(87, "ChildContent", (RenderFragment)(label => label.AddMarkupContent(88, "儲存")));
                    paper.CloseComponent();

                    paper.OpenComponent<MudButton>(89);
                    paper.AddAttribute(90, "Variant", Variant.Filled);
                    paper.AddAttribute(91, "Color", Color.Secondary);
                    // Returns to the list with the same paging and sort state. For example,
                    // reaching this page through the Id-only route gives
                    // "/qaclassmanagerent/0/0/", since CurrentPage and SoryType default to 0 and
                    // SortLabel to "".
                    paper.AddAttribute(92, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => _navigation.NavigateTo($"/qaclassmanagerent/{CurrentPage}/{SoryType}/{SortLabel}")));
                    paper.AddAttribute(93, "Class", "mx-2");
                    paper.AddAttribute(94, "ChildContent", (RenderFragment)(label => label.AddMarkupContent(95, "返回")));
                    paper.CloseComponent();
                }));
                container.CloseComponent();
            }));
            builder.CloseComponent();
        }

        /// <summary>
        /// Emits one single-line MudTextField using `sequence` through `sequence + 3`, so callers
        /// must leave a gap of four between calls. The setter is wrapped in an EventCallback bound
        /// to this component, so each edit also re-renders the page.
        /// </summary>
        private void AddTextField(RenderTreeBuilder builder, int sequence, string label, string value, Action<string> setter)
        {
            builder.OpenComponent<MudTextField<string>>(sequence);
            builder.AddAttribute(sequence + 1, "Label", label);
            builder.AddAttribute(sequence + 2, "Value", value);
            builder.AddAttribute(sequence + 3, "ValueChanged", EventCallback.Factory.Create<string>(this, setter));
            builder.CloseComponent();
        }

        /// <summary>
        /// CurrentPage and SoryType are only used to build the back link.
        /// </summary>
        [Parameter]
        public int CurrentPage { get; set; }
        [Parameter]
        public int SoryType { get; set; }
        protected override void OnInitialized()
        {
            // A short-lived context from the factory, disposed when the method ends.
            using var _dbContext = _dbContextFactory.CreateDbContext();

            items = _commonService.GetBreadcrumbItem(89);
            // The lookup matches on Id alone, not on the current culture's LCID.
            data = _dbContext.QAndARecordClass.FirstOrDefault(e => e.QAndARecordClassId == Id);
           
            if (data == null)
            {
                // For a new Id, the sort value is the highest SortedBy among records of the
                // current culture plus 10. DefaultIfEmpty yields one null when there are none, so
                // the result is 0 + 10 = 10; with existing values 10 and 30 it is 40. The record
                // is not saved here.
                data = new()
                {
                    QAndARecordClassId = Id,
                    SortedBy = _dbContext.QAndARecordClass.Where(e => e.LCID == CultureInfo.CurrentCulture.LCID).DefaultIfEmpty().Max(e => e == null ? 0 : e.SortedBy) + 10,
                };
            }
            
            base.OnInitialized();
        }


        [Parameter]
        public Guid Id { get; set; } = Guid.Empty;

        [Parameter]
        public string SortLabel { get; set; } = "";
        /// <summary>
        /// The in-memory record that the form edits and that OnSend copies from; it is replaced in
        /// OnInitialized.
        /// </summary>
        protected QAndARecordClass data { get; set; } = new QAndARecordClass();

        private List<BreadcrumbItem> items = new();

        /// <summary>
        /// Filled by the form's ErrorsChanged binding.
        /// </summary>
        private string[] errors = { };

        private MudForm form;
        private bool success;

        /// <summary>
        /// Saves in two stages: it makes sure a row with this Id exists, then sets its editable
        /// columns from `data`. Any exception along the way is logged and reported with a failure
        /// dialog instead of being thrown.
        /// </summary>
        private async Task OnSend()
        {
            try
            {
                var user = _userService.getCurrentUser();
                // Built directly from `_dbOptions` rather than from the factory used in
                // OnInitialized.
                using var _dbContext = new BrabeTiaContext(_dbOptions);
                // Only a bare row is inserted, with creator, creation time and the current
                // culture's LCID. Every other column is filled by the update that follows.
                if (_dbContext.QAndARecordClass.FirstOrDefault(e => e.QAndARecordClassId == Id) == null)
                {
                    _dbContext.QAndARecordClass.Add(new()
                    {
                        QAndARecordClassId = Id,
                        CreatedBy = user.UserInfoId,
                        CreatedTime = DateTime.Now,
                        LCID = CultureInfo.CurrentCulture.LCID,
                    });
                }

                // Commits the insert first, so the filtered update below finds the row.
                _dbContext.SaveChanges();

                // The Z.EntityFramework.Plus batch Update runs as a single SQL update on the
                // matching row without loading it. Columns left out of the projection, such as
                // CreatedBy, CreatedTime and LCID, keep their stored values.
                _dbContext.QAndARecordClass.Where(e => e.QAndARecordClassId == Id)
                .Update(e => new QAndARecordClass()
                {
                    SortedBy = data.SortedBy,
                    LastUpdatedBy = user.UserInfoId,
                    LastUpdatedTime = DateTime.Now,
                    IsActive = data.IsActive,
                    QAndARecordClassDesc = data.QAndARecordClassDesc,
                    QAndARecordClassName = data.QAndARecordClassName,
                    QAndARecordClassMetaOGTitle = data.QAndARecordClassMetaOGTitle,
                    QAndARecordClassMetaTitle = data.QAndARecordClassMetaTitle,
                    QAndARecordClassMetaDesc = data.QAndARecordClassMetaDesc,
                    QAndARecordClassMetaKeyWord = data.QAndARecordClassMetaKeyWord,
                    QAndARecordClassMetaOGDesc = data.QAndARecordClassMetaOGDesc,
                    QAndARecordClassMetaOGimage = data.QAndARecordClassMetaOGimage,
                    QAndARecordClassMetaOGType = data.QAndARecordClassMetaOGType,
                    QAndARecordClassMetaOGUrl = data.QAndARecordClassMetaOGUrl
                });
                await _dbContext.SaveChangesAsync();
                // Shown only when every step above completed without throwing.
                await _dialogService.ShowMessageBox("", "完成", "OK");
            }
            catch (Exception ex)
            {
                // The failure dialog gives no detail, so the logged exception is the only record
                // of the cause. `data` is left untouched, so the user can retry.
                Serilog.Log.Error(ex, "");
                await _dialogService.ShowMessageBox("", "失敗", "OK");
            }
        }

    }
}
