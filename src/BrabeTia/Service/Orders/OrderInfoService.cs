/*
 * Builds and sends the notification mails about orders, contact replies and credit cash-out
 * requests. Each public method takes only a key and reads its own data through a fresh context.
 * The order mails share one template that shows a message picked for the mail, the order number, a
 * table of the items and the total. All mails go through one Send helper, which skips blank
 * addresses and adds the system name to the front of the subject.
 */
using BrabeTia.Context;
using BrabeTia.Models.Orders;
using BrabeTia.Models.Parameters;
using BrabeTia.Service.Commons;
using BrabeTia.Service.Core;
using BrabeTia.Service.Orders.InterFaces;
using Microsoft.EntityFrameworkCore;

namespace BrabeTia.Service.Orders
{
    /// <summary>
    /// The mails about orders, contact replies and voucher cash-outs. Hangfire runs them, so each
    /// reads what it needs from the database itself.
    /// </summary>
    public class OrderInfoService(IDbContextFactory<BrabeTiaContext> dbContextFactory, MailService mailService, SettingService settingService) : IOrderInfoService
    {
        /// <summary>
        /// A blank address sends nothing and raises no error, so a job finishes quietly for buyers
        /// without an e-mail.
        /// </summary>
        void Send(string to, string subject, string html)
        {
            if (string.IsNullOrWhiteSpace(to))
                return;
            mailService.SendMail(new ViewEmailParameter
            {
                Tos = { to },
                Subject = settingService.GetSetting().systemname + " " + subject,
                HtmlContent = html,
            });
        }

        /// <summary>
        /// The caller's delegate gives the message line from the loaded order, and the items and
        /// total are added around it. A missing order sends nothing.
        /// </summary>
        void SendOrderMail(int orderMasterKey, string subject, Func<OrderMaster, string> message)
        {
            using var context = dbContextFactory.CreateDbContext();
            var order = context.OrderMaster.AsNoTracking().FirstOrDefault(e => e.OrderMasterKey == orderMasterKey);
            if (order == null)
                return;
            var details = context.OrderDetail.AsNoTracking().Where(e => e.OrderMasterId == order.OrderMasterId).ToList();
            // Each item line shows its quantity and total with group separators and no decimals.
            var lines = string.Concat(details.Select(e => $"<tr><td>{e.ProductName}</td><td>{e.Qty:N0}</td><td>{e.Total:N0}</td></tr>"));
            Send(order.EMail, subject + " " + order.OrderNo,
                $"<p>親愛的 {order.Contactor} 您好：</p><p>{message(order)}</p><p>訂單編號：{order.OrderNo}</p>"
                + $"<table><tr><th>商品</th><th>數量</th><th>小計</th></tr>{lines}</table><p>訂單金額：{order.FTotal:N0}</p>");
        }

        public void SendOrderPayInfo(int orderMasterKey)
            => SendOrderMail(orderMasterKey, "付款完成通知", e => "我們已收到您的付款，將盡快為您出貨。");

        /// <summary>
        /// The logistics number is added only when the order has one.
        /// </summary>
        public void SendOrderOutStockInfo(int orderMasterKey)
            => SendOrderMail(orderMasterKey, "出貨通知", e => "您的訂單已出貨。" + (string.IsNullOrEmpty(e.AllPayLogisticsID) ? "" : $"物流編號：{e.AllPayLogisticsID}"));

        public void SendCancelApply(int orderMasterKey)
            => SendOrderMail(orderMasterKey, "訂單取消通知", e => "您的訂單已取消。");

        /// <summary>
        /// The message is the staff reply stored on the order, and it is put into the HTML as it
        /// stands.
        /// </summary>
        public void SendBackApplyReply1(int orderMasterKey)
            => SendOrderMail(orderMasterKey, "退貨申請回覆", e => e.ReplyContent1);

        public void SendBackApplyReply2(int orderMasterKey)
            => SendOrderMail(orderMasterKey, "退貨結果回覆", e => e.ReplyContent2);

        /// <summary>
        /// The staff reply comes first, followed by the visitor's original message, and both are
        /// inserted as HTML.
        /// </summary>
        public void SendContactMail(int qAndARecordKey)
        {
            using var context = dbContextFactory.CreateDbContext();
            var record = context.QAndARecord.AsNoTracking().FirstOrDefault(e => e.QAndARecordKey == qAndARecordKey);
            if (record != null)
                Send(record.Email, "聯絡我們回覆：" + record.QATitle,
                    $"<p>親愛的 {record.ContactorName} 您好：</p>{record.ReplayQAContent}<hr><p>您的來信：</p>{record.QAContent}");
        }

        /// <summary>
        /// The member is looked up only when the application exists, so a missing application sends
        /// nothing.
        /// </summary>
        public void SendGitVocherApplyMail(int giftVoucherApplyMasterKey)
        {
            using var context = dbContextFactory.CreateDbContext();
            var apply = context.GiftVoucherApplyMaster.AsNoTracking().FirstOrDefault(e => e.GiftVoucherApplyMasterKey == giftVoucherApplyMasterKey);
            var member = apply == null ? null : context.NumberInfo.AsNoTracking().FirstOrDefault(e => e.NumberInfoKey == apply.MemberKey);
            // The mail gives the amount, the bank details, the confirmation code and the deadline
            // for confirming, shown to the minute.
            if (member != null)
                Send(member.Email, "購物金轉現申請",
                    $"<p>親愛的 {member.Name} 您好：</p><p>已收到您的購物金轉現申請，金額 {apply.ApplyGiftVoucherApply:N0} 元，轉入 {apply.BankName}({apply.BankNo}) {apply.AccountNo}。</p>"
                    + $"<p>確認碼：{apply.CAPTCHA}，請於 {apply.CAPTCHALimitedDateTime:yyyy/MM/dd HH:mm} 前完成確認。</p>");
        }
    }
}
