/*
 * Renders an admin page for a single member order as a set of tab panels. Each panel is a card of
 * fields above a bar of action buttons. BuildRenderTree builds the tabs, and each Build...Panel
 * method fills one tab through small static helpers that wrap each MudBlazor component in its own
 * render region. Every panel reads and writes the same `data` object, so an edit made on one tab
 * shows on any other tab that displays that property on the next render. Buttons hand the work to
 * handlers such as OnSend, OnSaveShip and OnOpenInvoice, and the back button returns to the order
 * list using the paging and sort values from the route.
 */
using BrabeTia.Models.Orders;
using BrabeTia.Shares.Shared;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Threading.Tasks;

namespace BrabeTia.Public.Apps.Orders
{
    /// <summary>
    /// Only users in the Admin role can reach the page. All four route templates need the order Id.
    /// The optional CurrentPage, SoryType and SortLabel segments carry the list's paging and sort
    /// state, which GoBack puts back into the list URL.
    /// </summary>
    [Authorize(Roles = "Admin")]
    [Layout(typeof(MainLayout))]
    [Route("/addordermasterformember/data/{Id:guid}")]
    [Route("/addordermasterformember/data/{Id:guid}/{CurrentPage:int}")]
    [Route("/addordermasterformember/data/{Id:guid}/{CurrentPage:int}/{SoryType:int}")]
    [Route("/addordermasterformember/data/{Id:guid}/{CurrentPage:int}/{SoryType:int}/{SortLabel}")]
    public class AddOrderMasterForMember : AddOrderMasterForMemberBase
    {
        /// <summary>
        /// CSS classes shared by every panel's button bar: padding, centred content and vertical
        /// margin.
        /// </summary>
        private const string ButtonBarClass = "pa-4 justify-center my-4 mud-text-align-center";
        /// <summary>
        /// Fixed notice rendered alongside both reply editors.
        /// </summary>
        private const string ReplyNote = "※注意！於此回覆信件插入圖片無法正常顯示，僅可編輯文字格式。";
        /// <summary>
        /// Seven col elements, one per detail-table column. The first six take 20+20+10+10+10+10 =
        /// 80% of the width, and the last, unsized column takes the remaining 20%.
        /// </summary>
        private const string ColGroupMarkup =
            "<col style=\"width: 20%\">\n<col style=\"width: 20%\">\n<col style=\"width: 10%\">\n" +
            "<col style=\"width: 10%\">\n<col style=\"width: 10%\">\n<col style=\"width: 10%\">\n<col>";

        /// <summary>
        /// Sequence numbers restart at 0 inside each child-content lambda because each lambda
        /// writes to its own builder. The helpers below get the same effect inside a shared builder
        /// by using OpenRegion.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // Page header component, given the `items` collection.
            builder.OpenComponent<PageHeader>(0);
            builder.AddAttribute(1, "items", items);
            builder.CloseComponent();

            // MaxWidth.False lets the container span the full page width.
            builder.OpenComponent<MudContainer>(2);
            builder.AddAttribute(3, "MaxWidth", MaxWidth.False);
            builder.AddAttribute(4, "Class", "mt-4");
            builder.AddAttribute(5, "ChildContent", (RenderFragment)(container =>
            {
                container.OpenComponent<MudTabs>(0);
                // TabChange receives the index of the newly active panel. MudTabs counts only the
                // panels that were actually rendered, so when the shipping tab is left out, every
                // later panel's index drops by one.
                container.AddAttribute(1, "ActivePanelIndexChanged", EventCallback.Factory.Create<int>(this, TabChange));
                container.AddAttribute(2, "ChildContent", (RenderFragment)(tabs =>
                {
                    // The sequence passed to AddPanel is fixed per tab rather than tied to its
                    // position. That lets the diff keep matching each panel when the shipping tab
                    // appears or disappears.
                    AddPanel(tabs, 0, "訂單資料" + data.OrderNo, BuildOrderPanel);
                    // The setting is read on every render, so changing OpenShipService shows or
                    // hides the shipping tab the next time this page renders.
                    if (_settingService.GetSetting().OpenShipService)
                    {
                        AddPanel(tabs, 1, "物流資料", BuildShipPanel);
                    }
                    AddPanel(tabs, 2, "付款/發票資料", BuildPaymentPanel);
                    AddPanel(tabs, 3, "退貨", BuildReturnPanel);
                    AddPanel(tabs, 4, "退貨申請回覆", BuildReplyRequestPanel);
                    AddPanel(tabs, 5, "退貨結果回覆", BuildReplyResultPanel);
                    AddPanel(tabs, 6, "訂單信件通知", BuildQuestionPanel);
                }));
                container.CloseComponent();
            }));
            builder.CloseComponent();
        }

        /// <summary>
        /// Only this panel wraps its fields in a MudForm. Fields on the other tabs take part in no
        /// form validation.
        /// </summary>
        private void BuildOrderPanel(RenderTreeBuilder builder)
        {
            AddCard(builder, 0, card =>
            {
                card.OpenComponent<MudForm>(0);
                card.AddAttribute(1, "Style", "width:100%");
                // Two-way binding of the form's validity and error list. MudForm reports changes
                // through the Changed callbacks into `success` and `errors`, and those values are
                // passed back in on the next render.
                card.AddAttribute(2, "IsValid", success);
                card.AddAttribute(3, "IsValidChanged", EventCallback.Factory.Create<bool>(this, value => success = value));
                card.AddAttribute(4, "Errors", errors);
                card.AddAttribute(5, "ErrorsChanged", EventCallback.Factory.Create<string[]>(this, value => errors = value));
                card.AddAttribute(6, "ChildContent", (RenderFragment)(formContent => AddGrid(formContent, 0, BuildOrderFields)));
                // Stores the rendered MudForm instance in `form` once it exists. Before the first
                // render completes, the field has not been assigned by this capture.
                card.AddComponentReferenceCapture(7, reference => form = (MudForm)reference);
                card.CloseComponent();
            });
            AddButtonBar(builder, 1, bar =>
            {
                // Sends the order edits through OnSend.
                AddButton(bar, 0, Color.Primary, "修改訂單", EventCallback.Factory.Create<MouseEventArgs>(this, OnSend));
                AddBackButton(bar, 1);
            });
        }

        private void BuildOrderFields(RenderTreeBuilder grid)
        {
            // The arguments 6, 4, 4 are the xs, sm and xl column spans on MudGrid's 12-column
            // layout. This puts three items per row from sm upward and two per row on the smallest
            // screens.
            AddItem(grid, 0, 6, 4, 4, item =>
            {
                // Order status select. Options are key/value pairs from _optionsService, and the
                // chosen key is written straight to data.StatusCode.
                item.OpenComponent<MudSelect<int>>(0);
                item.AddAttribute(1, "Label", "訂單狀態");
                item.AddAttribute(2, "Variant", Variant.Outlined);
                item.AddAttribute(3, "Value", data.StatusCode);
                item.AddAttribute(4, "ValueChanged", EventCallback.Factory.Create<int>(this, value => data.StatusCode = value));
                item.AddAttribute(5, "ChildContent", (RenderFragment)(select => AddOptions(select, 0, _optionsService.GetOrderStatus())));
                item.CloseComponent();
            });
            // No change callback is passed, so text typed here never reaches `data`.
            AddItem(grid, 1, 6, 4, 4, item => AddTextField(item, 0, "出貨狀態", getShipStatus()));
            AddItem(grid, 2, 6, 4, 4, item =>
            {
                // Empty MudSpacer fills the third 4-column slot, so the contact fields start on a
                // fresh row.
                item.OpenComponent<MudSpacer>(0);
                item.CloseComponent();
            });
            // Contact name is required and writes edits back to data.Contactor. The shipping tab
            // edits the same property as the receiver, so a change in either place shows in both.
            AddItem(grid, 3, 12, 6, 6, item => AddTextField(item, 0, "購買人", data.Contactor, value => data.Contactor = value, required: true));
            AddItem(grid, 4, 12, 6, 6, item =>
            {
                item.OpenComponent<MudTextField<string>>(0);
                item.AddAttribute(1, "Label", "EMail");
                // Not required, but once a value is entered, EmailAddressAttribute validates it
                // and shows its message through the enclosing MudForm.
                item.AddAttribute(2, "Required", false);
                item.AddAttribute(3, "Variant", Variant.Outlined);
                item.AddAttribute(4, "InputType", InputType.Email);
                item.AddAttribute(5, "RequiredError", "Email is required!");
                item.AddAttribute(6, "Validation", new EmailAddressAttribute { ErrorMessage = "EMail格式不正確" });
                item.AddAttribute(7, "Value", data.EMail);
                item.AddAttribute(8, "ValueChanged", EventCallback.Factory.Create<string>(this, value => data.EMail = value));
                item.CloseComponent();
            });
            AddItem(grid, 5, 12, 6, 6, item => AddTextField(item, 0, "連絡電話", data.Phone2, value => data.Phone2 = value));
            AddItem(grid, 6, 12, 6, 6, item => AddTextField(item, 0, "手機", data.Phone1, value => data.Phone1 = value));
            // N0 formats with no decimals and with the current culture's group separators. For
            // example, 12345 is shown as "12,345" under en-US.
            AddItem(grid, 7, 12, 6, 6, item => AddTextField(item, 0, "總金額", data.FTotal.ToString("N0")));
            // Freight is shown net of discount. For example, ShipPay 120 with ShipPayDiscount 20
            // displays "100".
            AddItem(grid, 8, 12, 6, 6, item => AddTextField(item, 0, "運費", (data.ShipPay - data.ShipPayDiscount).ToString("N0")));
            // Null sm and xl leave only xs=12, so the detail table spans the whole row at every
            // width.
            AddItem(grid, 9, 12, null, null, item => AddDetailTable(item, 0));
            // PromotionString is inserted as raw markup, so any HTML tags it holds are rendered
            // rather than shown as text. A null value adds nothing.
            AddItem(grid, 10, null, null, null, item => item.AddContent(0, (MarkupString)data.PromotionString));
        }

        private void AddDetailTable(RenderTreeBuilder builder, int sequence)
        {
            // The region gives the table its own sequence scope, so the caller reserves only the
            // one sequence number it passes in.
            builder.OpenRegion(sequence);
            builder.OpenComponent<MudTable<OrderDetail>>(0);
            // MudTable calls this delegate whenever it needs a page of rows (first load, paging,
            // sorting). The cancellation token is dropped, and the table state goes to
            // ServerReload, which supplies the rows and the total count.
            builder.AddAttribute(1, "ServerData", new Func<TableState, CancellationToken, Task<TableData<OrderDetail>>>((state, token) => ServerReload(state)));
            builder.AddAttribute(2, "Dense", false);
            builder.AddAttribute(3, "Hover", true);
            // Committing an inline row edit goes to SaveOne.
            builder.AddAttribute(4, "OnCommitEditClick", EventCallback.Factory.Create<MouseEventArgs>(this, SaveOne));
            builder.AddAttribute(5, "Height", "300");
            // Two-way selection: the clicked row is written into orderDetail and fed back in as
            // SelectedItem on the next render.
            builder.AddAttribute(6, "SelectedItem", orderDetail);
            builder.AddAttribute(7, "SelectedItemChanged", EventCallback.Factory.Create<OrderDetail>(this, value => orderDetail = value));
            builder.AddAttribute(8, "ColGroup", (RenderFragment)(cols => cols.AddMarkupContent(0, ColGroupMarkup)));
            builder.AddAttribute(9, "HeaderContent", (RenderFragment)(header =>
            {
                // Header order must match the cell order in RowTemplate and the col widths in
                // ColGroupMarkup. All three have seven entries.
                var titles = new[] { "產品名稱", "顏色", "尺寸", "單價", "數量", "小計", "備註" };
                for (var i = 0; i < titles.Length; i++)
                {
                    AddHeaderCell(header, i, titles[i]);
                }
            }));
            // The row template maps each OrderDetail to its own fragment, so every cell lambda
            // below closes over that row's detail.
            builder.AddAttribute(10, "RowTemplate", (RenderFragment<OrderDetail>)(detail => row =>
            {
                AddCell(row, 0, "產品名稱", cell => cell.AddContent(0, GetGroupName(detail)));
                AddCell(row, 1, "顏色", cell =>
                {
                    cell.OpenElement(0, "div");
                    // Colour swatch: a 48px-high, 100px-wide block filled with the row's CSSColor,
                    // with ColorDesc in a second div below it. The third AddCell argument centres
                    // the whole cell.
                    cell.AddAttribute(1, "style", "height:48px;width:100px;background-color:" + detail.CSSColor);
                    cell.CloseElement();
                    cell.OpenElement(2, "div");
                    cell.AddAttribute(3, "style", "width:100px");
                    cell.AddContent(4, detail.ColorDesc);
                    cell.CloseElement();
                }, "text-align:center");
                AddCell(row, 2, "尺寸", cell => cell.AddContent(0, detail.Size));
                AddCell(row, 3, "單價", cell => cell.AddContent(0, detail.UnitPrice.ToString("N0")));
                AddCell(row, 4, "數量", cell => cell.AddContent(0, detail.Qty.ToString("N0")));
                AddCell(row, 5, "小計", cell => cell.AddContent(0, detail.Total.ToString("N0")));
                AddCell(row, 6, "備註", cell => cell.AddContent(0, detail.DetailContent));
            }));
            builder.AddAttribute(11, "PagerContent", (RenderFragment)(pager =>
            {
                pager.OpenComponent<MudTablePager>(0);
                // The pager's page-size choices come from _optionsService.
                pager.AddAttribute(1, "PageSizeOptions", _optionsService.GetPageCount());
                pager.CloseComponent();
            }));
            // Keeps the rendered table instance in `table`.
            builder.AddComponentReferenceCapture(12, reference => table = (MudTable<OrderDetail>)reference);
            builder.CloseComponent();
            builder.CloseRegion();
        }

        private void BuildShipPanel(RenderTreeBuilder builder)
        {
            AddCard(builder, 0, card => AddGrid(card, 0, BuildShipFields));
            AddButtonBar(builder, 1, bar =>
            {
                // OnSaveShip is given true from this button.
                AddButton(bar, 0, Color.Primary, "修改物流資料", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnSaveShip(true)));
                AddButton(bar, 1, Color.Success, "產生託運單", EventCallback.Factory.Create<MouseEventArgs>(this, CreateShipPaper));
                AddButton(bar, 2, Color.Info, "列印託運單", EventCallback.Factory.Create<MouseEventArgs>(this, PrintShipPaper));
                bar.OpenComponent<MudButton>(3);
                bar.AddAttribute(4, "Variant", Variant.Filled);
                bar.AddAttribute(5, "Color", Color.Primary);
                bar.AddAttribute(6, "Target", "_blank");
                // A link-style button with no handler. It opens the out-stock sheet in a new
                // browser tab, passing data.OrderMasterKey in the query string.
                bar.AddAttribute(7, "Href", $"/Paper/PrintOutStock?OrderKey={data.OrderMasterKey}");
                bar.AddAttribute(8, "ChildContent", (RenderFragment)(content => content.AddMarkupContent(0, "出貨單")));
                bar.CloseComponent();
                AddButton(bar, 9, Color.Warning, "寄送出貨通知信件", EventCallback.Factory.Create<MouseEventArgs>(this, SendOutStockEMail));
                AddButton(bar, 10, Color.Success, "確認出貨", EventCallback.Factory.Create<MouseEventArgs>(this, PaySuccess));
                AddBackButton(bar, 11);
            });
        }

        private void BuildShipFields(RenderTreeBuilder grid)
        {
            // Same net freight as on the order tab (ShipPay minus ShipPayDiscount), here marked
            // read-only.
            AddItem(grid, 0, 12, 6, 6, item => AddTextField(item, 0, "運費", (data.ShipPay - data.ShipPayDiscount).ToString("N0"), required: true, readOnly: true));
            AddItem(grid, 1, 12, 6, 6, item => AddTextField(item, 0, "物流方式", data.PickupTypeName, required: true, readOnly: true));
            // The fields shown depend on data.PickupType. Type 1 shows the store fields plus
            // package size and count, type 2 shows the delivery address fields, and type 3 shows
            // only the store fields. Any other value shows just freight, method and the note row.
            // Sequences 2 to 18 are unique across all branches, so switching type never makes the
            // diff reuse one field's frame for another.
            if (data.PickupType == 1)
            {
                // The store fields are flagged required but get no change callback, so they show
                // `data` without editing it.
                AddItem(grid, 2, 12, 6, 6, item => AddTextField(item, 0, "超商代碼", data.CVSStoreID, required: true));
                AddItem(grid, 3, 12, 6, 6, item => AddTextField(item, 0, "超商", data.CVSStoreName, required: true));
                AddItem(grid, 4, 12, 6, 6, item => AddTextField(item, 0, "地址", data.CVSAddress, required: true));
                AddItem(grid, 5, 12, 6, 6, item =>
                {
                    item.OpenComponent<MudSelect<string>>(0);
                    item.AddAttribute(1, "Label", "包裝尺寸");
                    item.AddAttribute(2, "Variant", Variant.Outlined);
                    item.AddAttribute(3, "Value", data.BoxSize);
                    item.AddAttribute(4, "ValueChanged", EventCallback.Factory.Create<string>(this, value => data.BoxSize = value));
                    item.AddAttribute(5, "ChildContent", (RenderFragment)(select =>
                    {
                        // The select stores the code string in data.BoxSize while showing the
                        // size. For example, choosing "90cm" stores "0002".
                        AddOption(select, 0, "0001", "60cm");
                        AddOption(select, 1, "0002", "90cm");
                        AddOption(select, 2, "0003", "120cm");
                        AddOption(select, 3, "0004", "150cm");
                    }));
                    item.CloseComponent();
                });
                AddItem(grid, 6, 12, 6, 6, item =>
                {
                    // An int-typed text field: MudTextField<int> converts the typed text to an int
                    // before ValueChanged writes it to data.BoxValue.
                    item.OpenComponent<MudTextField<int>>(0);
                    item.AddAttribute(1, "Label", "包裝數量");
                    item.AddAttribute(2, "Required", true);
                    item.AddAttribute(3, "Variant", Variant.Outlined);
                    item.AddAttribute(4, "Value", data.BoxValue);
                    item.AddAttribute(5, "ValueChanged", EventCallback.Factory.Create<int>(this, value => data.BoxValue = value));
                    item.CloseComponent();
                });
            }
            if (data.PickupType == 2)
            {
                AddItem(grid, 7, 12, 6, 6, item => AddTextField(item, 0, "郵遞區號", data.ReceiverZipCode, value => data.ReceiverZipCode = value, required: true));
                AddItem(grid, 8, 12, 6, 6, item => AddTextField(item, 0, "縣市", data.City, value => data.City = value, required: true));
                AddItem(grid, 9, 12, 6, 6, item => AddTextField(item, 0, "區域", data.Zone, value => data.Zone = value, required: true));
                AddItem(grid, 10, 12, 6, 6, item => AddTextField(item, 0, "地址", data.Address, value => data.Address = value, required: true));
                AddItem(grid, 11, 12, 6, 6, item => AddTextField(item, 0, "收件人", data.Contactor, value => data.Contactor = value, required: true));
                AddItem(grid, 12, 12, 6, 6, item => AddTextField(item, 0, "電話", data.Phone1, value => data.Phone1 = value, required: true));
                AddItem(grid, 13, 12, 6, 6, item =>
                {
                    // Delivery-time select keyed by the int pairs from
                    // _optionsService.GetSchPicUp().
                    item.OpenComponent<MudSelect<int>>(0);
                    item.AddAttribute(1, "Label", "宅配收貨");
                    item.AddAttribute(2, "Value", data.ScheduledPickupTime);
                    item.AddAttribute(3, "ValueChanged", EventCallback.Factory.Create<int>(this, value => data.ScheduledPickupTime = value));
                    item.AddAttribute(4, "ChildContent", (RenderFragment)(select => AddOptions(select, 0, _optionsService.GetSchPicUp())));
                    item.CloseComponent();
                });
            }
            if (data.PickupType == 3)
            {
                AddItem(grid, 14, 12, 6, 6, item => AddTextField(item, 0, "超商代碼", data.CVSStoreID, required: true));
                AddItem(grid, 15, 12, 6, 6, item => AddTextField(item, 0, "超商", data.CVSStoreName, required: true));
                AddItem(grid, 16, 12, 6, 6, item => AddTextField(item, 0, "地址", data.CVSAddress, required: true));
            }
            // Once BookingNote has text, that number is shown; until then AllPayLogisticsID is
            // shown instead. Both are read-only.
            if (!string.IsNullOrEmpty(data.BookingNote))
            {
                AddItem(grid, 17, 12, 6, 6, item => AddTextField(item, 0, "託運單號", data.BookingNote, readOnly: true));
            }
            else
            {
                AddItem(grid, 18, 12, 6, 6, item => AddTextField(item, 0, "綠界訂單編號", data.AllPayLogisticsID, readOnly: true));
            }
        }

        /// <summary>
        /// Payment and invoice panel. The buttons save payment data, open or send the invoice, and
        /// grant a voucher, each through its own handler.
        /// </summary>
        private void BuildPaymentPanel(RenderTreeBuilder builder)
        {
            AddCard(builder, 0, card => AddGrid(card, 0, BuildPaymentFields));
            AddButtonBar(builder, 1, bar =>
            {
                AddButton(bar, 0, Color.Primary, "儲存付款資料", EventCallback.Factory.Create<MouseEventArgs>(this, OnSaveInvoice));
                AddButton(bar, 1, Color.Success, "開立發票", EventCallback.Factory.Create<MouseEventArgs>(this, OnOpenInvoice));
                AddButton(bar, 2, Color.Info, "寄送發票", EventCallback.Factory.Create<MouseEventArgs>(this, OnSendInvoice));
                AddButton(bar, 3, Color.Warning, "發放滿額購物金", EventCallback.Factory.Create<MouseEventArgs>(this, GenerateGiftVoucher));
                AddBackButton(bar, 4);
            });
        }

        private void BuildPaymentFields(RenderTreeBuilder grid)
        {
            AddItem(grid, 0, 12, 6, 6, item => AddTextField(item, 0, "付款類型", data.PayTypeName, required: true));
            // A null PayTime or ShipToDate displays an empty string. Otherwise the value uses the
            // "yyyy/MM/dd HH:mm" pattern.
            AddItem(grid, 1, 12, 6, 6, item => AddTextField(item, 0, "付款時間", data.PayTime.HasValue ? data.PayTime.Value.ToString("yyyy/MM/dd HH:mm") : "", required: true));
            AddItem(grid, 2, 12, 6, 6, item => AddTextField(item, 0, "領貨時間", data.ShipToDate.HasValue ? data.ShipToDate.Value.ToString("yyyy/MM/dd HH:mm") : "", required: true));
            AddItem(grid, 3, 12, 6, 6, item => AddTextField(item, 0, "發票號碼", data.InvoiceNo, value => data.InvoiceNo = value, required: true));
            AddItem(grid, 4, 12, 6, 6, item =>
            {
                // The radio group holds data.InvoiceType as 1, 2 or 3. Choosing 3 re-renders the
                // page with the company fields shown below.
                item.OpenComponent<MudRadioGroup<int>>(0);
                item.AddAttribute(1, "Value", data.InvoiceType);
                item.AddAttribute(2, "ValueChanged", EventCallback.Factory.Create<int>(this, value => data.InvoiceType = value));
                item.AddAttribute(3, "ChildContent", (RenderFragment)(group =>
                {
                    AddRadio(group, 0, 1, Color.Primary, "個人");
                    AddRadio(group, 1, 2, Color.Secondary, "捐贈");
                    AddRadio(group, 2, 3, Color.Info, "公司");
                }));
                item.CloseComponent();
            });
            // The callback is created with `this`, so flipping the switch re-renders the component
            // and immediately swaps which invoice fields appear.
            AddItem(grid, 5, 12, 6, 6, item => AddSwitch(item, 0, "紙本發票", Color.Primary, data.IsPaperInvoice, value => data.IsPaperInvoice = value));
            // The carrier field and the paper-invoice address fields are mutually exclusive on
            // IsPaperInvoice, so exactly one of the two groups is shown.
            if (!data.IsPaperInvoice)
            {
                AddItem(grid, 6, 12, 6, 6, item => AddTextField(item, 0, "手機載具", data.MobileVehicle, value => data.MobileVehicle = value));
            }
            if (data.InvoiceType == 3)
            {
                // Company title and tax number appear only for InvoiceType 3. Values typed earlier
                // stay in `data` even after another type is chosen.
                AddItem(grid, 7, 12, 6, 6, item => AddTextField(item, 0, "公司抬頭", data.CompanyName, value => data.CompanyName = value));
                AddItem(grid, 8, 12, 6, 6, item => AddTextField(item, 0, "公司統編", data.Tax, value => data.Tax = value));
            }
            if (data.IsPaperInvoice)
            {
                // Spans of 2 and 10 fill one 12-column row from sm upward. On xs, each field takes
                // a full row.
                AddItem(grid, 9, 12, 2, 2, item => AddTextField(item, 0, "發票寄送郵遞區號", data.InvoiceZipCode, value => data.InvoiceZipCode = value));
                AddItem(grid, 10, 12, 10, 10, item => AddTextField(item, 0, "發票地址", data.InvoiceAddress, value => data.InvoiceAddress = value));
            }
        }

        private void BuildReturnPanel(RenderTreeBuilder builder)
        {
            AddCard(builder, 0, card => AddGrid(card, 0, grid =>
            {
                // A null colour makes AddSwitch skip the Color attribute, so this switch keeps
                // MudSwitch's default colour.
                AddItem(grid, 0, 12, 6, 6, item => AddSwitch(item, 0, "退刷優先", null, data.Retreat, value => data.Retreat = value));
                // The return reason is display-only: read-only, no change callback, and ten lines
                // tall.
                AddItem(grid, 1, 12, 6, 6, item =>
                {
                    item.OpenComponent<MudTextField<string>>(0);
                    item.AddAttribute(1, "Label", "退貨原因");
                    item.AddAttribute(2, "Required", true);
                    item.AddAttribute(3, "Value", data.BackReason);
                    item.AddAttribute(4, "Variant", Variant.Outlined);
                    item.AddAttribute(5, "Lines", 10);
                    item.AddAttribute(6, "ReadOnly", true);
                    item.CloseComponent();
                });
            }));
            AddButtonBar(builder, 1, bar =>
            {
                // OnChangeBackStatus handles the status change for the return.
                AddButton(bar, 0, Color.Primary, "變更已退貨", EventCallback.Factory.Create<MouseEventArgs>(this, OnChangeBackStatus));
                AddBackButton(bar, 1);
            });
        }

        private void BuildReplyRequestPanel(RenderTreeBuilder builder)
        {
            AddCard(builder, 0, card => AddGrid(card, 0, grid =>
            {
                // Time of the earlier request reply. It renders only once ReplyTime1 has a value.
                AddReplyTime(grid, 0, data.ReplyTime1);
                // Choosing a stock text sends its int key to Reply1Change. The select is not bound
                // to any Value in `data`.
                AddItem(grid, 1, 12, 12, 12, item => AddCopyWriteSelect(item, 0, Reply1Change));
                // The textarea ids differ between the two reply panels ("ReplyContent1" here,
                // "ReplyContent2" there), so each editor element can be told apart.
                AddItem(grid, 2, 12, 12, 12, item => AddEditor(item, 0, "ReplyContent1", data.ReplyContent1, value => data.ReplyContent1 = value));
                // Here the notice is added directly to the grid, outside any MudItem. The result
                // panel instead places it inside the editor's item.
                grid.AddMarkupContent(3, ReplyNote);
            }));
            AddButtonBar(builder, 1, bar =>
            {
                // Passes the whole `data` object to SendApply_Replay.
                AddButton(bar, 0, Color.Primary, "寄信回復", EventCallback.Factory.Create<MouseEventArgs>(this, () => SendApply_Replay(data)));
                AddBackButton(bar, 1);
            });
        }

        private void BuildReplyResultPanel(RenderTreeBuilder builder)
        {
            AddCard(builder, 0, card => AddGrid(card, 0, grid =>
            {
                AddReplyTime(grid, 0, data.ReplyTime2);
                // Same layout as the request panel, wired to Reply2Change, ReplyContent2 and
                // ReplyTime2.
                AddItem(grid, 1, 12, 12, 12, item => AddCopyWriteSelect(item, 0, Reply2Change));
                AddItem(grid, 2, 12, 12, 12, item =>
                {
                    AddEditor(item, 0, "ReplyContent2", data.ReplyContent2, value => data.ReplyContent2 = value);
                    item.AddMarkupContent(1, ReplyNote);
                });
            }));
            AddButtonBar(builder, 1, bar =>
            {
                // Passes `data` to SendApply_Replay2.
                AddButton(bar, 0, Color.Primary, "退貨寄信回復", EventCallback.Factory.Create<MouseEventArgs>(this, () => SendApply_Replay2(data)));
                AddBackButton(bar, 1);
            });
        }

        private void BuildQuestionPanel(RenderTreeBuilder builder)
        {
            // Full-width table of the mails attached to this order.
            AddCard(builder, 0, card => AddGrid(card, 0, grid => AddItem(grid, 0, 12, null, null, item =>
            {
                item.OpenComponent<MudTable<OrderQuestions>>(0);
                // Rows are given directly from orderQuestions, so the table shows whatever that
                // collection holds and makes no server callback.
                item.AddAttribute(1, "Items", orderQuestions);
                item.AddAttribute(2, "Hover", true);
                item.AddAttribute(3, "Breakpoint", Breakpoint.Sm);
                item.AddAttribute(4, "Loading", false);
                item.AddAttribute(5, "LoadingProgressColor", Color.Info);
                item.AddAttribute(6, "ToolBarContent", (RenderFragment)(toolbar =>
                {
                    toolbar.OpenComponent<MudIconButton>(0);
                    toolbar.AddAttribute(1, "Icon", Icons.Material.Outlined.Add);
                    // The toolbar's add button calls AddQuestion.
                    toolbar.AddAttribute(2, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, AddQuestion));
                    toolbar.CloseComponent();
                }));
                item.AddAttribute(7, "HeaderContent", (RenderFragment)(header =>
                {
                    AddHeaderCell(header, 0, "時間");
                    AddHeaderCell(header, 1, "標題");
                    // Null text leaves an empty header over the action column.
                    AddHeaderCell(header, 2, null);
                }));
                item.AddAttribute(8, "RowTemplate", (RenderFragment<OrderQuestions>)(question => row =>
                {
                    // CreatedTime.Value requires each question to carry a creation time. A null
                    // one throws InvalidOperationException while the row renders.
                    AddCell(row, 0, "時間", cell => cell.AddContent(0, question.CreatedTime.Value.ToString("yyyy/MM/dd")));
                    AddCell(row, 1, "標題", cell => cell.AddContent(0, question.Title));
                    AddCell(row, 2, "操作", cell =>
                    {
                        cell.OpenComponent<MudLink>(0);
                        cell.AddAttribute(1, "Target", "_blank");
                        // Opens the question's own page in a new tab, addressed by
                        // OrderQuestionsId.
                        cell.AddAttribute(2, "Href", $"/questiondata/{question.OrderQuestionsId}");
                        cell.AddAttribute(3, "ChildContent", (RenderFragment)(link => link.AddMarkupContent(0, "檢視")));
                        cell.CloseComponent();
                    });
                }));
                item.CloseComponent();
            })));
            AddButtonBar(builder, 1, bar => AddBackButton(bar, 0));
        }

        /// <summary>
        /// Rebuilds the list URL from the CurrentPage, SoryType and SortLabel this page was opened
        /// with, so the list returns to the same page and sort.
        /// </summary>
        private void GoBack()
        {
            _navigation.NavigateTo($"/ordermasterformember/{CurrentPage}/{SoryType}/{SortLabel}");
        }

        private void AddBackButton(RenderTreeBuilder builder, int sequence)
        {
            // Shared back button for every panel: secondary colour, with mx-2 adding horizontal
            // margin.
            AddButton(builder, sequence, Color.Secondary, "返回", EventCallback.Factory.Create<MouseEventArgs>(this, GoBack), "mx-2");
        }

        /// <summary>
        /// Text field helper. With no valueChanged, the ValueChanged attribute is left off, so the
        /// field shows `value` but edits are written nowhere. Sequence 6 stays reserved either way,
        /// so the other numbers never shift.
        /// </summary>
        private void AddTextField(RenderTreeBuilder builder, int sequence, string label, string value, Action<string> valueChanged = null, bool required = false, bool readOnly = false)
        {
            // The region scopes sequences 0 to 6 so they cannot clash with the caller's numbering.
            builder.OpenRegion(sequence);
            builder.OpenComponent<MudTextField<string>>(0);
            builder.AddAttribute(1, "Label", label);
            builder.AddAttribute(2, "Required", required);
            builder.AddAttribute(3, "ReadOnly", readOnly);
            builder.AddAttribute(4, "Variant", Variant.Outlined);
            builder.AddAttribute(5, "Value", value);
            if (valueChanged != null)
            {
                builder.AddAttribute(6, "ValueChanged", EventCallback.Factory.Create<string>(this, valueChanged));
            }
            builder.CloseComponent();
            builder.CloseRegion();
        }

        /// <summary>
        /// Switch helper. A null color omits the Color attribute; value and valueChanged form a
        /// two-way binding.
        /// </summary>
        private void AddSwitch(RenderTreeBuilder builder, int sequence, string label, Color? color, bool value, Action<bool> valueChanged)
        {
            builder.OpenRegion(sequence);
            builder.OpenComponent<MudSwitch<bool>>(0);
            builder.AddAttribute(1, "Label", label);
            if (color.HasValue)
            {
                builder.AddAttribute(2, "Color", color.Value);
            }
            builder.AddAttribute(3, "Value", value);
            builder.AddAttribute(4, "ValueChanged", EventCallback.Factory.Create<bool>(this, valueChanged));
            builder.CloseComponent();
            builder.CloseRegion();
        }

        /// <summary>
        /// Stock-text select. Option 0 is a placeholder listed before the pairs from
        /// _optionsService.GetCopyWrites(), and every pick, including the placeholder, goes to
        /// valueChanged.
        /// </summary>
        private void AddCopyWriteSelect(RenderTreeBuilder builder, int sequence, Func<int, Task> valueChanged)
        {
            builder.OpenRegion(sequence);
            builder.OpenComponent<MudSelect<int>>(0);
            builder.AddAttribute(1, "Label", "常用文案");
            builder.AddAttribute(2, "Variant", Variant.Outlined);
            builder.AddAttribute(3, "ValueChanged", EventCallback.Factory.Create<int>(this, valueChanged));
            builder.AddAttribute(4, "ChildContent", (RenderFragment)(select =>
            {
                AddOption(select, 0, 0, "請選擇");
                AddOptions(select, 1, _optionsService.GetCopyWrites());
            }));
            builder.CloseComponent();
            builder.CloseRegion();
        }

        /// <summary>
        /// A plain textarea with hand-built two-way binding, used in place of a MudBlazor field.
        /// The id and name both come from the `id` argument.
        /// </summary>
        private void AddEditor(RenderTreeBuilder builder, int sequence, string id, string value, Action<string> valueChanged)
        {
            builder.OpenRegion(sequence);
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "d-flex");
            builder.OpenElement(2, "textarea");
            builder.AddAttribute(3, "id", id);
            builder.AddAttribute(4, "name", id);
            builder.AddAttribute(5, "class", "mceEditor");
            builder.AddAttribute(6, "value", BindConverter.FormatValue(value));
            // CreateBinder calls valueChanged with the textarea's new text on each browser change
            // event. The receiver `this` makes the component re-render afterwards.
            builder.AddAttribute(7, "onchange", EventCallback.Factory.CreateBinder(this, valueChanged, value));
            // Tells the renderer that the change event updates the value attribute. The stored
            // frame then tracks what the browser holds, and the next diff does not push the old
            // text back.
            builder.SetUpdatesAttributeName("value");
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseRegion();
        }

        /// <summary>
        /// Renders nothing for a null time. Otherwise it renders the time as "yyyy/MM/dd HH:mm"
        /// followed by a fixed suffix.
        /// </summary>
        private static void AddReplyTime(RenderTreeBuilder builder, int sequence, DateTime? replyTime)
        {
            if (!replyTime.HasValue)
            {
                return;
            }
            builder.OpenRegion(sequence);
            builder.OpenElement(0, "span");
            builder.AddContent(1, replyTime.Value.ToString("yyyy/MM/dd HH:mm"));
            builder.AddMarkupContent(2, " 已回覆");
            builder.CloseElement();
            builder.CloseRegion();
        }

        /// <summary>
        /// Wraps one MudTabPanel with its title and content in a region keyed by the caller's
        /// sequence.
        /// </summary>
        private static void AddPanel(RenderTreeBuilder builder, int sequence, string text, RenderFragment content)
        {
            builder.OpenRegion(sequence);
            builder.OpenComponent<MudTabPanel>(0);
            builder.AddAttribute(1, "Text", text);
            builder.AddAttribute(2, "ChildContent", content);
            builder.CloseComponent();
            builder.CloseRegion();
        }

        /// <summary>
        /// Card helper: MudCard containing MudCardContent, which holds the given content.
        /// </summary>
        private static void AddCard(RenderTreeBuilder builder, int sequence, RenderFragment content)
        {
            builder.OpenRegion(sequence);
            builder.OpenComponent<MudCard>(0);
            builder.AddAttribute(1, "ChildContent", (RenderFragment)(card =>
            {
                card.OpenComponent<MudCardContent>(0);
                card.AddAttribute(1, "ChildContent", content);
                card.CloseComponent();
            }));
            builder.CloseComponent();
            builder.CloseRegion();
        }

        private static void AddGrid(RenderTreeBuilder builder, int sequence, RenderFragment content)
        {
            builder.OpenRegion(sequence);
            builder.OpenComponent<MudGrid>(0);
            builder.AddAttribute(1, "ChildContent", content);
            builder.CloseComponent();
            builder.CloseRegion();
        }

        /// <summary>
        /// Each breakpoint span is optional. A null value leaves that attribute off, so MudItem
        /// uses its own default for that size.
        /// </summary>
        private static void AddItem(RenderTreeBuilder builder, int sequence, int? xs, int? sm, int? xl, RenderFragment content)
        {
            builder.OpenRegion(sequence);
            builder.OpenComponent<MudItem>(0);
            if (xs.HasValue)
            {
                builder.AddAttribute(1, "xs", xs.Value);
            }
            if (sm.HasValue)
            {
                builder.AddAttribute(2, "sm", sm.Value);
            }
            if (xl.HasValue)
            {
                builder.AddAttribute(3, "xl", xl.Value);
            }
            builder.AddAttribute(4, "ChildContent", content);
            builder.CloseComponent();
            builder.CloseRegion();
        }

        /// <summary>
        /// Button bar helper: a MudPaper styled with ButtonBarClass that holds the buttons.
        /// </summary>
        private static void AddButtonBar(RenderTreeBuilder builder, int sequence, RenderFragment content)
        {
            builder.OpenRegion(sequence);
            builder.OpenComponent<MudPaper>(0);
            builder.AddAttribute(1, "Class", ButtonBarClass);
            builder.AddAttribute(2, "ChildContent", content);
            builder.CloseComponent();
            builder.CloseRegion();
        }

        /// <summary>
        /// Filled MudButton helper. A null cssClass omits the Class attribute, and the text is
        /// added as markup, so any tags in it would render.
        /// </summary>
        private static void AddButton(RenderTreeBuilder builder, int sequence, Color color, string text, EventCallback<MouseEventArgs> onClick, string cssClass = null)
        {
            builder.OpenRegion(sequence);
            builder.OpenComponent<MudButton>(0);
            builder.AddAttribute(1, "Variant", Variant.Filled);
            builder.AddAttribute(2, "Color", color);
            builder.AddAttribute(3, "OnClick", onClick);
            if (cssClass != null)
            {
                builder.AddAttribute(4, "Class", cssClass);
            }
            builder.AddAttribute(5, "ChildContent", (RenderFragment)(content => content.AddMarkupContent(0, text)));
            builder.CloseComponent();
            builder.CloseRegion();
        }

        /// <summary>
        /// One radio whose int option value is what the group writes into its bound value when
        /// selected.
        /// </summary>
        private static void AddRadio(RenderTreeBuilder builder, int sequence, int option, Color color, string text)
        {
            builder.OpenRegion(sequence);
            builder.OpenComponent<MudRadio<int>>(0);
            builder.AddAttribute(1, "Value", option);
            builder.AddAttribute(2, "Color", color);
            builder.AddAttribute(3, "ChildContent", (RenderFragment)(content => content.AddMarkupContent(0, text)));
            builder.CloseComponent();
            builder.CloseRegion();
        }

        /// <summary>
        /// Generic select option. The text is added as plain, encoded content, unlike the buttons
        /// and radios, which add theirs as markup.
        /// </summary>
        private static void AddOption<T>(RenderTreeBuilder builder, int sequence, T value, string text)
        {
            builder.OpenRegion(sequence);
            builder.OpenComponent<MudSelectItem<T>>(0);
            builder.AddAttribute(1, "Value", value);
            builder.AddAttribute(2, "ChildContent", (RenderFragment)(content => content.AddContent(0, text)));
            builder.CloseComponent();
            builder.CloseRegion();
        }

        /// <summary>
        /// Emits one option per pair: the key becomes the option value and the value becomes the
        /// shown text. An empty sequence yields an empty region.
        /// </summary>
        private static void AddOptions(RenderTreeBuilder builder, int sequence, IEnumerable<KeyValuePair<int, string>> options)
        {
            builder.OpenRegion(sequence);
            foreach (var option in options)
            {
                AddOption(builder, 0, option.Key, option.Value);
            }
            builder.CloseRegion();
        }

        /// <summary>
        /// Header cell helper. A null text leaves the MudTh empty.
        /// </summary>
        private static void AddHeaderCell(RenderTreeBuilder builder, int sequence, string text)
        {
            builder.OpenRegion(sequence);
            builder.OpenComponent<MudTh>(0);
            if (text != null)
            {
                builder.AddAttribute(1, "ChildContent", (RenderFragment)(content => content.AddMarkupContent(0, text)));
            }
            builder.CloseComponent();
            builder.CloseRegion();
        }

        /// <summary>
        /// Data cell helper. DataLabel is the label MudTable shows beside the cell when the table
        /// collapses below its breakpoint, and a null style omits the Style attribute.
        /// </summary>
        private static void AddCell(RenderTreeBuilder builder, int sequence, string dataLabel, RenderFragment content, string style = null)
        {
            builder.OpenRegion(sequence);
            builder.OpenComponent<MudTd>(0);
            builder.AddAttribute(1, "DataLabel", dataLabel);
            if (style != null)
            {
                builder.AddAttribute(2, "Style", style);
            }
            builder.AddAttribute(3, "ChildContent", content);
            builder.CloseComponent();
            builder.CloseRegion();
        }
    }
}
