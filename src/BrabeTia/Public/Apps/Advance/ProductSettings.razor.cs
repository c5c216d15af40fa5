/*
 * Renders an admin-only settings page for the product display options in an AppSetting's
 * ProductSetting, built directly with RenderTreeBuilder. OnInitialized loads the breadcrumb and
 * the current AppSetting from the services before the first render. The number fields, switch and
 * select then write each change straight back into that same object through their ValueChanged
 * callbacks. The save button's OnSend passes the edited object to the setting service and reports
 * the outcome in a message box.
 */
using BrabeTia;
using BrabeTia.Exts;
using BrabeTia.Models.Core;
using BrabeTia.Models.WebSites;
using BrabeTia.Public;
using BrabeTia.Shares.Shared;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.EntityFrameworkCore;
using MimeMapping;
using MudBlazor;
using Serilog;
using Z.EntityFramework.Plus;

namespace BrabeTia.Public.Apps.Advance
{
    [Authorize(Roles = "Admin")]
    [Layout(typeof(MainLayout))]
    [Route("/productsetting")]
    public class ProductSettings : BaseComponent
    {
        /// <summary>
        /// Assigned by the reference capture in RenderForm, so it stays null until the form has
        /// rendered once.
        /// </summary>
        MudForm form;
        private List<BreadcrumbItem> items = new List<BreadcrumbItem>();
        /// <summary>
        /// This default only keeps the field non-null until OnInitialized replaces it with the
        /// stored setting. Whatever object ends up here must carry a non-null ProductSetting,
        /// because RenderFields dereferences it on every render.
        /// </summary>
        protected AppSetting? data { get; set; } = new AppSetting();
        /// <summary>
        /// success and errors are written back by the form's IsValidChanged and ErrorsChanged
        /// callbacks, which forms a hand-written two-way binding.
        /// </summary>
        bool success;
        string[] errors = { };

        /// <summary>
        /// Builds a page header, then a container holding the form card and a paper with the save
        /// button. The sequence arguments identify frames for Blazor's diffing, so each must stay a
        /// fixed literal that is unique within its own builder.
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
                    // The method group becomes a RenderFragment, so RenderForm gets its own
                    // builder and its sequence numbers start again at 0.
                    card.AddAttribute(9, "ChildContent", (RenderFragment)RenderForm);
                    card.CloseComponent();
                }));
                container.CloseComponent();

                container.OpenComponent<MudPaper>(10);
                container.AddAttribute(11, "Class", "pa-4 justify-center my-4 mud-text-align-center");
                container.AddAttribute(12, "ChildContent", (RenderFragment)(paper =>
                {
                    paper.OpenComponent<MudButton>(13);
                    paper.AddAttribute(14, "Variant", Variant.Filled);
                    paper.AddAttribute(15, "Color", Color.Primary);
                    // The callback is created with this as receiver, so the component re-renders
                    // after OnSend completes and its message box closes.
                    paper.AddAttribute(16, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OnSend));
                    paper.AddAttribute(17, "ChildContent", (RenderFragment)(button => button.AddContent(18, "儲存")));
                    paper.CloseComponent();
                }));
                container.CloseComponent();
            }));
            builder.CloseComponent();
        }

        private void RenderForm(RenderTreeBuilder builder)
        {
            builder.OpenComponent<MudForm>(0);
            builder.AddAttribute(1, "Style", "width:99%");
            builder.AddAttribute(2, "IsValid", success);
            builder.AddAttribute(3, "IsValidChanged", EventCallback.Factory.Create<bool>(this, value => success = value));
            builder.AddAttribute(4, "Errors", errors);
            builder.AddAttribute(5, "ErrorsChanged", EventCallback.Factory.Create<string[]>(this, value => errors = value));
            builder.AddAttribute(6, "ChildContent", (RenderFragment)(formContent =>
            {
                formContent.OpenComponent<MudGrid>(7);
                formContent.AddAttribute(8, "ChildContent", (RenderFragment)(grid =>
                {
                    grid.OpenComponent<MudItem>(9);
                    grid.AddAttribute(10, "xs", 4);
                    grid.AddAttribute(11, "ChildContent", (RenderFragment)RenderFields);
                    grid.CloseComponent();
                }));
                formContent.CloseComponent();
            }));
            // The capture frame comes after all attributes because the builder accepts attributes
            // only directly after the component is opened.
            builder.AddComponentReferenceCapture(12, value => this.form = (MudForm)value);
            builder.CloseComponent();
        }

        /// <summary>
        /// Each editor pairs Value with a ValueChanged that writes the same property of
        /// data.ProductSetting. Edits therefore change the loaded object in place, and nothing is
        /// stored until OnSend runs.
        /// </summary>
        private void RenderFields(RenderTreeBuilder builder)
        {
            builder.OpenComponent<MudTextField<int>>(0);
            builder.AddAttribute(1, "Label", "每頁幾筆");
            builder.AddAttribute(2, "Value", data.ProductSetting.PageNum);
            builder.AddAttribute(3, "ValueChanged", EventCallback.Factory.Create<int>(this, value => data.ProductSetting.PageNum = value));
            builder.CloseComponent();

            builder.OpenComponent<MudTextField<int>>(4);
            builder.AddAttribute(5, "Label", "每列幾筆");
            builder.AddAttribute(6, "Value", data.ProductSetting.ColCountNum);
            builder.AddAttribute(7, "ValueChanged", EventCallback.Factory.Create<int>(this, value => data.ProductSetting.ColCountNum = value));
            builder.CloseComponent();

            builder.OpenComponent<MudSwitch<bool>>(8);
            builder.AddAttribute(9, "Label", "產品導航");
            builder.AddAttribute(10, "Color", Color.Primary);
            builder.AddAttribute(11, "Value", data.ProductSetting.EnableNav);
            builder.AddAttribute(12, "ValueChanged", EventCallback.Factory.Create<bool>(this, value => data.ProductSetting.EnableNav = value));
            builder.CloseComponent();

            // AsideType is chosen from three fixed items: 0 for the left side, 1 for the right
            // side and -1 for not shown.
            builder.OpenComponent<MudSelect<int>>(13);
            builder.AddAttribute(14, "Label", "側邊欄位置");
            builder.AddAttribute(15, "Value", data.ProductSetting.AsideType);
            builder.AddAttribute(16, "ValueChanged", EventCallback.Factory.Create<int>(this, value => data.ProductSetting.AsideType = value));
            builder.AddAttribute(17, "ChildContent", (RenderFragment)(select =>
            {
                select.OpenComponent<MudSelectItem<int>>(18);
                select.AddAttribute(19, "Value", 0);
                select.AddAttribute(20, "ChildContent", (RenderFragment)(item => item.AddContent(21, "左側")));
                select.CloseComponent();

                select.OpenComponent<MudSelectItem<int>>(22);
                select.AddAttribute(23, "Value", 1);
                select.AddAttribute(24, "ChildContent", (RenderFragment)(item => item.AddContent(25, "右側")));
                select.CloseComponent();

                select.OpenComponent<MudSelectItem<int>>(26);
                select.AddAttribute(27, "Value", -1);
                select.AddAttribute(28, "ChildContent", (RenderFragment)(item => item.AddContent(29, "不顯示")));
                select.CloseComponent();
            }));
            builder.CloseComponent();
        }

        /// <summary>
        /// Both loads are synchronous, so the breadcrumb and the setting are in place before the
        /// first render. The value 87 is passed to the breadcrumb lookup as it stands.
        /// </summary>
        protected override void OnInitialized()
        {
            items = _commonService.GetBreadcrumbItem(87);

            data = _settingService.GetSetting();
            base.OnInitialized();
        }

        /// <summary>
        /// Sends the current data object, with all in-place edits, to SaveSetting and waits for its
        /// boolean result. True shows the completion box and false shows the failure box.
        /// </summary>
        async Task OnSend()
        {
            try
            {
                if (_settingService.SaveSetting(data).Result)
                {
                    await _dialogService.ShowMessageBox("", "完成");
                }
                else
                {
                    await _dialogService.ShowMessageBox("", "失敗");
                }
            }
            catch (Exception ex)
            {
                // An exception from the save or from the first message box is logged with an empty
                // message, then reported with the same failure box as a false result.
                Log.Error(ex, "");
                await _dialogService.ShowMessageBox("", "失敗");
            }
        }
    }
}
