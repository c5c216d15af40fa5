/*
 * An admin-only page that lists e-paper subscription emails in a server-paged table, with a search
 * box, an "add" dialog and a delete button on each row. BuildRenderTree wires the table's
 * ServerData to ServerReload, which reads through the injected _context and filters on
 * searchString. OnSearch, OnAdd and Delete each change the filter or the stored rows, then call
 * ReloadServerData on the table reference captured during rendering. Writes open a short-lived
 * BrabeTiaContext built from _dbOptions instead of using _context. The add dialog is driven by the
 * shared visible flag, and the form's validity is two-way bound into success.
 */
using BrabeTia.Context;
using BrabeTia.Models;
using BrabeTia.Models.EPaper;
using BrabeTia.Shares.Shared;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.EntityFrameworkCore;
using MimeMapping;
using MudBlazor;
using MudBlazor.Charts;
using MudBlazor.Interfaces;
using Newtonsoft.Json;
using MudBlazor.Utilities;
using Blazored.Toast.Services;
using Blazored.LocalStorage;
using Z.EntityFramework.Plus;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.Extensions.Configuration;
using System.ComponentModel.DataAnnotations;
using BrabeTia.Exts;
using MoreLinq;
using System.Linq.Expressions;
using SkiaSharp;
using System.Net.Http.Json;
using Microsoft.AspNetCore.Hosting.Server;
using Microsoft.AspNetCore.Identity;

namespace BrabeTia.Public.Apps.Customers
{
    [Microsoft.AspNetCore.Authorization.Authorize(Roles = "Admin")]
    [Layout(typeof(MainLayout))]
    [Route("/membersubscript")]
    public class MemberSubscript : BaseComponent
    {
        /// <summary>
        /// Starts empty so the first render has a value. OnInitialized replaces it with the
        /// breadcrumb trail for this page before that render.
        /// </summary>
        protected List<BreadcrumbItem> items = new List<BreadcrumbItem>();

        /// <summary>
        /// Set by the component reference capture inside BuildRenderTree. OnSearch, OnAdd and
        /// Delete dereference it, so they depend on the table having been rendered at least once.
        /// </summary>
        protected MudTable<OrderEpaper>? table;

        protected DialogOptions dialogOptions = new() { FullWidth = true };

        /// <summary>
        /// Current filter text. OnSearch writes it, and ServerReload reads it on every reload of
        /// the table.
        /// </summary>
        protected string searchString { get; set; } = "";

        /// <summary>
        /// The integer passed to each builder call is a fixed sequence number that Blazor uses to
        /// diff render trees. Each one must stay a constant literal and stay unique within this
        /// method, or updates may patch the wrong elements.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder __builder)
        {
            __builder.OpenComponent<PageHeader>(0);
            __builder.AddAttribute(1, "items", items);
            __builder.CloseComponent();

            __builder.OpenComponent<MudContainer>(2);
            __builder.AddAttribute(3, "MaxWidth", MaxWidth.False);
            __builder.AddAttribute(4, "Class", "mt-4");
            __builder.AddAttribute(5, "ChildContent", (RenderFragment)(b2 =>
            {
                b2.OpenComponent<MudCard>(6);
                b2.AddAttribute(7, "ChildContent", (RenderFragment)(b3 =>
                {
                    b3.OpenComponent<MudCardContent>(8);
                    b3.CloseComponent();
                }));
                b2.CloseComponent();
                b2.AddMarkupContent(9, "<br>");

                b2.OpenComponent<MudTable<OrderEpaper>>(10);
                // The table calls this delegate whenever it needs a page, passing its current
                // paging and sorting state. The cancellation token is dropped, so an in-flight
                // reload is not cancelled when a newer one starts.
                b2.AddAttribute(11, "ServerData", new Func<TableState, CancellationToken, Task<TableData<OrderEpaper>>>((state, token) => ServerReload(state)));
                b2.AddAttribute(12, "Dense", false);
                b2.AddAttribute(13, "Hover", true);
                // The page size comes from the settings service each time the tree is built. The
                // pager below offers the options that _optionsService supplies.
                b2.AddAttribute(14, "RowsPerPage", _settingService.GetSetting().RowsPerPage);
                b2.AddAttribute(15, "ToolBarContent", (RenderFragment)(b3 =>
                {
                    b3.OpenComponent<MudIconButton>(16);
                    b3.AddAttribute(17, "Icon", Icons.Material.Outlined.Add);
                    // Opening the add dialog only flips visible. The dialog reads that flag at
                    // attribute 57 on the next render.
                    b3.AddAttribute(18, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => { visible = true; }));
                    b3.CloseComponent();

                    b3.OpenComponent<MudSpacer>(19);
                    b3.CloseComponent();

                    b3.OpenComponent<MudTextField<string>>(20);
                    b3.AddAttribute(21, "Value", searchString);
                    // Each value change from the text field goes straight to OnSearch, which
                    // stores the text and triggers a server reload.
                    b3.AddAttribute(22, "ValueChanged", EventCallback.Factory.Create<string>(this, OnSearch));
                    b3.AddAttribute(23, "Placeholder", "Search");
                    b3.AddAttribute(24, "Adornment", Adornment.Start);
                    b3.AddAttribute(25, "AdornmentIcon", Icons.Material.Filled.Search);
                    b3.AddAttribute(26, "IconSize", Size.Medium);
                    b3.AddAttribute(27, "Class", "mt-0");
                    b3.CloseComponent();
                }));
                b2.AddAttribute(28, "ColGroup", (RenderFragment)(b3 =>
                {
                    b3.AddMarkupContent(29, "<col>");
                }));
                b2.AddAttribute(30, "HeaderContent", (RenderFragment)(b3 =>
                {
                    b3.OpenComponent<MudTh>(31);
                    b3.AddAttribute(32, "ChildContent", (RenderFragment)(b4 => b4.AddContent(33, "E-Mail")));
                    b3.CloseComponent();

                    b3.OpenComponent<MudTh>(34);
                    b3.AddAttribute(35, "ChildContent", (RenderFragment)(b4 => b4.AddContent(36, "操作")));
                    b3.CloseComponent();
                }));
                b2.AddAttribute(37, "RowTemplate", (RenderFragment<OrderEpaper>)(context => b3 =>
                {
                    b3.OpenComponent<MudTd>(38);
                    b3.AddAttribute(39, "DataLabel", "E-Mail");
                    b3.AddAttribute(40, "ChildContent", (RenderFragment)(b4 => b4.AddContent(41, context.OrderMail)));
                    b3.CloseComponent();

                    b3.OpenComponent<MudTd>(42);
                    b3.AddAttribute(43, "DataLabel", "操作");
                    b3.AddAttribute(44, "ChildContent", (RenderFragment)(b4 =>
                    {
                        b4.OpenComponent<MudTooltip>(45);
                        b4.AddAttribute(46, "Text", "Delete");
                        b4.AddAttribute(47, "ChildContent", (RenderFragment)(b5 =>
                        {
                            b5.OpenComponent<MudIconButton>(48);
                            b5.AddAttribute(49, "Icon", Icons.Material.Filled.Delete);
                            // The closure captures this row's OrderEpaper, so Delete receives the
                            // entity shown in that row.
                            b5.AddAttribute(50, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Delete(context)));
                            b5.CloseComponent();
                        }));
                        b4.CloseComponent();
                    }));
                    b3.CloseComponent();
                }));
                b2.AddAttribute(51, "PagerContent", (RenderFragment)(b3 =>
                {
                    b3.OpenComponent<MudTablePager>(52);
                    b3.AddAttribute(53, "PageSizeOptions", _optionsService.GetPageCount());
                    b3.CloseComponent();
                }));
                b2.AddComponentReferenceCapture(54, r => table = (MudTable<OrderEpaper>)r);
                b2.CloseComponent();
            }));
            __builder.CloseComponent();

            __builder.OpenComponent<MudDialog>(55);
            __builder.AddAttribute(56, "Options", dialogOptions);
            __builder.AddAttribute(57, "Visible", visible);
            // Two-way binding keeps visible in sync when the dialog closes itself, not only when
            // OnClose or OnAdd clear it.
            __builder.AddAttribute(58, "VisibleChanged", EventCallback.Factory.Create<bool>(this, v => { visible = v; }));
            __builder.AddAttribute(59, "TitleContent", (RenderFragment)(b2 =>
            {
                b2.OpenComponent<MudText>(60);
                b2.AddAttribute(61, "Typo", Typo.h6);
                b2.AddAttribute(62, "ChildContent", (RenderFragment)(b3 =>
                {
                    b3.OpenComponent<MudIcon>(63);
                    b3.AddAttribute(64, "Icon", Icons.Material.Filled.Edit);
                    b3.AddAttribute(65, "Class", "mr-3");
                    b3.CloseComponent();
                    b3.AddContent(66, " 新增");
                }));
                b2.CloseComponent();
            }));
            __builder.AddAttribute(67, "DialogContent", (RenderFragment)(b2 =>
            {
                b2.OpenComponent<MudForm>(68);
                // IsValid and Errors are two-way bound. After form.Validate() runs, success and
                // errors hold the form's latest result, which OnAdd then checks.
                b2.AddAttribute(69, "IsValid", success);
                b2.AddAttribute(70, "IsValidChanged", EventCallback.Factory.Create<bool>(this, v => { success = v; }));
                b2.AddAttribute(71, "Errors", errors);
                b2.AddAttribute(72, "ErrorsChanged", EventCallback.Factory.Create<string[]>(this, v => { errors = v; }));
                b2.AddAttribute(73, "ChildContent", (RenderFragment)(b3 =>
                {
                    b3.OpenComponent<MudTextField<string>>(74);
                    b3.AddAttribute(75, "Label", "E-Mail");
                    b3.AddAttribute(76, "InputType", InputType.Email);
                    b3.AddAttribute(77, "Placeholder", "請輸入Email");
                    b3.AddAttribute(78, "Adornment", Adornment.Start);
                    b3.AddAttribute(79, "Required", true);
                    b3.AddAttribute(80, "RequiredError", "Email必填");
                    // The address must pass both the Required check and the EmailAddressAttribute
                    // format check before the form reports it as valid.
                    b3.AddAttribute(81, "Validation", (object)new EmailAddressAttribute() { ErrorMessage = "Email格式錯誤" });
                    b3.AddAttribute(82, "Value", AddEmail);
                    b3.AddAttribute(83, "ValueChanged", EventCallback.Factory.Create<string>(this, v => { AddEmail = v; }));
                    b3.CloseComponent();
                }));
                b2.AddComponentReferenceCapture(84, r => form = (MudForm)r);
                b2.CloseComponent();
            }));
            __builder.AddAttribute(85, "DialogActions", (RenderFragment)(b2 =>
            {
                b2.OpenComponent<MudButton>(86);
                b2.AddAttribute(87, "Variant", Variant.Filled);
                b2.AddAttribute(88, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OnClose));
                b2.AddAttribute(89, "ChildContent", (RenderFragment)(b3 => b3.AddContent(90, "取消")));
                b2.CloseComponent();

                b2.OpenComponent<MudButton>(91);
                b2.AddAttribute(92, "Variant", Variant.Filled);
                b2.AddAttribute(93, "Color", Color.Primary);
                b2.AddAttribute(94, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OnAdd));
                b2.AddAttribute(95, "ChildContent", (RenderFragment)(b3 => b3.AddContent(96, "加入")));
                b2.CloseComponent();
            }));
            __builder.CloseComponent();
        }
        protected override void OnInitialized()
        {
            // The breadcrumb trail is looked up by a fixed identifier through the common service.
            items = _commonService.GetBreadcrumbItem(98);
            base.OnInitialized();
        }

        protected async Task<TableData<OrderEpaper>> ServerReload(TableState state)
        {
            // Reads use the injected context. Nothing is loaded until ToMudTableData turns the
            // query into the table's result using the paging and sorting in state.
            IQueryable<OrderEpaper> data = _context.OrderEpaper.AsQueryable();
            if (!string.IsNullOrEmpty(searchString))
            {
                data = data.Where(e => e.OrderMail.Contains(searchString));
            }

            await Task.Run(() => { });

            return data.ToMudTableData(state);
        }


        protected void OnSearch(string text)
        {
            searchString = text;
            // The returned task is not awaited, so the reload finishes after this handler returns.
            table.ReloadServerData();
        }

        protected bool visible;

        /// <summary>
        /// This flag is written only through the form's IsValidChanged binding. OnAdd treats it as
        /// the gate for saving.
        /// </summary>
        private bool success;

        /// <summary>
        /// Captured from the rendered MudForm. OnAdd calls Validate on it, so the dialog must have
        /// been shown at least once before the add button can work.
        /// </summary>
        MudForm? form;

        private string[] errors = Array.Empty<string>();

        /// <summary>
        /// Bound to the dialog's email field. It is cleared after a successful add or when the
        /// dialog is cancelled, but not after a duplicate or a failed save.
        /// </summary>
        protected string AddEmail = "";

        protected async Task OnAdd()
        {
            // Validation runs first so that success reflects the current input. When the form is
            // invalid, the method does nothing and the field errors stay visible.
            await form.Validate();
            if (success)
            {
                await using BrabeTiaContext context = new(_dbOptions);
                try
                {
                    // The duplicate check uses exact equality, unlike the search's substring
                    // match. On a duplicate, a message is shown and the method returns with the
                    // dialog still open and the typed address kept.
                    if (context.OrderEpaper.Where(e => e.OrderMail == AddEmail).Any())
                    {
                        await _dialogService.ShowMessageBox("失敗", "已有此Email訂閱", "OK", null, null, new() { NoHeader = true });
                        return;
                    }
                    context.OrderEpaper.Add(new OrderEpaper() { OrderMail = AddEmail });
                    await context.SaveChangesAsync();
                    await _dialogService.ShowMessageBox("成功", "加入成功", "OK", null, null, new() { NoHeader = true }); ;
                    // State is reset only after the save succeeds. The dialog closes, the field
                    // clears, and the table reloads so the new row appears.
                    visible = false;
                    AddEmail = "";
                    await table.ReloadServerData();
                }
                catch (Exception ex)
                {
                    // Any failure during the check or the save is logged and reported. The dialog
                    // stays open so the address can be retried.
                    Serilog.Log.Error(ex, "");
                    await _dialogService.ShowMessageBox("失敗", "加入失敗", "OK", null, null, new() { NoHeader = true }); ;
                }
            }
        }

        protected void OnClose()
        {
            visible = false;
            // Only the dialog flag and the typed address are reset. The success and errors values
            // from the last validation stay as they were.
            AddEmail = "";
        }

        protected async Task Delete(OrderEpaper deleteItem)
        {
            // Canceled is true when the confirm dialog is dismissed or cancelled; only a
            // non-cancelled result proceeds to delete.
            bool? result = (await _dialogService.Show<DeleteConfirmDialog>().Result).Canceled;
            if (result == true)
            {
                return;
            }
            await using BrabeTiaContext context = new(_dbOptions);
            // The Z.EntityFramework.Plus batch Delete runs directly in the database without
            // loading entities. It matches by email, so every row sharing that address is removed,
            // not just the clicked entity.
            context.OrderEpaper.Where(e => e.OrderMail == deleteItem.OrderMail).Delete();
            await context.SaveChangesAsync();
            // The table reloads from the server, so the page reflects the rows that remain after
            // the delete.
            await table.ReloadServerData();
        }
    }
}
