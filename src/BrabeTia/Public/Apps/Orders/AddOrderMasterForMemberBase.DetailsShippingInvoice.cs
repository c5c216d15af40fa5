/*
 * Code-behind for a manager's order-editing page. It covers the order header, its detail lines,
 * shipping papers, invoices, payment cancellation and returns. Most writes open a short-lived
 * BrabeTiaContext from _dbOptions and run a batch Update or Delete keyed by Id or a detail key.
 * After each write, ReCountOrder recomputes the master's totals from the stored lines. State is
 * shared through the component fields `data` (the order master being edited), `orderDetail` (the
 * detail row being edited) and `Id`, which every save needs to hold a value. Reads such as
 * ServerReload, GetGroupName and SelectedValuesChanged use the injected `_context` instead.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using BrabeTia;
using BrabeTia.Context;
using BrabeTia.Models.Customers;
using BrabeTia.Models.Orders;
using BrabeTia.Models.Products;
using BrabeTia.Service.Orders;
using BootstrapBlazor.Components;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.EntityFrameworkCore;
using Microsoft.JSInterop;
using MudBlazor;
using Serilog;
using Z.EntityFramework.Plus;
using static MudBlazor.CategoryTypes;

namespace BrabeTia.Public.Apps.Orders
{
    public partial class AddOrderMasterForMemberBase : BaseComponent, IAsyncDisposable
    {
        /// <summary>
        /// Only tabs 4 and 5 host editors, so only they trigger the JavaScript calls. TinyMceUnLoad
        /// is awaited before TinyMceLoader, so the two always run in that order.
        /// </summary>
        protected async Task TabChange(int i)
        {
            //4內容 5備註 須載入 tinymce
            if (i == 4 || i == 5)
            {
                await _jSRuntime.InvokeVoidAsync("TinyMceUnLoad");
                await _jSRuntime.InvokeVoidAsync("TinyMceLoader");
            }
        }

        /// <summary>
        /// Only the first selected value is used, parsed as a customer Guid. An empty set, a
        /// non-Guid value or an unknown customer makes First or Guid.Parse throw. Nothing here
        /// catches that.
        /// </summary>
        protected void SelectedValuesChanged(HashSet<string> data)
        {
            var dataid = Guid.Parse(data.First());
            // Contact fields are copied from the customer into `data`, so they show on the form.
            // Nothing is written to the database until a save method runs.
            var myid = _context.Customer.Where(e => e.CustomerId == dataid).First();
            this.data.Contactor = myid.CustomerName;
            this.data.Address = myid.Address;
            this.data.EMail = myid.EMail;
            this.data.Phone1 = myid.Phone;
        }

        /// <summary>
        /// Recomputes Total and FTotal for one order from its stored detail lines. Callers run it
        /// after every line or header save. Any exception, including a missing master that leaves
        /// `x` null, is logged and swallowed, so stale totals stay in the database.
        /// </summary>
        protected void ReCountOrder(Guid OrderMasterId)
        {
            using var context = new BrabeTiaContext(_dbOptions);
            try
            {
                var orderDetils = context.OrderDetail.AsNoTracking().Where(e => e.OrderMasterId == OrderMasterId).ToList();
                var x = context.OrderMaster.Where(e => e.OrderMasterId == OrderMasterId).FirstOrDefault();
                decimal Total = 0, FTotal = 0;
                // Total is the gross of the lines, ignoring every discount. Example: lines (Qty 2,
                // UnitPrice 100, Discount 10) and (1, 50, 0) give 200 + 50 = 250.
                Total = orderDetils.Select(x => x.Qty * x.UnitPrice).Sum();
                // FTotal takes each line's discount, then the master's Discount, then adds ShipPay
                // and subtracts ShipPayDiscount. Same lines with master Discount 20, ShipPay 60
                // and ShipPayDiscount 60 give 190 + 50 − 20 + 60 − 60 = 220.
                FTotal = orderDetils.Select(x => (x.Qty * x.UnitPrice) - x.Discount).Sum() - x.Discount + x.ShipPay - x.ShipPayDiscount;
                // Z.EntityFramework.Plus Update runs a single SQL UPDATE on the matching rows,
                // without loading or tracking the entity.
                context.OrderMaster.Where(e => e.OrderMasterId == OrderMasterId).Update(e => new OrderMaster
                {
                    Total = Total,
                    FTotal = FTotal
                });

                context.SaveChanges();
            }
            catch (Exception ex)
            {
                Log.Error(ex, "", OrderMasterId);
            }
        }
        protected async Task SelectedProductChanged(Product result)
        {
        }
        /// <summary>
        /// Saves the header. If no master row exists for Id yet, it is inserted first with a new
        /// order number. A move to status −1 first asks the payment provider to cancel or refund.
        /// The update is skipped if the provider refuses.
        /// </summary>
        protected async Task OnSend()
        {
            await form.Validate();
            // `errors` is filled by the form validation just above. Any error stops the save
            // before a context is opened.
            if (errors.Any())
            {
                return;
            }

            using var context = new BrabeTiaContext(_dbOptions);
            try
            {
                var user = _userService.getCurrentUser();
                // AsNoTracking: `om` is only read here. The header write below goes through a
                // batch Update, not through this object.
                OrderMaster om = context.OrderMaster.AsNoTracking().Where(e => e.OrderMasterId == Id).FirstOrDefault();
                if (om == null)
                {
                    // GetOrderNo is called only for a new master, so an existing order keeps its
                    // number.
                    var OrderNo = _orderNoService.GetOrderNo(DateTime.Now, "");
                    om = new OrderMaster { OrderMasterId = Id.Value, CreatedBy = user.UserInfoId, CreatedTime = DateTime.Now, StatusCode = 0,OrderNo = OrderNo };
                    context.OrderMaster.Add(om);
                    context.SaveChanges();
                }

                // The payment and invoice services are called with the master's key, not its Id,
                // so `data` needs it before those calls.
                data.OrderMasterKey = om.OrderMasterKey;
                if (!string.IsNullOrEmpty(data.CustomerIdString))
                {
                    data.CustomerId = Guid.Parse(data.CustomerIdString);
                }

                //取消付款
                if (data.StatusCode == -1 && om.StatusCode != data.StatusCode)
                {


                    if (om.PayType == 2)
                    {
                        var cancelPayResult = await _creditCardService.CancelPay(data.OrderMasterKey);
                        if (!cancelPayResult.status)
                        {
                            await _dialogService.ShowMessageBox("錯誤", cancelPayResult.msg);
                            return;
                        }
                    }
                    else if(om.PayType == 6)
                    {
                        var refundResult = await _linePayService.SendRefund(om.LineTransactionId);
                        // The refund counts as successful only when returnCode is exactly "0000".
                        // Anything else shows the provider's message and returns before the status
                        // is written.
                        if (!"0000".Equals(refundResult.returnCode))
                        {
                            await _dialogService.ShowMessageBox("錯誤", refundResult.returnMessage);
                            return;
                        }
                    }
                }

                // Only the listed columns are overwritten. Shipping and invoice fields are saved
                // by OnSaveShip and OnSaveInvoice instead.
                context.OrderMaster.Where(e => e.OrderMasterId == Id).Update(e => new OrderMaster
                {
                    Address = data.Address,
                    Contactor = data.Contactor,
                    Phone1 = data.Phone1,
                    Phone2 = data.Phone2,
                    CustomerId = data.CustomerId,
                    PickupType = data.PickupType,
                    
                    EMail = data.EMail,
                    NumberInfoId = data.NumberInfoId,
                    StatusCode = data.StatusCode
                });
                context.SaveChanges();
                ReCountOrder(Id.Value);
                await _dialogService.ShowMessageBox("", "完成");
            }
            catch (Exception ex)
            {
                Log.Error(ex, "");
                await _dialogService.ShowMessageBox("", "失敗");
            }
        }

        /// <summary>
        /// Loads the grid rows. It returns an empty TableData unless `_dbOptions` is set and the
        /// current user is a manager. `state` is not used: all lines of the order come back at
        /// once, with TotalItems equal to that count.
        /// </summary>
        protected async Task<TableData<OrderDetail>> ServerReload(TableState state)
        {
            var d = new TableData<OrderDetail>();
            if (_dbOptions != null)
            {
                if (await _userService.IsManager())
                {
                    // The anonymous projection limits the query to the listed columns. The
                    // OrderDetail objects built next carry only these, and other properties keep
                    // their defaults.
                    var da = _context.OrderDetail.AsNoTracking().Where(e=>e.OrderMasterId == Id).Select(s => new
                    {
                        s.IsGrouped,
                        s.OrderDetailId,
                        s.OrderDetailKey,
                        s.OrderMasterId,
                        s.ProductGroupId,
                        s.ProductId,
                        s.ProductName,
                        s.Discount,
                        s.Qty,
                        s.Unit,
                        s.UnitPrice,
                        s.Total,
                        s.DetailContent
                    }).ToList();

                    // `dt` is a deferred Select, so new OrderDetail objects are built each time it
                    // is enumerated, including the Count in the next statement.
                    var dt = da.Select(s=> new OrderDetail{ 
                        IsGrouped = s.IsGrouped,
                        OrderDetailId = s.OrderDetailId,
                        OrderDetailKey = s.OrderDetailKey,
                        OrderMasterId = s.OrderMasterId,
                        ProductGroupId = s.ProductGroupId,
                        ProductId = s.ProductId,
                        ProductName = s.ProductName,
                        Discount = s.Discount,
                        Qty = s.Qty,
                        Unit = s.Unit,
                        UnitPrice = s.UnitPrice,
                        Total = s.Total,
                        DetailContent = s.DetailContent

                    });

                    d = new TableData<OrderDetail>() { TotalItems = dt.Count(), Items = dt };
                }
            }

            return d;
        }

        /// <summary>
        /// Grouped lines are shown as "group name / product name", for example "Gift Box / Tea". If
        /// the group row is missing, only the product name is returned.
        /// </summary>
        protected string GetGroupName(OrderDetail orderDetail)
        {
            if (orderDetail.IsGrouped == false)
                return orderDetail.ProductName;

            string GroupName = "";
            var productInfo = _context.ProductGroup.Where(e => e.ProductGroupId == orderDetail.ProductGroupId).FirstOrDefault();
            if (productInfo != null)
            {
                GroupName += productInfo.ProductGroupName + " / ";
            }

            return GroupName + orderDetail.ProductName;
        }

        /// <summary>
        /// Deletes one line by OrderDetailKey, then reloads the grid and recomputes totals. Both
        /// run even if the delete failed and was logged.
        /// </summary>
        protected void Delete(OrderDetail data)
        {
            using var context = new BrabeTiaContext(_dbOptions);
            try
            {
                context.OrderDetail.Where(e => e.OrderDetailKey == data.OrderDetailKey).Delete();
                context.SaveChanges();
            }
            catch (Exception ex)
            {
                Log.Error(ex, "", orderDetail);
            }
            table.ReloadServerData();
            ReCountOrder(Id.Value);
        }


        protected async Task SaveOne(MouseEventArgs mouseEventArgs)
        {
            SaveDetail();

            await table.ReloadServerData();
        }

        /// <summary>
        /// The line Total ignores Discount: Qty 3 × UnitPrice 120 stores 360 whatever the discount
        /// is. ReCountOrder, reached through SaveDetail, applies discounts only at the master
        /// level.
        /// </summary>
        protected void QtyChanged()
        {
            orderDetail.Total = orderDetail.Qty * orderDetail.UnitPrice;

            SaveDetail();
            table.ReloadServerData();
        }
        /// <summary>
        /// Writes the five editable fields of the `orderDetail` field to the row with the same key.
        /// The caller sets `orderDetail` to the edited row first. The master totals are then
        /// recomputed.
        /// </summary>
        protected void SaveDetail()
        {
            using var context = new BrabeTiaContext(_dbOptions);
            try
            {
                context.OrderDetail.Where(e => e.OrderDetailKey == orderDetail.OrderDetailKey).Update(e => new OrderDetail
                {
                    Qty = orderDetail.Qty,
                    UnitPrice = orderDetail.UnitPrice,
                    Total = orderDetail.Total,
                    Discount = orderDetail.Discount,
                    DetailContent = orderDetail.DetailContent
                });
                context.SaveChanges();
            }
            catch (Exception ex)
            {
                Log.Error(ex, "", orderDetail);
            }

            ReCountOrder(Id.Value);
        }

        /// <summary>
        /// `showMessage` defaults to false, so CreateShipPaper and PrintShipPaper save silently
        /// before opening their windows. Only an explicit save with true shows a dialog.
        /// </summary>
        protected void OnSaveShip(bool showMessage = false)
        {
            using var context = new BrabeTiaContext(_dbOptions);
            try
            {
                var user = _userService.getCurrentUser();
                // Besides the recipient and box fields, each save stamps LastUpdateBy and
                // LastUpdateTime with the current user and local time.
                context.OrderMaster.Where(e => e.OrderMasterId == Id).Update(e => new OrderMaster
                {
                    LastUpdateBy = user.UserInfoId,
                    LastUpdateTime = DateTime.Now,
                    BoxSize = data.BoxSize,
                    BoxValue = data.BoxValue,
                    Contactor = data.Contactor,
                    Address = data.Address,
                    Phone1 = data.Phone1,
                    ReceiverZipCode = data.ReceiverZipCode,
                    ScheduledPickupTime = data.ScheduledPickupTime,
                });
                context.SaveChanges();
                ReCountOrder(Id.Value);
                if (showMessage)
                    _dialogService.ShowMessageBox("", "已儲存");
            }
            catch (Exception ex)
            {
                Log.Error(ex, "");
                if (showMessage)
                    _dialogService.ShowMessageBox("", "儲存失敗");
            }
        }
        /// <summary>
        /// Saves shipping data, stamps CreateShipPaperDate, then opens the logistics page in a new
        /// window through the JS module's "openwindow".
        /// </summary>
        protected async Task CreateShipPaper()
        {
            OnSaveShip();

            using var context = new BrabeTiaContext(_dbOptions);
            try
            {

                var user = _userService.getCurrentUser();
                context.OrderMaster.Where(e => e.OrderMasterId == Id).Update(e => new OrderMaster
                {
                    CreateShipPaperDate = DateTime.Now,
                });
                context.SaveChanges();
            }
            catch (Exception ex)
            {
                Log.Error(ex, "");
            }
            string url = "";
            // PickupType 1 and 2 both map to the same logistics URL. Any other value leaves `url`
            // empty, and openwindow is still called with it.
            switch (data.PickupType) { 
                case 1:
                    url = $"/Payment/Logistics?Key={data.OrderMasterKey}";
                    break;
                case 2:
                    url = $"/Payment/Logistics?Key={data.OrderMasterKey}";
                    break;
            }
            var module = await Module;
            await module.InvokeAsync<string>("openwindow", url);

            // Due time 0 and period 10000 ms: the master is reloaded at once and then every 10
            // seconds. This lets fields set by the opened window appear on this page. InvokeAsync
            // moves both calls onto the component's renderer, which the timer thread cannot touch
            // directly.
            System.Threading.Timer timer = new System.Threading.Timer(_ =>
            {
                InvokeAsync(ReLoadMaster);
                InvokeAsync(StateHasChanged);
            }, null, 0, 10000);
        }


        /// <summary>
        /// PickupType 1 opens the C2C print page and 2 the standard print page. Like
        /// CreateShipPaper, other types leave the URL empty.
        /// </summary>
        protected async Task PrintShipPaper()
        {
            OnSaveShip();
            string url = "";
            switch (data.PickupType) {
                case 1:
                    url = $"/Payment/LogisticsPrintC2C?Key={data.OrderMasterKey}";
                    break;
                case 2:
                    url = $"/Payment/LogisticsPrint?Key={data.OrderMasterKey}";
                    break;
            }
            var module = await Module;
            await module.InvokeAsync<string>("openwindow", url);
        }

        /// <summary>
        /// Saves only the invoice fields. Unlike OnSaveShip, it always shows the result in a
        /// dialog.
        /// </summary>
        protected async Task OnSaveInvoice()
        {
            using var context = new BrabeTiaContext(_dbOptions);
            try
            {
                var user = _userService.getCurrentUser();
                context.OrderMaster.Where(e => e.OrderMasterId == Id).Update(e => new OrderMaster
                {
                    CompanyName = data.CompanyName,
                    Tax = data.Tax,
                    CarruerType = data.CarruerType,
                    CarrierBarCode = data.CarrierBarCode,
                    NpoBan = data.NpoBan,
                    InvoiceType = data.InvoiceType,
                });
                context.SaveChanges();
                ReCountOrder(Id.Value);
                await _dialogService.ShowMessageBox("", "已儲存");
            }
            catch (Exception ex)
            {
                Log.Error(ex, "");
                await _dialogService.ShowMessageBox("", "儲存失敗");
            }
        }
        protected async Task OnOpenInvoice()
        {
            //檢查資料
            if (data.InvoiceType == 3)
            {
                if (string.IsNullOrEmpty(data.CompanyName) || string.IsNullOrEmpty(data.Tax))
                {
                    await _dialogService.ShowMessageBox("", @$"請輸入公司抬頭及統一編號");
                    return;
                }
            }

            // The service works from the order key. On success the master is reloaded, so the
            // fields the service updated replace the stale copy in `data`.
            var result = _invoiceService.OpenInvoiceService(data.OrderMasterKey);
            if (!result.Result)
            {
                await _dialogService.ShowMessageBox("", "開立失敗，失敗原因為:" + result.Message);
            }
            else
            {
                ReLoadMaster();
                await _dialogService.ShowMessageBox("", "已開立");
            }
        }

        /// <summary>
        /// Same pattern as OnOpenInvoice: a failure shows the service's Message, and success
        /// reloads the master before confirming.
        /// </summary>
        protected async Task OnSendInvoice()
        {
            var result = _invoiceService.SendInvoiceService(data.OrderMasterKey);
            if (!result.Result)
            {
                await _dialogService.ShowMessageBox("", "傳送失敗，失敗原因為:" + result.Message);
            }
            else
            {
                ReLoadMaster();
                await _dialogService.ShowMessageBox("", "已寄送");
            }
        }
        /// <summary>
        /// `_module` is awaited as a task that yields the JS module. It is disposed only if it was
        /// ever started.
        /// </summary>
        public async ValueTask DisposeAsync()
        {
            if (_module is not null)
            {
                await (await _module).DisposeAsync();
            }
        }
        /// <summary>
        /// Any exception from the service becomes a generic failure dialog. The exception itself is
        /// not logged or shown.
        /// </summary>
        protected async Task SendOutStockEMail()
        {
            try
            {
                await _creditCardService.SendOutStockEMail(data);
                await _dialogService.ShowMessageBox("", "已通知");
            }
            catch (Exception ex)
            {
                await _dialogService.ShowMessageBox("", "失敗，請該資料是否正確");
            }


        }

        /// <summary>
        /// The dialog shows data.BarCode as it stands after the service call, and the master is
        /// reloaded afterwards. The exception message is shown to the user.
        /// </summary>
        protected async Task GenerateGiftVoucher()
        {
            try
            {
                await _creditCardService.GenerateGiftVoucher(data);
                await _dialogService.ShowMessageBox("", "方法回傳BarCode：" + data.BarCode);
                ReLoadMaster();
            }
            catch (Exception ex)
            {
                await _dialogService.ShowMessageBox("", "失敗：" + ex.Message);
            }
        }
        /// <summary>
        /// Runs only when the confirmation returns true, so cancelling or closing the dialog does
        /// nothing. The return is recorded under the current user with the reason "營業人退貨".
        /// </summary>
        protected async Task OnChangeBackStatus()
        {
            if (await _dialogService.ShowMessageBox(
            "營業人退貨", "此功能會通知客戶辦理【退貨】，並自動將發票註銷。\r\n這期間無需人工介入，此作業完成後會發 mail 通知管理者，並更新此筆訂單為【退貨】狀態\r\n確定嗎?",
            yesText: "確定", cancelText: "取消") == true)
            {
                var user = _userService.getCurrentUser();
                BrabeTia.Models.ViewModel.ViewReturnModel result = await _creditCardService.CallBack(data.OrderMasterKey, user, "營業人退貨");
                if (result.Result) {
                    // A successful result with Message "OV8888" means the return needs a refund
                    // made by hand on the card terminal. The dialog text says so. Any other
                    // successful Message gets the plain notification text.
                    if (result.Message == "OV8888")
                    {
                        await _dialogService.ShowMessageBox("", "狀態已通知，因此次退貨產生退款，\r\n請於至刷卡主機進行手動退款，\r\n機台如：Tsys、Newpay、PxPay、LinePay(台新銀行付款)");
                    }
                    else
                    {
                        await _dialogService.ShowMessageBox("", "已通知客戶與管理者");
                    }
                }
                else
                { 
                    await _dialogService.ShowMessageBox("", "失敗，原因："+ result.Message);
                }

            }
        }
    }
}
