/*
 * Blazor page logic for one member order. It loads the order for display, fills the two reply
 * editors from stored copywriting texts, grants a one-time gift voucher credit for the order and
 * records a single complaint per order. It also reports shipping state and logs question entries
 * that list the purchased items. Each database method opens its own short-lived context from the
 * factory and disposes it before returning. Complaint saving and shipping status read the order in
 * `data` as `ReLoadMaster` last set it.
 */
using BrabeTia.Context;
using BrabeTia.Models;
using BrabeTia.Models.Core;
using BrabeTia.Models.Orders;
using BrabeTia.Models.Products;
using BrabeTia.Models.WebSites;
using BrabeTia.Shares;
using Hangfire;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.EntityFrameworkCore;
using MudBlazor;
using Newtonsoft.Json;
using static MudBlazor.Icons;
using System.Linq.Expressions;
using BrabeTia.Service.GiftVoucher;


namespace BrabeTia.Public.Apps.Orders
{
    public partial class AddOrderMasterForMemberBase : BaseComponent, IAsyncDisposable
    {
        /// <summary>
        /// Nullable, but `ReLoadMaster` reads `Id.Value`, so it needs a value there; the other
        /// methods filter by it as is.
        /// </summary>
        [Parameter]
        public Guid? Id { get; set; } = Guid.Empty;
        [Parameter]
        public string SortLabel { get; set; } = "";
        protected List<BreadcrumbItem> items = new List<BreadcrumbItem>();

        /// <summary>
        /// Detached copy of the order from `ReLoadMaster`; `OnBackSave2` takes its number and
        /// member key from here rather than rereading the database.
        /// </summary>
        protected OrderMaster data { get; set; } = new OrderMaster();
        protected string[] errors = Array.Empty<string>();
        protected Product product { get; set; } = new Product();
        protected OrderDetail orderDetail { get; set; } = new OrderDetail();

        /// <summary>
        /// Newest-first list filled by `ReloadOrderQuestion`.
        /// </summary>
        protected List<OrderQuestions> orderQuestions = new List<OrderQuestions>();
        /// <summary>
        /// This value and `ClassificationSelect` are written into the complaint that `OnBackSave2`
        /// creates.
        /// </summary>
        protected string ExpectationSelect { get; set; } = "";
        protected string ClassificationSelect { get; set; } = "";

        /// <summary>
        /// Loads the order of this page with the display names of its pay type, pickup type and
        /// status; a new order keeps an empty one under its Id.
        /// </summary>
        protected void ReLoadMaster()
        {
            using var context = _dbContextFactory.CreateDbContext();
            // `AsNoTracking` gives a read-only copy, so edits to `data` are never saved through
            // this context.
            data = context.OrderMaster.AsNoTracking().FirstOrDefault(e => e.OrderMasterId == Id) ?? new OrderMaster { OrderMasterId = Id.Value };
            // `GetValueOrDefault` yields the default of the map's value type when a code has no
            // entry, rather than throwing.
            data.PayTypeName = _optionsService.GetPayType().GetValueOrDefault(data.PayType);
            data.PickupTypeName = _optionsService.GetPickType().GetValueOrDefault(data.PickupType);
            data.StatusCodeName = _optionsService.GetOrderStatus().GetValueOrDefault(data.StatusCode);
        }
        #region 狀態區

        /// <summary>
        /// The `data` parameter is a copywriting key and hides the `data` field inside this method.
        /// </summary>
        protected async Task Reply1Change(int data)
        {
            BrabeTiaContext context = _dbContextFactory.CreateDbContext();
            try
            {
                // If no text has this key, the editor is left unchanged.
                var result = context.CopyWriting.Where(e => e.CopyWritingKey == data).FirstOrDefault();
                if (result != null)
                {
                    // Pushes the text into the editor element `ReplyContent1` through the
                    // JavaScript function `TinyMceSetContent`; `Reply2Change` does the same for
                    // `ReplyContent2`.
                    await _jSRuntime.InvokeAsync<string>("TinyMceSetContent", "ReplyContent1", result.CopyWritingContent);
                }
            }
            finally
            {
                if (context != null)
                {
                    context.Dispose();
                }
            }
        }
        protected async Task Reply2Change(int data)
        {
            BrabeTiaContext context = _dbContextFactory.CreateDbContext();
            try
            {
                var result = context.CopyWriting.Where(e => e.CopyWritingKey == data).FirstOrDefault();
                if (result != null)
                {
                    await _jSRuntime.InvokeAsync<string>("TinyMceSetContent", "ReplyContent2", result.CopyWritingContent);

                }
            }
            finally
            {
                if (context != null)
                {
                    context.Dispose();
                }
            }
        }
        protected async Task OnBackSave1()
        {
            BrabeTiaContext context = _dbContextFactory.CreateDbContext();

            try
            {
                var user = _userService.getCurrentUser();
                var orgData = context.OrderMaster.Where(e => e.OrderMasterId == Id).FirstOrDefault();
                // Any existing voucher history row for this order blocks a second credit, so the
                // order is credited at most once through this method.
                if (context.GiftVoucherHistory.Where(e=>e.OrderMasterId == this.Id).Count() > 0)
                {
                    await _dialogService.ShowMessageBox("", "已退購物金過了", "OK");
                    return;
                }
                if (context.GiftVoucherHistory.Where(e => e.OrderMasterId == this.Id).Count() <= 0)
                {
                    // The credit is the order total plus shipping minus the shipping discount; for
                    // example, 1000 + 60 − 60 gives 1000. It is valid from now with no end date.
                    context.GiftVoucherHistory.Add(new GiftVoucherHistory()
                    {
                        MemberKey = (int)orgData.NumberInfoKey,
                        CreatedBy = user.UserInfoId,
                        LastUpdatedBy = user.UserInfoId,
                        CreatedTime = DateTime.Now,
                        LastUpdatedTime = DateTime.Now,
                        sDate = DateTime.Now,
                        eDate = DateTime.MaxValue,
                        HistoryType = 0,
                        OrderMasterId = (Guid)this.Id,
                        GiftVoucherAmount = orgData.FTotal + orgData.ShipPay - orgData.ShipPayDiscount,
                        GiftVoucherHistoryId = Guid.NewGuid()
                    });
                }
                // The row is saved before the job is scheduled, so the recount two seconds later
                // can include it.
                await context.SaveChangesAsync();
                // The Hangfire job recomputes the member's voucher balance outside this request.
                BackgroundJob.Schedule<GiftVoucherService>(e =>
                          e.ReCountGiftVoucher((int)orgData.NumberInfoKey), TimeSpan.FromSeconds(2));
                await _dialogService.ShowMessageBox("", "已產生", "OK");
            }

            finally
            {
                if (context != null)
                {
                    context.Dispose();
                }
            }

        }
        protected async Task OnBackSave2()
        {
            BrabeTiaContext context = _dbContextFactory.CreateDbContext();
            try
            {
                var user = _userService.getCurrentUser();

                // Only the first complaint per order is stored. When one already exists, the save,
                // the recount job and the "已產生" message still run.
                var chk = context.OrderComplaint.Where(e => e.OrderMasterId == this.Id).ToList();
                if (chk.Count <= 0)
                {
                    // The complaint code is the local time as `yyyyMMddHHmmss`, giving 14 digits.
                    // Complaints created in the same second get the same code.
                    context.OrderComplaint.Add(new OrderComplaint()
                    {
                        OrderMasterId = this.Id,
                        OrderMasterNumber = data.OrderNo,
                        Expectation = ExpectationSelect,
                        Classification = ClassificationSelect,
                        CreatedBy = user.UserInfoId,
                        CreatedTime = DateTime.Now,
                        LastUpdateBy = user.UserInfoId,
                        LastUpdateTime = DateTime.Now,
                        OrderComplaintCode = Convert.ToInt64(DateTime.Now.ToString("yyyyMMddHHmmss")).ToString()
                    });
                }
                await context.SaveChangesAsync();

                BackgroundJob.Schedule<GiftVoucherService>(e =>
                         e.ReCountGiftVoucher((int)data.NumberInfoKey), TimeSpan.FromSeconds(2));
                await _dialogService.ShowMessageBox("", "已產生", "OK");
            }

            finally
            {
                if (context != null)
                {
                    context.Dispose();
                }
            }
        }
        protected string getShipStatus()
        {
            // Codes 0 and 1 read as not shipped and codes 2 and above as shipped; for example,
            // code 3 gives "已出貨". A negative code gives an empty string.
            if (data.StatusCode >= 0 && data.StatusCode < 2)
            {
                return "未出貨";
            }
            else if (data.StatusCode >= 2)
            {
                return "已出貨";
            }
            return "";
        }
        protected async Task ReloadOrderQuestion()
        {
            BrabeTiaContext _BrabeTiaContext = await _dbContextFactory.CreateDbContextAsync();
            try
            {
                // Replaces the whole list rather than merging. `StateHasChanged` then re-renders
                // the page with it.
                orderQuestions = _BrabeTiaContext.OrderQuestions.Where(a => a.OrderMasterId == this.Id).OrderByDescending(a => a.CreatedTime).ToList();
                StateHasChanged();
            }
            finally
            {
                if (_BrabeTiaContext != null)
                {
                    _BrabeTiaContext.Dispose();
                }
            }
        }
        protected async Task AddQuestion()
        {
            BrabeTiaContext context = await _dbContextFactory.CreateDbContextAsync();
            try
            {
                var user = await _userService.getCurrentUserAsync();
                var orderdata = context.OrderMaster.Where(e => e.OrderMasterId == this.Id).FirstOrDefault();
                // Ordered by creation time so the item list follows the order in which the lines
                // were added.
                List<OrderDetail> orderdetails = context.OrderDetail.Where(e => e.OrderMasterId == this.Id).OrderBy(e => e.CreatedTime).ToList();
                AppSetting setting = _settingService.GetSetting();
                string fav = "購買項目:\r\n";
                // Two lines such as a tea with quantity 2 and a cup with quantity 1 give the
                // header, then "Tea * 2" and "Cup * 1" on separate lines.
                fav += string.Join("\r\n", orderdetails.Select(e => { return e.ProductName + " * " + e.Qty; }));
                // The title joins the system name, the contact name and the order number as
                // `name:contact-number`; `MailTo` starts empty.
                context.Add(new OrderQuestions()
                {
                    Content = fav,
                    CreatedBy = user.UserInfoId,
                    CreatedTime = DateTime.Now,
                    MailTo = "",
                    LastUpdateBy = user.UserInfoId,
                    LastUpdateTime = DateTime.Now,
                    OrderMasterId = (Guid)Id,
                    OrderQuestionsId = Guid.NewGuid(),
                    Title = setting.systemname + ":" + orderdata.Contactor + "-" + orderdata.OrderNo
                });

                await context.SaveChangesAsync();
                // Runs after the save and uses its own context, so the refreshed list includes the
                // new entry.
                await ReloadOrderQuestion();
            }
            finally
            {
                if (context != null)
                {
                    context.Dispose();
                }
            }

        }
        #endregion
    }
}
