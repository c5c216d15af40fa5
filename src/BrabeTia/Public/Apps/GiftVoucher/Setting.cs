/*
 * Renders an admin-only settings page for gift vouchers and birthday vouchers, building its markup
 * by hand with a RenderTreeBuilder instead of Razor. OnInitialized loads breadcrumb items and a
 * GiftVoucherSetting from the injected services before the first render. Every input writes
 * straight back into that object through a Value/ValueChanged pair. The save button sends the
 * whole object to the setting service through OnSend and reports the outcome in a message box.
 */
using BrabeTia.Models.Core;
using BrabeTia.Shares.Shared;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;
using Serilog;
using System.Collections.Generic;
using System.Threading.Tasks;
using static BrabeTia.Shares.Enums.EnumHelper;

namespace BrabeTia.Public.Apps.GiftVoucher
{
    /// <summary>
    /// Only users in the Admin role can reach the route, and the page renders inside MainLayout.
    /// </summary>
    [Authorize(Roles = "Admin")]
    [Layout(typeof(MainLayout))]
    [Route("/giftvoucher/setting")]
    public class Setting : BaseComponent
    {
        /// <summary>
        /// The one object that all inputs read and write; OnInitialized replaces this initial
        /// instance with the stored settings, and OnSend saves it as a whole.
        /// </summary>
        protected GiftVoucherSetting data { get; set; } = new GiftVoucherSetting();
        /// <summary>
        /// Breadcrumb trail passed to PageHeader, filled from the common service in OnInitialized.
        /// </summary>
        private List<BreadcrumbItem> items = new List<BreadcrumbItem>();
        /// <summary>
        /// Set by the reference capture in RenderForm once the MudForm instance exists.
        /// </summary>
        private MudForm form;
        /// <summary>
        /// Mirrors the form's validity through the IsValid/IsValidChanged pair; starts false until
        /// the form reports.
        /// </summary>
        private bool success;
        /// <summary>
        /// Mirrors the form's error messages through Errors/ErrorsChanged; starts as an empty
        /// array.
        /// </summary>
        private string[] errors = { };

        /// <summary>
        /// Sequence numbers are literal constants tied to each call site, which lets Blazor's diff
        /// match frames between renders; gaps such as 3 or 105 are harmless, but they must not be
        /// computed at run time.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<PageHeader>(0);
            builder.AddAttribute(1, "items", items);
            builder.CloseComponent();

            builder.OpenComponent<MudContainer>(3);
            builder.AddAttribute(4, "MaxWidth", MaxWidth.False);
            builder.AddAttribute(5, "Class", "mt-4");
            // Each ChildContent lambda gets its own builder, so nested content keeps its own frame
            // order under the parent component.
            builder.AddAttribute(6, "ChildContent", (RenderFragment)(container =>
            {
                container.OpenComponent<MudCard>(7);
                container.AddAttribute(8, "ChildContent", (RenderFragment)(card =>
                {
                    card.OpenComponent<MudCardContent>(9);
                    card.AddAttribute(10, "ChildContent", (RenderFragment)RenderForm);
                    card.CloseComponent();
                }));
                container.CloseComponent();

                container.OpenComponent<MudPaper>(105);
                container.AddAttribute(106, "Class", "pa-4 justify-center my-4 mud-text-align-center");
                container.AddAttribute(107, "ChildContent", (RenderFragment)(paper =>
                {
                    paper.OpenComponent<MudButton>(108);
                    paper.AddAttribute(109, "Variant", Variant.Filled);
                    paper.AddAttribute(110, "Color", Color.Primary);
                    // Passing this as the receiver makes the page re-render after the click
                    // handler finishes.
                    paper.AddAttribute(111, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OnSend));
                    paper.AddAttribute(112, "ChildContent", (RenderFragment)(button => button.AddMarkupContent(113, "儲存")));
                    paper.CloseComponent();
                }));
                container.CloseComponent();
            }));
            builder.CloseComponent();
        }

        /// <summary>
        /// Builds the form with a two-column grid, delegating each card to its own method.
        /// </summary>
        private void RenderForm(RenderTreeBuilder builder)
        {
            builder.OpenComponent<MudForm>(11);
            builder.AddAttribute(12, "Style", "width:99%");
            builder.AddAttribute(13, "IsValid", success);
            // Binding IsValid and Errors by hand is the manual equivalent of Razor's @bind-IsValid
            // and @bind-Errors.
            builder.AddAttribute(14, "IsValidChanged", EventCallback.Factory.Create<bool>(this, value => success = value));
            builder.AddAttribute(15, "Errors", errors);
            builder.AddAttribute(16, "ErrorsChanged", EventCallback.Factory.Create<string[]>(this, value => errors = value));
            builder.AddAttribute(17, "ChildContent", (RenderFragment)(formContent =>
            {
                formContent.OpenComponent<MudGrid>(18);
                formContent.AddAttribute(19, "ChildContent", (RenderFragment)(grid =>
                {
                    grid.OpenComponent<MudItem>(20);
                    grid.AddAttribute(21, "xs", 4);
                    grid.AddAttribute(22, "ChildContent", (RenderFragment)RenderVoucherCard);
                    grid.CloseComponent();

                    grid.OpenComponent<MudItem>(79);
                    grid.AddAttribute(80, "xs", 4);
                    grid.AddAttribute(81, "ChildContent", (RenderFragment)RenderBirthdayCard);
                    grid.CloseComponent();
                }));
                formContent.CloseComponent();
            }));
            // The reference capture comes after all attributes, including ChildContent, because
            // Blazor requires attributes to be added before any other frames of a component.
            builder.AddComponentReferenceCapture(103, value => form = (MudForm)value);
            builder.CloseComponent();
        }

        /// <summary>
        /// Card for the general voucher switch, validity days, registration amount and the cap
        /// fields.
        /// </summary>
        private void RenderVoucherCard(RenderTreeBuilder builder)
        {
            builder.OpenComponent<MudCard>(23);
            builder.AddAttribute(24, "ChildContent", (RenderFragment)(card =>
            {
                card.OpenComponent<MudCardHeader>(25);
                card.AddAttribute(26, "ChildContent", (RenderFragment)(header => header.AddMarkupContent(27, "購物金設定")));
                card.CloseComponent();

                card.OpenComponent<MudCardContent>(29);
                card.AddAttribute(30, "ChildContent", (RenderFragment)(content =>
                {
                    content.OpenComponent<MudSwitch<bool>>(31);
                    content.AddAttribute(32, "Label", "啟用購物金");
                    content.AddAttribute(33, "Class", "mb-3");
                    content.AddAttribute(34, "Color", Color.Primary);
                    content.AddAttribute(35, "Value", data.BackUse);
                    // Creating the callback with this as receiver re-renders the page after each
                    // change, so the UI always reflects data.
                    content.AddAttribute(36, "ValueChanged", EventCallback.Factory.Create<bool>(this, value => data.BackUse = value));
                    content.CloseComponent();

                    content.OpenComponent<MudNumericField<int>>(38);
                    content.AddAttribute(39, "Class", "mb-3");
                    content.AddAttribute(40, "Label", "購物金可使用天數");
                    content.AddAttribute(41, "Variant", Variant.Outlined);
                    // Min is an int to match MudNumericField<int>; entries below 1 are held to 1.
                    content.AddAttribute(42, "Min", 1);
                    content.AddAttribute(43, "HideSpinButtons", true);
                    content.AddAttribute(44, "Value", data.GiftVoucherDay);
                    content.AddAttribute(45, "ValueChanged", EventCallback.Factory.Create<int>(this, value => data.GiftVoucherDay = value));
                    content.CloseComponent();

                    // A text field typed as decimal converts the typed text into the decimal
                    // amount.
                    content.OpenComponent<MudTextField<decimal>>(47);
                    content.AddAttribute(48, "Class", "mb-3");
                    content.AddAttribute(49, "Label", "註冊送購物金");
                    content.AddAttribute(50, "Variant", Variant.Outlined);
                    content.AddAttribute(51, "Value", data.GiftVoucherForReg);
                    content.AddAttribute(52, "ValueChanged", EventCallback.Factory.Create<decimal>(this, value => data.GiftVoucherForReg = value));
                    content.CloseComponent();

                    // The dropdown offers only the values 0 and 2, and its selection is stored in
                    // DiscountType.
                    content.OpenComponent<MudSelect<int>>(54);
                    content.AddAttribute(55, "Label", "折抵上限型態");
                    content.AddAttribute(56, "Variant", Variant.Outlined);
                    content.AddAttribute(57, "Margin", Margin.Dense);
                    content.AddAttribute(58, "AnchorOrigin", Origin.BottomCenter);
                    content.AddAttribute(59, "Value", data.DiscountType);
                    content.AddAttribute(60, "ValueChanged", EventCallback.Factory.Create<int>(this, value => data.DiscountType = value));
                    content.AddAttribute(61, "ChildContent", (RenderFragment)(select =>
                    {
                        select.OpenComponent<MudSelectItem<int>>(62);
                        select.AddAttribute(63, "Value", 0);
                        select.AddAttribute(64, "ChildContent", (RenderFragment)(option => option.AddMarkupContent(65, "無上限")));
                        select.CloseComponent();

                        select.OpenComponent<MudSelectItem<int>>(67);
                        select.AddAttribute(68, "Value", 2);
                        select.AddAttribute(69, "ChildContent", (RenderFragment)(option => option.AddMarkupContent(70, "最高折抵上限%")));
                        select.CloseComponent();
                    }));
                    content.CloseComponent();

                    // The cap field appears only when DiscountType is above zero, and the
                    // ValueChanged re-render adds or removes it right after the selection changes.
                    // For example, choosing 2 shows the field with the second label, and switching
                    // back to 0 removes it while MaxDiscount keeps its last value.
                    if (data.DiscountType > 0)
                    {
                        content.OpenComponent<MudNumericField<decimal>>(71);
                        // A DiscountType of 1 can come only from stored data, since the dropdown
                        // offers 0 and 2; any other positive value gets the second label.
                        content.AddAttribute(72, "Label", data.DiscountType == 1 ? "最高折抵上限" : "最高折抵上限(請填寫小數)");
                        content.AddAttribute(73, "Variant", Variant.Outlined);
                        // Min is written as 0m so its type matches the field's decimal type.
                        content.AddAttribute(74, "Min", 0m);
                        content.AddAttribute(75, "HideSpinButtons", true);
                        content.AddAttribute(76, "Value", data.MaxDiscount);
                        content.AddAttribute(77, "ValueChanged", EventCallback.Factory.Create<decimal>(this, value => data.MaxDiscount = value));
                        content.CloseComponent();
                    }
                }));
                card.CloseComponent();
            }));
            builder.CloseComponent();
        }

        /// <summary>
        /// Card for the birthday voucher schedule switch and its amount, bound the same way as the
        /// voucher card.
        /// </summary>
        private void RenderBirthdayCard(RenderTreeBuilder builder)
        {
            builder.OpenComponent<MudCard>(82);
            builder.AddAttribute(83, "ChildContent", (RenderFragment)(card =>
            {
                card.OpenComponent<MudCardHeader>(84);
                card.AddAttribute(85, "ChildContent", (RenderFragment)(header => header.AddMarkupContent(86, "生日購物金排程設定")));
                card.CloseComponent();

                card.OpenComponent<MudCardContent>(88);
                card.AddAttribute(89, "ChildContent", (RenderFragment)(content =>
                {
                    content.OpenComponent<MudSwitch<bool>>(90);
                    content.AddAttribute(91, "Label", "啟用生日購物金排程");
                    content.AddAttribute(92, "Class", "mb-3");
                    content.AddAttribute(93, "Color", Color.Primary);
                    content.AddAttribute(94, "Value", data.BirthDayVoucherUse);
                    content.AddAttribute(95, "ValueChanged", EventCallback.Factory.Create<bool>(this, value => data.BirthDayVoucherUse = value));
                    content.CloseComponent();

                    content.OpenComponent<MudTextField<decimal>>(97);
                    content.AddAttribute(98, "Class", "mb-3");
                    content.AddAttribute(99, "Label", "生日購物金");
                    content.AddAttribute(100, "Variant", Variant.Outlined);
                    content.AddAttribute(101, "Value", data.BirthDayVoucherAmount);
                    content.AddAttribute(102, "ValueChanged", EventCallback.Factory.Create<decimal>(this, value => data.BirthDayVoucherAmount = value));
                    content.CloseComponent();
                }));
                card.CloseComponent();
            }));
            builder.CloseComponent();
        }

        /// <summary>
        /// Runs once before the first render, so the page is never drawn with the empty initial
        /// setting from the field initializer.
        /// </summary>
        protected override void OnInitialized()
        {
            // The Pages enum member is cast to int because the breadcrumb lookup takes a numeric
            // page id.
            items = _commonService.GetBreadcrumbItem((int)BrabeTia.Shares.Enums.EnumHelper.Pages.GiftVoucherSetting);
            data = _settingService.GetGiftVoucherSetting();

            base.OnInitialized();
        }

        /// <summary>
        /// Saves the current data regardless of form state and always ends in a message box; a true
        /// result shows the first message, false shows the failure message.
        /// </summary>
        private async Task OnSend()
        {
            try
            {
                // Uses the Result of the save call directly, so the success check finishes before
                // either message box is awaited.
                if (_settingService.SaveGiftVoucherSetting(data).Result)
                {
                    await _dialogService.ShowMessageBox("", "完成", "OK");
                }
                else
                {
                    await _dialogService.ShowMessageBox("", "失敗", "OK");
                }

            }
            catch (System.Exception ex)
            {
                // Any exception from the save or the first message box is logged through Serilog
                // with its stack, then the user sees the same failure message as a false result.
                Log.Error(ex, "");
                await _dialogService.ShowMessageBox("", "失敗", "OK");
            }
        }
    }
}
