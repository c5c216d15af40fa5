/*
 * Renders an admin-only edit page for one JsOnInit record, picked by the Guid in the route, with a
 * name field plus save and back buttons. On initialization it loads the breadcrumb items and the
 * record, and falls back to a new unsaved record carrying the route Id when none is found. Typing
 * in the field writes straight into data through its ValueChanged callback. The save button runs
 * OnSend, which inserts a row for the Id if none exists and then writes the name and update audit
 * fields with a batch update. A message box reports success or failure, and failures are also
 * logged.
 */
using BrabeTia.Context;
using BrabeTia.Models.WebSites;
using BrabeTia.Shares.Shared;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;
using Serilog;
using Z.EntityFramework.Plus;

namespace BrabeTia.Public.Apps.Advance.Datas;

[Authorize(Roles = "Admin")]
[Layout(typeof(MainLayout))]
[Route("/jsinit/data/{Id:guid}")]
public class JsInitsData : BaseComponent {

    /// <summary>
    /// Filled from the {Id:guid} route segment, so a URL whose segment is not a Guid never reaches
    /// this page.
    /// </summary>
    [Microsoft.AspNetCore.Components.Parameter]
    public Guid Id { get; set; } = Guid.Empty;
    private List<BreadcrumbItem> items = [];
    protected JsOnInit data { get; set; } = new();

    private MudForm form;
    private bool success;
    private string[] errors = [];

    /// <summary>
    /// Sequence numbers are constants, so each frame keeps the same number on every render and
    /// Blazor's diff can match old frames to new ones.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder) {
        builder.OpenComponent<PageHeader>(0);
        builder.AddAttribute(1, "items", items);
        builder.CloseComponent();
        builder.AddMarkupContent(2, "\n");
        builder.OpenComponent<MudContainer>(3);
        builder.AddAttribute(4, "MaxWidth", MaxWidth.False);
        builder.AddAttribute(5, "Class", "mt-4");
        builder.AddAttribute(6, "ChildContent", (RenderFragment)(containerBuilder => {
            containerBuilder.OpenComponent<MudCard>(7);
            containerBuilder.AddAttribute(8, "ChildContent", (RenderFragment)(cardBuilder => {
                cardBuilder.OpenComponent<MudCardContent>(9);
                cardBuilder.AddAttribute(10, "ChildContent", (RenderFragment)(contentBuilder => {
                    contentBuilder.OpenComponent<MudForm>(11);
                    contentBuilder.AddAttribute(12, "Style", "width:99%");
                    contentBuilder.AddAttribute(13, "IsValid", success);
                    // Value/ValueChanged pairs like this one give two-way binding: the form pushes
                    // its validity into success and its messages into errors, and the next render
                    // passes those values back in.
                    contentBuilder.AddAttribute(14, "IsValidChanged", EventCallback.Factory.Create<bool>(this, value => success = value));
                    contentBuilder.AddAttribute(15, "Errors", errors);
                    contentBuilder.AddAttribute(16, "ErrorsChanged", EventCallback.Factory.Create<string[]>(this, value => errors = value));
                    contentBuilder.AddAttribute(17, "ChildContent", (RenderFragment)(formBuilder => {
                        formBuilder.OpenComponent<MudTextField<string>>(18);
                        formBuilder.AddAttribute(19, "Label", "名稱");
                        formBuilder.AddAttribute(20, "Value", data.JsOnInitName);
                        formBuilder.AddAttribute(21, "ValueChanged", EventCallback.Factory.Create<string>(this, value => data.JsOnInitName = value));
                        formBuilder.CloseComponent();
                    }));
                    // Assigns form once the MudForm instance exists after rendering, so form is
                    // null during the first BuildRenderTree.
                    contentBuilder.AddComponentReferenceCapture(22, value => form = (MudForm)value);
                    contentBuilder.CloseComponent();
                }));
                cardBuilder.CloseComponent();
            }));
            containerBuilder.CloseComponent();
            containerBuilder.AddMarkupContent(23, "\n\n    ");
            containerBuilder.OpenComponent<MudPaper>(24);
            containerBuilder.AddAttribute(25, "Class", "pa-4 justify-center my-4 mud-text-align-center");
            containerBuilder.AddAttribute(26, "ChildContent", (RenderFragment)(paperBuilder => {
                paperBuilder.OpenComponent<MudButton>(27);
                paperBuilder.AddAttribute(28, "Variant", Variant.Filled);
                paperBuilder.AddAttribute(29, "Color", Color.Primary);
                paperBuilder.AddAttribute(30, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OnSend));
                paperBuilder.AddAttribute(31, "ChildContent", (RenderFragment)(buttonBuilder => {
                    buttonBuilder.AddMarkupContent(32, "儲存");
                }));
                paperBuilder.CloseComponent();
                paperBuilder.AddMarkupContent(33, "\n        ");
                paperBuilder.OpenComponent<MudButton>(34);
                paperBuilder.AddAttribute(35, "Variant", Variant.Filled);
                paperBuilder.AddAttribute(36, "Color", Color.Secondary);
                // Goes back to the list route in-app: no forced reload and no replacing of the
                // history entry.
                paperBuilder.AddAttribute(37, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => _navigation.NavigateTo("/jsinit", false, false)));
                paperBuilder.AddAttribute(38, "Class", "mx-2");
                paperBuilder.AddAttribute(39, "ChildContent", (RenderFragment)(buttonBuilder => {
                    buttonBuilder.AddMarkupContent(40, "返回");
                }));
                paperBuilder.CloseComponent();
            }));
            containerBuilder.CloseComponent();
        }));
        builder.CloseComponent();
    }

    protected override void OnInitialized( ) {
        using BrabeTiaContext _db = _dbContextFactory.CreateDbContext();
        {
            // The breadcrumb items come from the common service, keyed by a fixed number.
            items = _commonService.GetBreadcrumbItem(70);
            data = _db.JsOnInit.Where(e => e.JsOnInitId == Id).FirstOrDefault();
            // No stored row yet, so the page edits a blank record that already holds the route Id,
            // and a save creates the row under that Guid.
            if (data == null)
                data = new JsOnInit { JsOnInitId = Id };
            base.OnInitialized();
        }
    }

    /// <summary>
    /// Uses a context created for this click only, which is disposed when the method returns.
    /// </summary>
    private async Task OnSend( ) {
        using BrabeTiaContext _db = new BrabeTiaContext(_dbOptions);
        try {
            // The same user id fills the creator fields on insert and the last-updated fields
            // below.
            var user = _userService.getCurrentUser();
            // The insert has to be committed by SaveChanges before the batch update runs, because
            // that update goes straight to the database and matches only rows already stored
            // there.
            if (_db.JsOnInit.Where(e => e.JsOnInitId == Id).FirstOrDefault() == null) {
                _db.JsOnInit.Add(new JsOnInit { JsOnInitId = Id, CreatedBy = user.UserInfoId, CreatedTime = DateTime.Now });
            }
            _db.SaveChanges();

            // This Z.EntityFramework.Plus Update sends one UPDATE statement for the matching row
            // and skips the change tracker. It sets only the name and the last-updated fields.
            _db.JsOnInit
                    .Where(e => e.JsOnInitId == Id)
                    .Update(e => new JsOnInit {
                        JsOnInitName=data.JsOnInitName,
                        LastUpdatedBy = user.UserInfoId,
                        LastUpdatedTime = DateTime.Now,
                    });
            await _db.SaveChangesAsync();
            await _dialogService.ShowMessageBox(string.Empty, "完成", "OK");
        }
        catch (Exception ex) {
            // Any exception from the lookup, insert or update ends up here, and the user sees a
            // failure box instead of the done box.
            Log.Error(ex, "");
            await _dialogService.ShowMessageBox(string.Empty, "失敗", "OK");
        }
    }
}
