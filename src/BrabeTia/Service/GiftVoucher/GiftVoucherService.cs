using BrabeTia.Context;
using BrabeTia.Models.Orders;
using BrabeTia.Models.Parameters;
using BrabeTia.Models.WebSites;
using BrabeTia.Service.Commons;
using BrabeTia.Service.Core;
using Microsoft.EntityFrameworkCore;

namespace BrabeTia.Service.GiftVoucher
{
    /// <summary>
    /// A member's shop credit: the GiftVoucherHistory rows give credit (HistoryType Give, each
    /// valid from sDate to eDate) or record its use by an order (ShopUse, a negative amount).
    /// The recount spends each use on the gives valid on its day, the soonest to expire first,
    /// writes those debits, and keeps the unspent credit still valid today as the balance.
    /// </summary>
    public class GiftVoucherService(IDbContextFactory<BrabeTiaContext> dbContextFactory, MailService mailService, SettingService settingService)
    {
        /// <summary>
        /// Returns to the member the credit an order used (a cancelled order), by removing its use
        /// and the debits of it; memberKey 0 means whoever placed it. The caller recounts.
        /// </summary>
        public void BackGiftVoucher(Guid orderMasterId, int memberKey)
        {
            using var context = dbContextFactory.CreateDbContext();
            context.GiftVoucherHistory.RemoveRange(context.GiftVoucherHistory.Where(e => e.OrderMasterId == orderMasterId
                && e.HistoryType == (int)GiftVoucherType.ShopUse && (memberKey == 0 || e.MemberKey == memberKey)));
            context.GiftVoucherDebitHistory.RemoveRange(context.GiftVoucherDebitHistory.Where(e => e.OrderMasterId == orderMasterId
                && (memberKey == 0 || e.MemberKey == memberKey)));
            context.SaveChanges();
        }

        public decimal GetGiftVoucherTotal(int memberKey)
        {
            using var context = dbContextFactory.CreateDbContext();
            return context.GiftVoucher.Where(e => e.MemberKey == memberKey).Select(e => e.GiftVoucherAmount).FirstOrDefault() ?? 0;
        }

        public void ReCountGiftVoucher(int memberKey)
        {
            using var context = dbContextFactory.CreateDbContext();
            var now = DateTime.Now;
            var histories = context.GiftVoucherHistory.Where(e => e.MemberKey == memberKey).ToList();
            var gives = histories.Where(e => e.HistoryType != (int)GiftVoucherType.ShopUse && e.GiftVoucherAmount > 0)
                .OrderBy(e => e.eDate).ThenBy(e => e.sDate).ToList();
            var left = gives.ToDictionary(e => e.GiftVoucherHistoryId, e => e.GiftVoucherAmount);

            context.GiftVoucherDebitHistory.RemoveRange(context.GiftVoucherDebitHistory.Where(e => e.MemberKey == memberKey));
            foreach (var use in histories.Where(e => e.HistoryType == (int)GiftVoucherType.ShopUse).OrderBy(e => e.CreatedTime ?? e.sDate))
            {
                var day = use.CreatedTime ?? use.sDate;
                var need = -use.GiftVoucherAmount;
                foreach (var give in gives.Where(e => e.sDate <= day && day <= e.eDate && left[e.GiftVoucherHistoryId] > 0))
                {
                    if (need <= 0)
                        break;
                    var debit = Math.Min(need, left[give.GiftVoucherHistoryId]);
                    left[give.GiftVoucherHistoryId] -= debit;
                    need -= debit;
                    context.GiftVoucherDebitHistory.Add(new GiftVoucherDebitHistory
                    {
                        GiftVoucherDebitHistoryId = Guid.NewGuid(),
                        GiftVoucherHistoryId = give.GiftVoucherHistoryId,
                        GiftVoucherDebitAmount = debit,
                        DebitDate = day,
                        MemberKey = memberKey,
                        OrderMasterId = use.OrderMasterId,
                        CreatedTime = now,
                        LastUpdatedTime = now,
                    });
                }
            }
            foreach (var give in gives)
                give.IsActive = give.sDate <= now && now <= give.eDate;

            var balance = gives.Where(e => e.IsActive).Sum(e => left[e.GiftVoucherHistoryId]);
            var voucher = context.GiftVoucher.FirstOrDefault(e => e.MemberKey == memberKey);
            if (voucher == null)
                context.GiftVoucher.Add(new Models.WebSites.GiftVoucher { MemberKey = memberKey, GiftVoucherAmount = balance });
            else
                voucher.GiftVoucherAmount = balance;
            context.SaveChanges();
        }

        /// <summary>Tells the member of credit given to them, with its reason, term and the balance.</summary>
        public void SendGiftVoucherEmail(Guid giftVoucherHistoryId, int memberKey, string reason)
        {
            using var context = dbContextFactory.CreateDbContext();
            var history = context.GiftVoucherHistory.AsNoTracking().FirstOrDefault(e => e.GiftVoucherHistoryId == giftVoucherHistoryId);
            var member = context.NumberInfo.AsNoTracking().FirstOrDefault(e => e.NumberInfoKey == memberKey);
            if (history == null || member == null || string.IsNullOrWhiteSpace(member.Email))
                return;
            mailService.SendMail(new ViewEmailParameter
            {
                Tos = { member.Email },
                Subject = settingService.GetSetting().systemname + " 購物金發放通知",
                HtmlContent = $"<p>親愛的 {member.Name} 您好：</p><p>您獲得購物金 {history.GiftVoucherAmount:N0} 元。</p><p>發放緣由：{reason}</p>"
                    + $"<p>使用期限：{history.sDate:yyyy/MM/dd} ~ {history.eDate:yyyy/MM/dd}</p><p>目前購物金餘額：{GetGiftVoucherTotal(memberKey):N0} 元</p>",
            });
        }
    }
}
