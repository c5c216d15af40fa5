/*
 * Admin-only page for editing one BodyTemplate row, chosen by the Guid in the route. OnInitialized
 * loads that row into data, or an unsaved new BodyTemplate with the same Id when none exists. The
 * hand-built render tree binds five text fields and a switch to data's properties, so edits stay
 * in memory until the save button runs OnSend. OnSend makes sure a row exists, writes every edited
 * column in one batch update and then calls _htmlService.Refresh. The back button only navigates
 * to /bodytemplate, so unsaved edits are discarded.
 */
using BrabeTia.Context;
using BrabeTia.Models;
using BrabeTia.Models.WebSites;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Server;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.EntityFrameworkCore;
using MudBlazor;
using Serilog;
using Z.EntityFramework.Plus;

namespace BrabeTia.Public.Apps.Advance.Datas;

/// <summary>
/// The :guid constraint means a URL whose last segment does not parse as a Guid does not match this
/// page.
/// </summary>
[Route("/bodytemplate/data/{Id:guid}")]
[Layout(typeof(BrabeTia.Shares.Shared.MainLayout))]
[Microsoft.AspNetCore.Authorization.Authorize(Roles = "Admin")]
public class BodytemplateData : BaseComponent
{
    /// <summary>
    /// Filled from the route segment; the Guid.Empty default applies only before parameters are
    /// set.
    /// </summary>
    [Parameter]
    public Guid Id { get; set; } = Guid.Empty;
    protected override void OnInitialized()
    {
        using (BrabeTiaContext context = _dbContextFactory.CreateDbContext())
        {
            items = _commonService.GetBreadcrumbItem(62);
            data = context.BodyTemplate.Where(e => e.BodyTemplateId == Id).FirstOrDefault();
            // The new instance is not added to the context, so a missing row renders empty fields
            // and nothing reaches the database until OnSend.
            if (data == null)
                data = new BodyTemplate() { BodyTemplateId = Id };
            base.OnInitialized();
        }
    }
    private async Task OnSend()
    {
        using (BrabeTiaContext context = new(_dbOptions))
        {
            try
            {
                // The batch Update below changes only rows already in the table, so for a new Id a
                // stub holding just the key is inserted and committed first. Without it, saving a
                // new template would update zero rows.
                if (context.BodyTemplate.Where(e => e.BodyTemplateId == Id).FirstOrDefault() == null)
                {
                    context.BodyTemplate.Add(new BodyTemplate() { BodyTemplateId = Id });
                }
                context.SaveChanges();
                // Z.EntityFramework.Plus Update runs one UPDATE statement in the database, outside
                // change tracking, copying the six listed properties from data. BodyTemplateId is
                // not in the list, so the key stays as it is.
                context.BodyTemplate.Where(e => e.BodyTemplateId == Id)
                .Update(e => new BodyTemplate
                {
                    BodyTemplateDesc = data.BodyTemplateDesc,
                    BodyTemplateHtmlStart = data.BodyTemplateHtmlStart,
                    BodyTemplateHtmlEnd = data.BodyTemplateHtmlEnd,
                    IsActive = data.IsActive,
                    SubBodyTemplateHtmlEnd = data.SubBodyTemplateHtmlEnd,
                    SubBodyTemplateHtmlStart = data.SubBodyTemplateHtmlStart
                });
                await context.SaveChangesAsync();
                // Runs only after the update succeeded; any exception above jumps to the catch
                // block and skips the refresh.
                _htmlService.Refresh();
                await _dialogService.ShowMessageBox("", "完成", "OK");
            }
            catch (Exception ex)
            {
                // Logs the exception and then shows a failure message box instead of letting the
                // error reach the circuit.
                Log.Error(ex, "");
                await _dialogService.ShowMessageBox("", "失敗", "OK");
            }
        }
    }
    /// <summary>
    /// Sequence numbers are fixed literals that Blazor uses to diff renders. They must stay the
    /// same for the same element on every render, so new elements need new numbers rather than
    /// renumbering existing ones.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<BrabeTia.Shares.Shared.PageHeader>(0);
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
                    // IsValid and Errors are two-way bound, so the form's validation state is
                    // copied into success and errors when it changes.
                    contentBuilder.AddAttribute(13, "IsValid", success);
                    contentBuilder.AddAttribute(14, "IsValidChanged", EventCallback.Factory.Create<bool>(this, value => success = value));
                    contentBuilder.AddAttribute(15, "Errors", errors);
                    contentBuilder.AddAttribute(16, "ErrorsChanged", EventCallback.Factory.Create<string[]>(this, value => errors = value));
                    contentBuilder.AddAttribute(17, "ChildContent", (RenderFragment)(formBuilder =>
                    {
                        // A lines value of 0 gives a single-line description field; the four HTML
                        // fields get five lines each.
                        AddTextField(formBuilder, 18, "描述", 0, data.BodyTemplateDesc, value => data.BodyTemplateDesc = value);
                        formBuilder.AddMarkupContent(19, "\n                ");
                        AddTextField(formBuilder, 20, "Body開始:", 5, data.BodyTemplateHtmlStart, value => data.BodyTemplateHtmlStart = value);
                        formBuilder.AddMarkupContent(21, "\n                ");
                        AddTextField(formBuilder, 22, "Body結束:", 5, data.BodyTemplateHtmlEnd, value => data.BodyTemplateHtmlEnd = value);
                        formBuilder.AddMarkupContent(23, "\n                ");
                        AddTextField(formBuilder, 24, "內容共用開始:", 5, data.SubBodyTemplateHtmlStart, value => data.SubBodyTemplateHtmlStart = value);
                        formBuilder.AddMarkupContent(25, "\n                ");
                        AddTextField(formBuilder, 26, "內容共用結束:", 5, data.SubBodyTemplateHtmlEnd, value => data.SubBodyTemplateHtmlEnd = value);
                        formBuilder.AddMarkupContent(27, "\n                ");
                        formBuilder.OpenComponent<MudSwitch<bool>>(28);
                        formBuilder.AddAttribute(29, "Color", Color.Primary);
                        formBuilder.AddAttribute(30, "Value", data.IsActive);
                        // Toggling the switch writes straight into data.IsActive, like the text
                        // fields' setters.
                        formBuilder.AddAttribute(31, "ValueChanged", EventCallback.Factory.Create<bool>(this, value => data.IsActive = value));
                        formBuilder.AddAttribute(32, "ChildContent", (RenderFragment)(switchBuilder => switchBuilder.AddMarkupContent(33, "是否啟用")));
                        formBuilder.CloseComponent();
                    }));
                    // After rendering, the MudForm instance is stored in form.
                    contentBuilder.AddComponentReferenceCapture(34, reference => form = (MudForm)reference);
                    contentBuilder.CloseComponent();
                }));
                cardBuilder.CloseComponent();
            }));
            containerBuilder.CloseComponent();
            containerBuilder.AddMarkupContent(35, "\n\n    ");
            containerBuilder.OpenComponent<MudPaper>(36);
            containerBuilder.AddAttribute(37, "Class", "pa-4 justify-center my-4 mud-text-align-center");
            containerBuilder.AddAttribute(38, "ChildContent", (RenderFragment)(paperBuilder =>
            {
                paperBuilder.OpenComponent<MudButton>(39);
                paperBuilder.AddAttribute(40, "Variant", Variant.Filled);
                paperBuilder.AddAttribute(41, "Color", Color.Primary);
                // Because the callback is created with this, the component re-renders once
                // OnSend's task completes.
                paperBuilder.AddAttribute(42, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OnSend));
                paperBuilder.AddAttribute(43, "ChildContent", (RenderFragment)(buttonBuilder => buttonBuilder.AddMarkupContent(44, "儲存")));
                paperBuilder.CloseComponent();
                paperBuilder.AddMarkupContent(45, "\n        ");
                paperBuilder.OpenComponent<MudButton>(46);
                paperBuilder.AddAttribute(47, "Variant", Variant.Filled);
                paperBuilder.AddAttribute(48, "Color", Color.Secondary);
                paperBuilder.AddAttribute(49, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => _navigation.NavigateTo("/bodytemplate")));
                paperBuilder.AddAttribute(50, "Class", "mx-2");
                paperBuilder.AddAttribute(51, "ChildContent", (RenderFragment)(buttonBuilder => buttonBuilder.AddMarkupContent(52, "返回")));
                paperBuilder.CloseComponent();
            }));
            containerBuilder.CloseComponent();
        }));
        builder.CloseComponent();
    }
    private void AddTextField(RenderTreeBuilder builder, int sequence, string label, int lines, string value, Action<string> setValue)
    {
        // OpenRegion starts a separate sequence scope, so the inner numbers 0 to 4 cannot clash
        // with the caller's numbers such as 18 or 20, and each call gets its own region.
        builder.OpenRegion(sequence);
        builder.OpenComponent<MudTextField<string>>(0);
        builder.AddAttribute(1, "Label", label);
        // When lines is 0 the Lines attribute is left out entirely, so MudTextField keeps its own
        // default.
        if (lines > 0)
            builder.AddAttribute(2, "Lines", lines);
        builder.AddAttribute(3, "Value", value);
        builder.AddAttribute(4, "ValueChanged", EventCallback.Factory.Create<string>(this, setValue));
        builder.CloseComponent();
        builder.CloseRegion();
    }
    /// <summary>
    /// Breadcrumb items for PageHeader, set once in OnInitialized.
    /// </summary>
    private List<BreadcrumbItem> items { get; set; } = new List<BreadcrumbItem>();
    private MudForm form = default!;
    /// <summary>
    /// The single in-memory copy that all inputs edit and that OnSend reads from.
    /// </summary>
    protected  BodyTemplate data { get; set; } = new BodyTemplate();
    private string[] errors = Array.Empty<string>();
    private bool success;
}
