/*
 * An admin-only Blazor page for editing one NewsTag record, identified by the route Id, with its
 * UI built in code rather than markup. OnInitialized builds a breadcrumb from the active Program
 * rows. It then loads the tag, or prepares an unsaved new one if none exists. Every field's change
 * callback writes straight into the shared data object. After the first render, JS interop starts
 * the rich text editor. OnSend makes sure a row exists, reads the editor content through JS, and
 * bulk-updates the row from data.
 */
using System.Globalization;
using BrabeTia.Context;
using BrabeTia.Models.Core;
using BrabeTia.Models.WebSites;
using BrabeTia.Shares.Shared;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.AspNetCore.Authorization;
using Microsoft.JSInterop;
using MudBlazor;
using Serilog;
using Z.EntityFramework.Plus;

namespace BrabeTia.Public.Apps.Webmanagernet.Datas;

/// <summary>
/// Id is the only route value that affects loading and saving; CurrentPage, SoryType and SortLabel
/// are only carried back into the list URL by the return button. Each longer template needs all the
/// earlier segments to be present.
/// </summary>
[Authorize(Roles = "Admin")]
[Layout(typeof(MainLayout))]
[Route("/topictag/data/{DataType:int}/{Id:guid}")]
[Route("/topictag/data/{DataType:int}/{Id:guid}/{CurrentPage:int}")]
[Route("/topictag/data/{DataType:int}/{Id:guid}/{CurrentPage:int}/{SoryType:int}")]
[Route("/topictag/data/{DataType:int}/{Id:guid}/{CurrentPage:int}/{SoryType:int}/{SortLabel}")]
public class TopicTagData : BaseComponent
{
    /// <summary>
    /// Key of the tag being edited; when no row has it, the page treats the tag as new and OnSend
    /// inserts a row with this same Id.
    /// </summary>
    [Parameter] public Guid Id { get; set; } = Guid.Empty;
    /// <summary>
    /// An empty value is sent back to the list page as "@", so the URL segment is never blank.
    /// </summary>
    [Parameter] public string SortLabel { get; set; } = "";
    /// <summary>
    /// Chooses which Program entry supplies the breadcrumb, and is stored on newly inserted tags.
    /// </summary>
    [Parameter] public int DataType { get; set; } = 1;
    [Parameter] public int CurrentPage { get; set; }
    [Parameter] public int SoryType { get; set; }

    /// <summary>
    /// When non-empty on save, this is parsed with Guid.Parse into data.ParaentId; text that is not
    /// a Guid throws and ends in the failure message.
    /// </summary>
    protected string ParaentId = "";
    /// <summary>
    /// Breadcrumb trail shown by PageHeader: the parent program first, if found, then the current
    /// one.
    /// </summary>
    private List<BreadcrumbItem>
        items = new();

    /// <summary>
    /// Single object that all field callbacks write into and that OnSend reads from.
    /// </summary>
    protected NewsTag data { get; set; } = new NewsTag();
    protected override void OnInitialized()
    {
        using (var context = _dbContextFactory.CreateDbContext())
        {
            items = new List<BreadcrumbItem>();
            // Loads every active program once, so both lookups below run in memory without further
            // queries.
            var programs = context.Program.Where(e => e.IsActive == true).ToList();
            // Matches the list page URL for this DataType, for example "/topictag/2"; when nothing
            // matches, the breadcrumb stays empty.
            var now = programs.Where(e => e.ProgramUrl == $"/topictag/{DataType}").FirstOrDefault();
            if (now != null)
            {
                if (now.PProgramId != null)
                {
                    // The parent is found only if it is itself active, because programs was
                    // filtered on IsActive.
                    var pp = programs.Where(e => e.ProgramId == now.PProgramId).FirstOrDefault();
                    if (pp != null)
                        items.Add(new BreadcrumbItem(pp.ProgramName, pp.ProgramUrl));
                }

                items.Add(new BreadcrumbItem(now.ProgramName, now.ProgramUrl));
            }

            data = context.NewsTag.Where(e => e.NewsTagId == Id).FirstOrDefault();

            if (data == null)
            {
                // A new tag is not saved here. Its SortBy is the highest SortBy among DataType 1
                // tags in the current culture, plus 10. For example, a highest value of 40 gives
                // 50, and no rows gives 0 + 10 = 10.
                data = new NewsTag()
                {
                    NewsTagId = Id,
                    SortBy = context.NewsTag.Where(e => e.DataType == 1 && e.LCID == CultureInfo.CurrentCulture.LCID).OrderByDescending(e => e.SortBy).Select(e => e.SortBy).FirstOrDefault() + 10,
                    DataType = DataType,
                    LCID = CultureInfo.CurrentCulture.LCID
                };
            }

            base.OnInitialized();
        }

    }

    /// <summary>
    /// Two-way state for the MudForm: validity and error messages come back through the callbacks
    /// in RenderForm, and form holds the reference captured there.
    /// </summary>
    private string[] errors = { };
    private MudForm form;
    private bool success;

    /// <summary>
    /// Sequence numbers are scoped to each builder, so they restart at 0 inside every nested
    /// RenderFragment lambda.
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
                card.AddAttribute(1, "ChildContent", (RenderFragment)RenderForm);
                card.CloseComponent();
            }));
            container.CloseComponent();

            container.OpenComponent<MudPaper>(2);
            container.AddAttribute(3, "Class", "pa-4 justify-center my-4 mud-text-align-center");
            container.AddAttribute(4, "ChildContent", (RenderFragment)RenderButtons);
            container.CloseComponent();
        }));
        builder.CloseComponent();
    }

    /// <summary>
    /// Places the form in a 10-column Bootstrap cell inside a row.
    /// </summary>
    private void RenderForm(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "row");
        builder.OpenElement(2, "div");
        builder.AddAttribute(3, "class", "col-10");

        builder.OpenComponent<MudForm>(4);
        builder.AddAttribute(5, "Style", "width:100%");
        builder.AddAttribute(6, "IsValid", success);
        builder.AddAttribute(7, "IsValidChanged", EventCallback.Factory.Create<bool>(this, value => { success = value; }));
        builder.AddAttribute(8, "Errors", errors);
        builder.AddAttribute(9, "ErrorsChanged", EventCallback.Factory.Create<string[]>(this, value => { errors = value; }));
        builder.AddAttribute(10, "ChildContent", (RenderFragment)RenderFields);
        // Captures the rendered MudForm instance into form after each render.
        builder.AddComponentReferenceCapture(11, value => form = value as MudForm);
        builder.CloseComponent();

        builder.CloseElement();
        builder.CloseElement();
    }

    /// <summary>
    /// Each field reads its value from data when it renders. Callbacks are created with this as
    /// receiver, so every change triggers a re-render showing the updated values.
    /// </summary>
    private void RenderFields(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudSwitch<bool>>(0);
        builder.AddAttribute(1, "Label", "啟用");
        builder.AddAttribute(2, "Color", Color.Primary);
        builder.AddAttribute(3, "Value", data.IsActive);
        builder.AddAttribute(4, "ValueChanged", EventCallback.Factory.Create<bool>(this, value => { data.IsActive = value; }));
        builder.CloseComponent();

        builder.OpenComponent<MudTextField<string>>(5);
        builder.AddAttribute(6, "Label", "分類名稱");
        builder.AddAttribute(7, "Text", data.NewsTagName);
        // Name edits go through OnTagNameChange, which also overwrites three SEO/social fields.
        builder.AddAttribute(8, "TextChanged", EventCallback.Factory.Create<string>(this, OnTagNameChange));
        builder.CloseComponent();

        builder.OpenComponent<MudTextField<int>>(9);
        builder.AddAttribute(10, "Label", "排序");
        builder.AddAttribute(11, "InputType", InputType.Number);
        builder.AddAttribute(12, "Value", data.SortBy);
        builder.AddAttribute(13, "ValueChanged", EventCallback.Factory.Create<int>(this, value => { data.SortBy = value; }));
        builder.CloseComponent();

        builder.OpenComponent<MudSelect<int>>(14);
        builder.AddAttribute(15, "Label", "Header");
        builder.AddAttribute(16, "Variant", Variant.Outlined);
        builder.AddAttribute(17, "Value", data.HeaderKey);
        builder.AddAttribute(18, "ValueChanged", EventCallback.Factory.Create<int>(this, value => { data.HeaderKey = value; }));
        builder.AddAttribute(19, "ChildContent", (RenderFragment)(options =>
        {
            // Options are fetched from _optionsService on every render of the select; each
            // HeaderKey is the stored int value.
            foreach (var item in _optionsService.GetHeaders())
            {
                AddSelectItem(options, item.HeaderKey, item.Desc);
            }
        }));
        builder.CloseComponent();

        builder.OpenComponent<MudSelect<int>>(20);
        builder.AddAttribute(21, "Label", "Footer");
        builder.AddAttribute(22, "Variant", Variant.Outlined);
        builder.AddAttribute(23, "Value", data.FooterKey);
        builder.AddAttribute(24, "ValueChanged", EventCallback.Factory.Create<int>(this, value => { data.FooterKey = value; }));
        builder.AddAttribute(25, "ChildContent", (RenderFragment)(options =>
        {
            foreach (var item in _optionsService.GetFooters())
            {
                AddSelectItem(options, item.FooterKey, item.Desc);
            }
        }));
        builder.CloseComponent();

        builder.OpenComponent<MudSelect<int>>(26);
        builder.AddAttribute(27, "Label", "啟動器");
        builder.AddAttribute(28, "Variant", Variant.Outlined);
        builder.AddAttribute(29, "Value", data.JsOnInitKey);
        builder.AddAttribute(30, "ValueChanged", EventCallback.Factory.Create<int>(this, value => { data.JsOnInitKey = value; }));
        builder.AddAttribute(31, "ChildContent", (RenderFragment)(options =>
        {
            foreach (var item in _optionsService.GetJsOnInits())
            {
                AddSelectItem(options, item.JsOnInitKey, item.JsOnInitName);
            }
        }));
        builder.CloseComponent();

        builder.AddMarkupContent(32, "<br><hr><br>");

        // The JS editor is expected to attach to this textarea by its id and mceEditor class.
        // OnSend reads the content back through TinyMceGetValue with this same id, so the id must
        // stay in step there.
        builder.OpenElement(33, "div");
        builder.AddAttribute(34, "class", "d-flex");
        builder.OpenElement(35, "textarea");
        builder.AddAttribute(36, "id", "ContentString");
        builder.AddAttribute(37, "name", "ContentString");
        builder.AddAttribute(38, "class", "mceEditor");
        builder.AddAttribute(39, "value", BindConverter.FormatValue(data.ContentString));
        builder.AddAttribute(40, "onchange", EventCallback.Factory.CreateBinder(this, new Action<string>(value => data.ContentString = value), data.ContentString));
        // Tells Blazor the browser itself changes the value attribute, so diffing does not
        // overwrite what the user typed.
        builder.SetUpdatesAttributeName("value");
        builder.CloseElement();
        builder.CloseElement();

        builder.AddMarkupContent(41, "<br><hr><br>");

        // Each region gives its AddTextField calls a fresh sequence-number scope, so repeated
        // calls can reuse sequences 0–3 without clashing.
        builder.OpenRegion(42);
        AddTextField(builder, "SEO標題(建議27個中文字 或是 54個英文字)", data.NewsTagMetaTitle, value => data.NewsTagMetaTitle = value);
        AddTextField(builder, "SEO關鍵字", data.NewsTagMetaKeyWord, value => data.NewsTagMetaKeyWord = value);
        AddTextField(builder, "SEO描述(建議75個中文字 或是 150個英文字)", data.NewsTagMetaDesc, value => data.NewsTagMetaDesc = value);
        builder.CloseRegion();

        builder.AddMarkupContent(43, "<br><hr><br>");

        builder.OpenRegion(44);
        AddTextField(builder, "社群標題(建議27個中文字 或是 54個英文字)", data.NewsTagMetaOGTitle, value => data.NewsTagMetaOGTitle = value);
        AddTextField(builder, "社群圖樣", data.NewsTagMetaOGimage, value => data.NewsTagMetaOGimage = value);
        AddTextField(builder, "社群描述(建議75個中文字 或是 150個英文字", data.NewsTagMetaOGDesc, value => data.NewsTagMetaOGDesc = value);
        AddTextField(builder, "FB類型", data.NewsTagMetaOGType, value => data.NewsTagMetaOGType = value);
        AddTextField(builder, "FB網址", data.NewsTagMetaOGUrl, value => data.NewsTagMetaOGUrl = value);
        builder.CloseRegion();
    }

    /// <summary>
    /// Adds one select option whose value is the int key and whose visible text is the given
    /// description.
    /// </summary>
    private void AddSelectItem(RenderTreeBuilder builder, int value, string text)
    {
        builder.OpenComponent<MudSelectItem<int>>(0);
        builder.AddAttribute(1, "Value", value);
        builder.AddAttribute(2, "ChildContent", (RenderFragment)(content => content.AddContent(0, text)));
        builder.CloseComponent();
    }

    /// <summary>
    /// Shared text field builder; wrapping setter in an EventCallback bound to this makes each edit
    /// re-render the component.
    /// </summary>
    private void AddTextField(RenderTreeBuilder builder, string label, string value, Action<string> setter)
    {
        builder.OpenComponent<MudTextField<string>>(0);
        builder.AddAttribute(1, "Label", label);
        builder.AddAttribute(2, "Value", value);
        builder.AddAttribute(3, "ValueChanged", EventCallback.Factory.Create(this, setter));
        builder.CloseComponent();
    }

    private void RenderButtons(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudButton>(0);
        builder.AddAttribute(1, "Variant", Variant.Filled);
        builder.AddAttribute(2, "Color", Color.Primary);
        builder.AddAttribute(3, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OnSend));
        builder.AddAttribute(4, "ChildContent", (RenderFragment)(content => content.AddMarkupContent(0, "儲存")));
        builder.CloseComponent();

        builder.OpenComponent<MudButton>(5);
        builder.AddAttribute(6, "Variant", Variant.Filled);
        builder.AddAttribute(7, "Color", Color.Secondary);
        // Rebuilds the list URL from the route values, for example DataType 1, page 3, SoryType 0
        // and an empty SortLabel give "/topictag/1/3/0/@".
        builder.AddAttribute(8, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () =>
            _navigation.NavigateTo($"/topictag/{DataType}/{CurrentPage}/{SoryType}/{(string.IsNullOrEmpty(SortLabel) ? "@" : SortLabel)}")));
        builder.AddAttribute(9, "Class", "mx-2");
        builder.AddAttribute(10, "ChildContent", (RenderFragment)(content => content.AddMarkupContent(0, "返回")));
        builder.CloseComponent();
    }

    /// <summary>
    /// Runs only on the first render, when the ContentString textarea already exists in the DOM.
    /// The unload call always runs before the loader.
    /// </summary>
    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        if (firstRender)
        {
            await _jSRuntime.InvokeVoidAsync("TinyMceUnLoad");
            await _jSRuntime.InvokeVoidAsync("TinyMceLoader");
        }
    }
    /// <summary>
    /// Opens its own context from _dbOptions instead of the factory used in OnInitialized. Only a
    /// confirmation or failure message box reports the outcome.
    /// </summary>
    private async Task OnSend()
    {
        using (var context = new BrabeTiaContext(_dbOptions))
        {
            try
            {
                var u = _userService.getCurrentUser();
                // If the row is missing, a minimal one is inserted and committed at once, so the
                // batch update below has a row to match.
                if (context.NewsTag.Where(e => e.NewsTagId == Id).FirstOrDefault() == null)
                {
                    context.NewsTag.Add(new NewsTag()
                    {
                        NewsTagId = Id,
                        DataType = DataType,
                        LCID = CultureInfo.CurrentCulture.LCID
                    });
                    context.SaveChanges();
                }

                // Reads the editor's current content, replacing whatever the textarea binder had
                // stored in data.ContentString.
                var value = await _jSRuntime.InvokeAsync<string>("TinyMceGetValue", "ContentString");
                data.ContentString = value;

                if (!string.IsNullOrEmpty(ParaentId))
                {
                    data.ParaentId = Guid.Parse(ParaentId);
                }

                // Z.EntityFramework.Plus runs this as a single UPDATE statement against the
                // database, bypassing the change tracker. Only the listed columns change;
                // NewsTagId, DataType and LCID keep their stored values.
                context.NewsTag.Where(e => e.NewsTagId == Id).Update(e => new NewsTag ()
                {
					SortBy = data.SortBy,
					LocalizationId = data.LocalizationId,
					BreadcrumbsImg = data.BreadcrumbsImg,
					BreadcrumbsKey = data.BreadcrumbsKey,
					BreadcrumbsName = data.BreadcrumbsName,
					FooterKey = data.FooterKey,
					JsOnInitKey = data.JsOnInitKey,
					HeaderKey = data.HeaderKey,
					NewsTagAlt = data.NewsTagAlt,
					NewsTagMetaDesc = data.NewsTagMetaDesc,
					NewsTagMetaKeyWord = data.NewsTagMetaKeyWord,
					NewsTagMetaOGDesc = data.NewsTagMetaOGDesc,
					NewsTagMetaOGimage = data.NewsTagMetaOGimage,
					NewsTagMetaOGTitle = data.NewsTagMetaOGTitle,
					NewsTagMetaOGType = data.NewsTagMetaOGType,
					NewsTagMetaOGUrl = data.NewsTagMetaOGUrl,
					NewsTagMetaTitle = data.NewsTagMetaTitle,
					NewsTagName = data.NewsTagName,
					ResourceImagesFilesId = data.ResourceImagesFilesId,
					ResourceImagesFilesKey = data.ResourceImagesFilesKey,
					ContentString = data.ContentString,
                    ParaentId = data.ParaentId,
                    IsActive =data.IsActive
                });

                // The batch update has already run by this point; this call saves whatever the
                // context still tracks.
                await context.SaveChangesAsync();

                await _dialogService.ShowMessageBox(
                    "",
                    "完成", yesText: "OK");
            }
            catch (Exception exc)
            {
                // Any exception in the steps above, including a bad ParaentId or a JS failure, is
                // logged and shown as a failure. A row inserted earlier in this call stays in
                // place.
                Log.Error(exc, "");

                await _dialogService.ShowMessageBox(
                    "",
                    "失敗", yesText: "OK");
            }
        }
    }
    /// <summary>
    /// Copies the typed name into the meta title, meta keywords and social title, overwriting
    /// manual edits; typing "News" sets all four to "News".
    /// </summary>
    protected void OnTagNameChange(string value)
    {
        data.NewsTagName = value;
        data.NewsTagMetaTitle = value;
        data.NewsTagMetaKeyWord = value;
        data.NewsTagMetaOGTitle = value;
    }
}
