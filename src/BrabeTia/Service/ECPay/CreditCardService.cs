/*
 * Handles the payment side of an order: refunding a card payment through ECPay's DoAction call,
 * mailing the shipping notice, granting the spend-based shop credit and carrying out a return made
 * by the shop. Each method opens its own short-lived database context from the factory, so calls
 * share no state with each other. The return path calls InvoiceService to void the invoice before
 * it changes the order's status. The credit path hands the balance recount to a Hangfire job once
 * its row is saved. Refund and return failures come back as status and message objects, while the
 * shipping-notice and credit methods throw InvalidOperationException.
 */
using BrabeTia.Context;
using BrabeTia.Models.Constant;
using BrabeTia.Models.Core;
using BrabeTia.Models.Orders;
using BrabeTia.Models.Parameters;
using BrabeTia.Models.ViewModel;
using BrabeTia.Models.WebSites;
using BrabeTia.Service.Commons;
using BrabeTia.Service.Core;
using BrabeTia.Service.Orders.InterFaces;
using Hangfire;
using Microsoft.EntityFrameworkCore;

namespace BrabeTia.Service.ECPay
{
    /// <summary>
    /// The card side of an order: refunding a paid card payment through ECPay's CreditDetail/DoAction
    /// (beside AppSetting.ECPaySetting.PayUrl), the shipping notice, the credit an order earns and
    /// the return the shop makes on the buyer's behalf.
    /// </summary>
    public class CreditCardService(IDbContextFactory<BrabeTiaContext> dbContextFactory, SettingService settingService, ECPayService ecPayService,
        IHttpClientFactory httpClientFactory, IOrderInfoService orderInfoService, InvoiceService invoiceService, MailService mailService)
    {
        /// <summary>
        /// Refunds the card payment of an order; an order not paid by card has nothing to refund.
        /// </summary>
        public async Task<ViewCancelPayType> CancelPay(int orderMasterKey)
        {
            // The order is read untracked because this method only reads it and never writes it
            // back.
            using var context = dbContextFactory.CreateDbContext();
            var order = await context.OrderMaster.AsNoTracking().FirstOrDefaultAsync(e => e.OrderMasterKey == orderMasterKey);
            if (order == null)
                return new ViewCancelPayType { status = false, msg = "查無訂單" };
            // An unpaid order, or one without an ECPay trade number, counts as success, so callers
            // can cancel it without a refund step.
            if (!order.IsPay || string.IsNullOrEmpty(order.TradeNo))
                return new ViewCancelPayType { status = true, msg = "訂單未付款，無需退刷" };
            var setting = settingService.GetSetting().ECPaySetting;
            var parameters = new Dictionary<string, string>
            {
                ["MerchantID"] = setting.金流商店代號,
                ["MerchantTradeNo"] = order.OrderNo,
                ["TradeNo"] = order.TradeNo,
                ["Action"] = "R",
                ["TotalAmount"] = order.FTotal.ToString("0"),
            };
            // The MAC is built over the fields above with encrypt type 1 (SHA256) and must be
            // added last, because any field added after it would not be covered.
            parameters["CheckMacValue"] = ecPayService.BuildCheckMacValue(setting.綠界電子金流HashKey, setting.綠界電子金流HashIV, parameters, 1);
            try
            {
                // Because the relative path starts with a slash, it replaces the whole path of
                // PayUrl and keeps only its scheme and host.
                using var response = await httpClientFactory.CreateClient().PostAsync(new Uri(new Uri(setting.PayUrl), "/CreditDetail/DoAction"), new FormUrlEncodedContent(parameters));
                // The reply is a query-string body; only RtnCode "1" counts as success.
                var answer = System.Web.HttpUtility.ParseQueryString(await response.Content.ReadAsStringAsync());
                // When the reply has no RtnMsg, the HTTP status name becomes the message.
                return new ViewCancelPayType { status = answer["RtnCode"] == "1", msg = answer["RtnMsg"] ?? response.StatusCode.ToString() };
            }
            catch (HttpRequestException ex)
            {
                // Only transport errors are caught here; the failure is logged with the order
                // number and returned as a failed status instead of being thrown.
                Serilog.Log.Error(ex, "ECPay DoAction {OrderNo}", order.OrderNo);
                return new ViewCancelPayType { status = false, msg = "退刷失敗：" + ex.Message };
            }
        }

        /// <summary>Mails the buyer the shipping notice of the order.</summary>
        public Task SendOutStockEMail(OrderMaster order)
        {
            // Throws rather than returning, so a caller or Hangfire job sees the missing address
            // as a failure.
            if (string.IsNullOrWhiteSpace(order.EMail))
                throw new InvalidOperationException("訂單沒有 EMail");
            // The mail is sent synchronously through the order-mail service, which reads the order
            // again by its key; the Task is already complete when it is returned.
            orderInfoService.SendOrderOutStockInfo(order.OrderMasterKey);
            return Task.CompletedTask;
        }

        /// <summary>
        /// Gives the buyer the credit the order earns from the 滿額送購物金 promotion (CouponType 10)
        /// running on its date: DiscountNumber for each full TargetNumber paid, once an order. Its
        /// code goes into order.BarCode.
        /// </summary>
        public Task GenerateGiftVoucher(OrderMaster order)
        {
            // The context is disposed when the method returns, which happens only after every
            // write below has finished, because the method runs synchronously.
            using var context = dbContextFactory.CreateDbContext();
            if (order.NumberInfoKey == null)
                throw new InvalidOperationException("非會員訂單");
            // The duplicate check keeps one Give row per order, so calling this twice for the same
            // order throws instead of granting the credit twice.
            if (context.GiftVoucherHistory.Any(e => e.OrderMasterId == order.OrderMasterId && e.HistoryType == (int)GiftVoucherType.Give))
                throw new InvalidOperationException("此訂單已發放購物金");
            // The order's creation time picks the promotion; an order with no creation time uses
            // the current time.
            var day = order.CreatedTime ?? DateTime.Now;
            // Promotions with a TargetNumber of zero are filtered out so the division below cannot
            // divide by zero; when several promotions overlap, the one with the largest ExcuteSeq
            // wins.
            var promotion = context.Promotion.AsNoTracking().Where(e => e.CouponType == 10 && e.TargetNumber > 0 && e.SDate <= day && e.EDate >= day)
                .OrderByDescending(e => e.ExcuteSeq).FirstOrDefault();
            // Credit comes from the amount actually paid: Total 2350 minus GiftVoucher 100 minus
            // Discount 50 gives 2200; with TargetNumber 1000 that is floor(2.2) = 2 steps, times a
            // DiscountNumber of 100, for 200 credit.
            var gift = promotion == null ? 0 : Math.Floor((order.Total - order.GiftVoucher - order.Discount) / promotion.TargetNumber) * promotion.DiscountNumber;
            if (gift <= 0)
                throw new InvalidOperationException("此訂單未達滿額送購物金");
            var setting = settingService.GetGiftVoucherSetting();
            var now = DateTime.Now;
            var history = new GiftVoucherHistory
            {
                GiftVoucherHistoryId = Guid.NewGuid(),
                MemberKey = order.NumberInfoKey.Value,
                OrderMasterId = order.OrderMasterId,
                GiftVoucherAmount = gift,
                HistoryType = (int)GiftVoucherType.Give,
                GiveReason = promotion.PromotionName,
                GiftVoucherDay = setting.GiftVoucherDay,
                IsActive = true,
                sDate = now,
                eDate = now.AddDays(setting.GiftVoucherDay).Date + new TimeSpan(23, 59, 59),
                CreatedTime = now,
                LastUpdatedTime = now,
            };
            context.GiftVoucherHistory.Add(history);
            order.BarCode = "GV" + order.OrderNo;
            // ExecuteUpdate writes the bar code to the database at once, apart from the change
            // tracker; the history row added above is written only by the SaveChanges that
            // follows.
            context.OrderMaster.Where(e => e.OrderMasterKey == order.OrderMasterKey).ExecuteUpdate(e => e.SetProperty(p => p.BarCode, order.BarCode));
            context.SaveChanges();
            // The recount is queued only after SaveChanges, so the background job finds the new
            // Give row when it rebuilds the balance.
            BackgroundJob.Enqueue<GiftVoucher.GiftVoucherService>(e => e.ReCountGiftVoucher(history.MemberKey));
            return Task.CompletedTask;
        }

        /// <summary>
        /// The shop returns the order for the buyer: voids its invoice, marks it returned (status
        /// 6) and mails the buyer and the staff member. "OV8888" tells that a paid card or LINE Pay
        /// order must be refunded by hand on the payment terminal.
        /// </summary>
        public Task<ViewReturnModel> CallBack(int orderMasterKey, UserInfo user, string reason)
        {
            // Each call gets its own context, and it is disposed before the method returns.
            using var context = dbContextFactory.CreateDbContext();
            var order = context.OrderMaster.AsNoTracking().FirstOrDefault(e => e.OrderMasterKey == orderMasterKey);
            if (order == null)
                return Task.FromResult(new ViewReturnModel { Result = false, Message = "查無訂單" });
            // Status 6 is the returned state this method sets, so an order that is already
            // returned is refused.
            if (order.StatusCode == 6)
                return Task.FromResult(new ViewReturnModel { Result = false, Message = "此訂單已退貨" });
            // The invoice is voided first, and a failure there stops the method before the order
            // is touched. An order without an invoice still passes, because InvalidInvoice reports
            // success when there is nothing to void.
            var invalid = invoiceService.InvalidInvoice(orderMasterKey, reason);
            if (!invalid.Result)
                return Task.FromResult(new ViewReturnModel { Result = false, Message = "發票註銷失敗：" + invalid.Message });
            // The status, reason, staff id and time are written in a single immediate UPDATE, with
            // no SaveChanges needed.
            context.OrderMaster.Where(e => e.OrderMasterKey == orderMasterKey).ExecuteUpdate(e => e
                .SetProperty(p => p.StatusCode, 6)
                .SetProperty(p => p.BackReason, reason)
                .SetProperty(p => p.LastUpdateBy, user.UserInfoId)
                .SetProperty(p => p.LastUpdateTime, DateTime.Now));
            var systemName = settingService.GetSetting().systemname;
            // The method sends two notices, one worded for the buyer and one for the staff member
            // doing the return, both with the same subject.
            foreach (var (to, text) in new[] { (order.EMail, $"親愛的 {order.Contactor} 您好：您的訂單 {order.OrderNo} 已由本公司辦理退貨，原因：{reason}。"),
                (user.Email, $"訂單 {order.OrderNo}（{order.Contactor}）已辦理{reason}，狀態已改為已退貨。") })
            {
                // A blank address skips its own mail only, so the other mail is still sent.
                if (!string.IsNullOrWhiteSpace(to))
                    mailService.SendMail(new ViewEmailParameter { Tos = { to }, Subject = $"{systemName} 退貨通知 {order.OrderNo}", HtmlContent = $"<p>{text}</p>" });
            }
            // A hand refund is flagged only for paid orders paid by credit card or LINE Pay.
            var handRefund = order.IsPay && (order.PayType == (int)EnumPayType.CreditCard || order.PayType == (int)EnumPayType.LinePay);
            // A successful return has an empty message unless a refund by hand is needed, in which
            // case the message carries the marker.
            return Task.FromResult(new ViewReturnModel { Result = true, Message = handRefund ? "OV8888" : "" });
        }
    }
}
