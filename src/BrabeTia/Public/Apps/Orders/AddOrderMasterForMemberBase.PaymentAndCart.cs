/*
 * Two order-editing handlers share the component's loaded order `data` and its `Id`. PaySuccess
 * sets the order's status to 2 and queues a background notification, but only if the status is not
 * above 2. AddMyCart adds one unit of a product to the order's detail lines, creating the line
 * first if needed, and refuses once the order is paid. Both handlers write through
 * Z.EntityFramework.Plus batch updates and then refresh the component's views.
 */
using BrabeTia.Context;
using BrabeTia.Models.Orders;
using BrabeTia.Models.Products;
using BrabeTia.Service.Orders.InterFaces;
using Hangfire;
using Microsoft.EntityFrameworkCore;
using MoreLinq.Extensions;
using MudBlazor;
using Serilog;
using System.Linq;
using Z.EntityFramework.Plus;

namespace BrabeTia.Public.Apps.Orders
{
    public partial class AddOrderMasterForMemberBase : BaseComponent, IAsyncDisposable
    {
        protected async Task PaySuccess()
        {
            // A status of 3 or higher only shows a message box, and nothing is written or queued.
            if (data.StatusCode > 2)
            {
                await _dialogService.ShowMessageBox("", "已出貨", "OK");
            }
            else
            {
                var user = _userService.getCurrentUser();

                using var context = _dbContextFactory.CreateDbContext();

                // The batch Update runs as a direct database UPDATE outside the change tracker, so
                // `data` keeps the old status until it is reloaded.
                context.OrderMaster.Where(e => e.OrderMasterId == Id)
                 .Update(e => new OrderMaster
                 {                     
                     StatusCode = 2,
                     LastUpdateTime = DateTime.Now,
                     LastUpdateBy = user.UserInfoId,
                 });
                context.SaveChanges();
                // Hangfire evaluates `OrderMasterKey` when the job is enqueued, and the job runs
                // later on a worker.
                BackgroundJob.Enqueue<IOrderInfoService>(e => e.SendOrderOutStockInfo(this.data.OrderMasterKey));
                await _dialogService.ShowMessageBox("", "已寄送", "OK");
                // Reloading refreshes `data` so that it reflects the new status.
                ReLoadMaster();
            }
        }

        public async Task AddMyCart(Product result)
        {
            product = result;
            var user = _userService.getCurrentUser();
            // A paid order only shows a message box, and its details are left unchanged.
            if (data.IsPay)
            {
                await _dialogService.ShowMessageBox("", "已付款不得修改", "OK");
            }
            else
            {
                using (BrabeTiaContext context = new BrabeTiaContext(_dbOptions))
                {
                    try
                    {
                        // The line is matched by product key within this order.
                        var check = context.OrderDetail.AsNoTracking().Where(e => e.ProductKey == result.ProductKey && e.OrderMasterId == this.Id).FirstOrDefault();

                        if (check == null)
                        {
                            // A new line starts with Qty 0 and Total 0, so the increment below
                            // counts its first unit.
                            check = new OrderDetail
                            {
                                OrderMasterId = this.Id.Value,
                                CreatedBy = user.UserInfoId,
                                CreatedTime = DateTime.Now,
                                OrderDetailId = Guid.NewGuid(),
                                Discount = 0,
                                Qty = 0,
                                UnitPrice = result.SugesstPrice,
                                Total = 0,
                                ProductKey = result.ProductKey,
                                WareHourseNo = "",
                                ProductName = result.ProductName,
                                ProductDetailKey = result.ProductDetailKey,
                            };
                            context.OrderDetail.Add(check);
                            // The row is saved here so it exists before the batch update below
                            // targets it.
                            context.SaveChanges();
                        }

                        // For example, Qty 2 at UnitPrice 150 becomes Qty 3 with Total 450, and
                        // Discount plays no part in Total.
                        var add = check.Qty + 1;

                        context.OrderDetail
                        .Where(e => check.OrderDetailKey == e.OrderDetailKey)
                        .Update(e => new OrderDetail
                        {
                            LastUpdateBy = user.UserInfoId,
                            LastUpdateTime = DateTime.Now,
                            Qty = add,
                            Total = add * check.UnitPrice,
                        });

                        context.SaveChanges();
                    }
                    catch (Exception e)
                    {
                        // The exception is logged and swallowed, so the selection reset and
                        // reloads below still run.
                        Log.Error(e, "", result);
                    }
                }

                product = new Product();
                ReCountOrder(this.Id.Value);
                await table.ReloadServerData();
            }
        }
    }
}
