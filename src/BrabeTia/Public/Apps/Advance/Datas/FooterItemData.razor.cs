/*
 * Shows an admin-only editing page for one footer content entry and saves it to the database. The
 * page has a sort number, a section-type dropdown, and a rich-text area driven by TinyMCE through
 * JavaScript interop. OnInitialized loads the row whose id is Id, or prepares an unsaved new row
 * placed after its siblings. OnAfterRenderAsync attaches the editor once the textarea exists in
 * the DOM. OnSend reads the editor text, inserts a bare row if none exists, then batch-updates
 * that row's editable columns.
 */
using BrabeTia.Context;
using BrabeTia.Shares.Shared;
using BrabeTia.Models.Core;
using BrabeTia.Models.WebSites;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using BrabeTia.Models.ViewModel;
using Microsoft.Extensions.Logging;
using MudBlazor;
using Microsoft.AspNetCore.Authorization;
using Microsoft.JSInterop;
using Z.EntityFramework.Plus;

namespace BrabeTia.Public.Apps.Advance.Datas;

/// <summary>
/// Both route segments must be GUIDs or the route does not match; Id names the content row and PId
/// names the parent footer.
/// </summary>
[Authorize(Roles = "Admin")]
[Microsoft.AspNetCore.Components.Layout(typeof(MainLayout))]
[Route("/footer/item/{Id:guid}/{PId:guid}")]
public class FooterItemData : BaseComponent
{
    [Parameter] public Guid Id { get; set; } = Guid.Empty;
    [Parameter] public Guid PId { get; set; } = Guid.Empty;

    /// <summary>
    /// Breadcrumb trail handed to PageHeader, filled in OnInitialized.
    /// </summary>
    List<BreadcrumbItem> items = new List<BreadcrumbItem>();

    /// <summary>
    /// Holds the values the form binds to; OnInitialized replaces it with the stored row or a new
    /// one.
    /// </summary>
    protected FooterHtmlContent data { get; set; } = new FooterHtmlContent();

    /// <summary>
    /// Two-way bound to the MudForm through the ErrorsChanged callback below.
    /// </summary>
    private string[] errors = new string[] { };
    private MudForm form;
    private bool success;

    /// <summary>
    /// Sequence numbers stay constant literals so the renderer's diff can match frames between
    /// renders. The select-item loop reuses 28 to 31 on every pass, which the diff expects.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<PageHeader>(0);
        builder.AddAttribute(1, "items", items);
        builder.CloseComponent();
        builder.AddMarkupContent(2, "\n");
        builder.OpenComponent<MudContainer>(3);
        builder.AddAttribute(4, "MaxWidth", MaxWidth.False);
        builder.AddAttribute(5, "Class", "mt-4");
        builder.AddAttribute(6, "ChildContent", (RenderFragment)(containerBuilder =>
        {
            containerBuilder.OpenComponent<MudCard>(7);
            containerBuilder.AddAttribute(8, "ChildContent", (RenderFragment)(cardBuilder =>
            {
                cardBuilder.OpenComponent<MudCardContent>(9);
                cardBuilder.AddAttribute(10, "ChildContent", (RenderFragment)(contentBuilder =>
                {
                    contentBuilder.OpenComponent<MudForm>(11);
                    contentBuilder.AddAttribute(12, "Style", "width:99%");
                    // IsValid and Errors are pushed in and written back by the paired Changed
                    // callbacks, keeping success and errors in step with the form.
                    contentBuilder.AddAttribute(13, "IsValid", success);
                    contentBuilder.AddAttribute(14, "IsValidChanged", EventCallback.Factory.Create<bool>(this, value => success = value));
                    contentBuilder.AddAttribute(15, "Errors", errors);
                    contentBuilder.AddAttribute(16, "ErrorsChanged", EventCallback.Factory.Create<string[]>(this, value => errors = value));
                    contentBuilder.AddAttribute(17, "ChildContent", (RenderFragment)(formBuilder =>
                    {
                        formBuilder.OpenComponent<MudTextField<int>>(18);
                        formBuilder.AddAttribute(19, "Label", "排序");
                        formBuilder.AddAttribute(20, "Value", data.SortBy);
                        formBuilder.AddAttribute(21, "ValueChanged", EventCallback.Factory.Create<int>(this, value => data.SortBy = value));
                        formBuilder.CloseComponent();
                        formBuilder.AddMarkupContent(22, "\n                ");
                        formBuilder.OpenComponent<MudSelect<string>>(23);
                        formBuilder.AddAttribute(24, "Label", "類型");
                        formBuilder.AddAttribute(25, "Value", data.SectionTag);
                        formBuilder.AddAttribute(26, "ValueChanged", EventCallback.Factory.Create<string>(this, value => data.SectionTag = value));
                        formBuilder.AddAttribute(27, "ChildContent", (RenderFragment)(selectBuilder =>
                        {
                            // One option per entry from the options service: the entry's Key is
                            // the stored SectionTag and its Value is the shown text.
                            foreach (var item in _optionsService.GetFooterSectionTags())
                            {
                                selectBuilder.OpenComponent<MudSelectItem<string>>(28);
                                selectBuilder.AddAttribute(29, "Value", item.Key);
                                selectBuilder.AddAttribute(30, "ChildContent", (RenderFragment)(itemBuilder =>
                                {
                                    itemBuilder.AddContent(31, item.Value);
                                }));
                                selectBuilder.CloseComponent();
                            }
                        }));
                        formBuilder.CloseComponent();
                        formBuilder.AddMarkupContent(32, "\n\n                <br>\n                ");
                        formBuilder.OpenElement(33, "div");
                        formBuilder.AddAttribute(34, "class", "d-flex");
                        // The id is the handle the TinyMce JavaScript functions use to find this
                        // element; the mceEditor class is set on it too.
                        formBuilder.OpenElement(35, "textarea");
                        formBuilder.AddAttribute(36, "id", "FooterContentString");
                        formBuilder.AddAttribute(37, "name", "FooterContentString");
                        formBuilder.AddAttribute(38, "class", "mceEditor");
                        formBuilder.AddAttribute(39, "value", BindConverter.FormatValue(data.FooterContentString));
                        formBuilder.AddAttribute(40, "onchange", EventCallback.Factory.CreateBinder(this, value => data.FooterContentString = value, data.FooterContentString));
                        // Tells the renderer that onchange updates the value attribute, so the
                        // browser's current text is treated as up to date.
                        formBuilder.SetUpdatesAttributeName("value");
                        formBuilder.CloseElement();
                        formBuilder.CloseElement();
                    }));
                    // Keeps a reference to the rendered MudForm in the form field.
                    contentBuilder.AddComponentReferenceCapture(41, value => form = (MudForm)value);
                    contentBuilder.CloseComponent();
                }));
                cardBuilder.CloseComponent();
            }));
            containerBuilder.CloseComponent();
            containerBuilder.AddMarkupContent(42, "\n\n    ");
            containerBuilder.OpenComponent<MudPaper>(43);
            containerBuilder.AddAttribute(44, "Class", "pa-4 justify-center my-4 mud-text-align-center");
            containerBuilder.AddAttribute(45, "ChildContent", (RenderFragment)(paperBuilder =>
            {
                paperBuilder.OpenComponent<MudButton>(46);
                paperBuilder.AddAttribute(47, "Variant", Variant.Filled);
                paperBuilder.AddAttribute(48, "Color", Color.Primary);
                paperBuilder.AddAttribute(49, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OnSend));
                paperBuilder.AddAttribute(50, "ChildContent", (RenderFragment)(buttonBuilder =>
                {
                    buttonBuilder.AddMarkupContent(51, "儲存");
                }));
                paperBuilder.CloseComponent();
                paperBuilder.AddMarkupContent(52, "\n        ");
                paperBuilder.OpenComponent<MudButton>(53);
                paperBuilder.AddAttribute(54, "Variant", Variant.Filled);
                paperBuilder.AddAttribute(55, "Color", Color.Secondary);
                // Returns to the parent footer's page, built from PId, without a full page reload.
                paperBuilder.AddAttribute(56, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => _navigation.NavigateTo("/footer/data/" + PId.ToString(), false, false)));
                paperBuilder.AddAttribute(57, "Class", "mx-2");
                paperBuilder.AddAttribute(58, "ChildContent", (RenderFragment)(buttonBuilder =>
                {
                    buttonBuilder.AddMarkupContent(59, "返回");
                }));
                paperBuilder.CloseComponent();
            }));
            containerBuilder.CloseComponent();
        }));
        builder.CloseComponent();
    }

    protected override void OnInitialized()
    {
        // The context comes from the factory and is disposed when this block ends.
        using (var coreContext = _dbContextFactory.CreateDbContext())
        {
            items = _commonService.GetBreadcrumbItem(60);
            data = coreContext.FooterHtmlContent.FirstOrDefault(e => e.FooterHtmlContentId == Id);
            // No stored row has this Id, so a new entry is set up in memory only; nothing is
            // written until OnSend.
            if (data == null)
            {
                // Takes the highest SortBy among content rows joined by FooterKey to the parent
                // footer in the current culture, plus 10. Highest 30 gives 40; with no rows
                // FirstOrDefault yields 0, giving 10.
                int SortBy = coreContext.FooterHtmlContent.Join(
                        coreContext.Footer,
                        a => a.FooterKey,
                        b => b.FooterKey,
                        (a, b) => new { a, b })
                    .Where(a => a.b.FooterId == PId && a.b.LCID == System.Globalization.CultureInfo.CurrentCulture.LCID)
                    .OrderByDescending(a => a.a.SortBy)
                    .Select(a => a.a.SortBy)
                    .FirstOrDefault() + 10;
                data = new FooterHtmlContent()
                {
                    FooterHtmlContentId = Id,
                    FooterId = PId,
                    SortBy = SortBy
                };
            }
            base.OnInitialized();
        }
    }

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        // Runs once, after the textarea is in the DOM. Any earlier editor instance is unloaded
        // before the loader attaches to it.
        if (firstRender)
        {
            await _jSRuntime.InvokeVoidAsync("TinyMceUnLoad");
            await _jSRuntime.InvokeVoidAsync("TinyMceLoader");
        }
    }

    /// <summary>
    /// Any exception, including First finding no footer for PId in the current culture, is caught.
    /// It is logged and shown as a failure message box.
    /// </summary>
    private async Task OnSend()
    {
        try
        {
            using (var coreContext = new BrabeTiaContext(_dbOptions))
            {
                UserInfo user = _userService.getCurrentUser()!;

                // The content is read from the editor through JavaScript, not from the value bound
                // to the textarea.
                var result = await _jSRuntime.InvokeAsync<string>("TinyMceGetValue", "FooterContentString");

                data.FooterContentString = result;

                var fData = coreContext.FooterHtmlContent.FirstOrDefault(e => e.FooterHtmlContentId == Id);

                // Supplies the FooterKey for a new row; the row must match both PId and the
                // current culture's LCID.
                var product = coreContext.Footer.First(e => e.FooterId == PId && e.LCID == System.Globalization.CultureInfo.CurrentCulture.LCID);
                if (fData == null)
                {
                    // The inserted row carries only keys and creation info; its section tag, sort
                    // and content are set by the batch update below.
                    coreContext.FooterHtmlContent.Add(new FooterHtmlContent()
                    {
                        FooterHtmlContentId = Id,
                        FooterId = PId,
                        FooterKey = product.FooterKey,
                        CreatedTime = DateTime.Now,
                        CreatedBy = user.UserInfoId,
                    });
                }
                // Saving here commits the insert, so the batch update that follows can find the
                // row.
                coreContext.SaveChanges();

                // This Z.EntityFramework.Plus update runs straight against the database, outside
                // the change tracker. It writes the editable columns and last-update info for the
                // row with this Id, whether it already existed or was just added.
                coreContext.FooterHtmlContent.Where(e => e.FooterHtmlContentId == Id).Update(e => new FooterHtmlContent()
                {
                    SectionTag = data.SectionTag,
                    SortBy = data.SortBy,
                    FooterContentString = result,
                    LastUpdatedBy = user.UserInfoId,
                    LastUpdatedTime = DateTime.Now
                });
                await coreContext.SaveChangesAsync();
                // Called only after both saves succeed, just before the completion message.
                _htmlService.Refresh(true);
                await _dialogService.ShowMessageBox("", "完成", "OK");
            }
        }
        catch (Exception ex)
        {
            Serilog.Log.Error(ex, "");
            await _dialogService.ShowMessageBox("", "失敗", "OK");
        }
    }

}
