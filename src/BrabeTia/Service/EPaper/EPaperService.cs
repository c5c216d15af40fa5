/*
 * Runs one mailing job: it loads the job and its template, then walks the recipients not yet sent
 * to, mailing each one the template HTML with its attachments. A member recipient on a job with a
 * credit amount also gets a Give credit row. Each recipient is marked sent and saved on its own,
 * so a rerun of the same job skips the ones already done. The job's status text ends up with the
 * total number sent.
 */
using BrabeTia.Context;
using BrabeTia.Models.Orders;
using BrabeTia.Models.Parameters;
using BrabeTia.Models.WebSites;
using BrabeTia.Service.Commons;
using BrabeTia.Service.Core;
using BrabeTia.Service.GiftVoucher;
using Microsoft.EntityFrameworkCore;

namespace BrabeTia.Service.EPaper
{
    /// <summary>
    /// Sends an e-paper job when Hangfire runs it at its time: the template's HTML with its
    /// attachments, one mail to each recipient not sent yet; a member recipient also gets the
    /// job's voucher amount as shop credit.
    /// </summary>
    public class EPaperService(IDbContextFactory<BrabeTiaContext> dbContextFactory, MailService mailService, SettingService settingService, GiftVoucherService giftVoucherService)
    {
        /// <summary>
        /// Returns quietly if the job or its template is missing, so a job that has since been
        /// removed does nothing.
        /// </summary>
        public void ProcessEpaper(int sendJobKey)
        {
            using var context = dbContextFactory.CreateDbContext();
            // The job is loaded with tracking so that its JobStatus change is saved at the end.
            var job = context.SendJob.FirstOrDefault(e => e.SendJobKey == sendJobKey);
            var template = job == null ? null : context.EpaperTemplate.AsNoTracking().FirstOrDefault(e => e.EpaperTemplateKey == job.EpaperTemplateKey);
            if (template == null)
                return;
            // Only the stored file paths are loaded, and the same list goes with every mail.
            var attachments = context.EPaperTemplateAtt.AsNoTracking().Where(e => e.EpaperTemplateKey == template.EpaperTemplateKey)
                .Select(e => e.RealyPath).ToList();
            var voucherSetting = settingService.GetGiftVoucherSetting();
            // The recipients are materialized first, because SaveChanges runs inside the loop;
            // rows already marked IsExec are left out.
            foreach (var to in context.SendJobTos.Where(e => e.SendJobKey == sendJobKey && !e.IsExec).ToList())
            {
                var now = DateTime.Now;
                // A blank address skips the mail, but the recipient is still marked sent below and
                // can still get credit.
                if (!string.IsNullOrWhiteSpace(to.ToEmail))
                    mailService.SendMail(new ViewEmailParameter { Tos = { to.ToEmail }, Subject = job.SendJobName, HtmlContent = template.HtmlContent, Attachments = attachments });
                // The member lookup happens only when the job grants credit and the recipient has
                // a customer id.
                var member = job.GiftVoucherAmount > 0 && to.CustomerId != Guid.Empty
                    ? context.NumberInfo.AsNoTracking().FirstOrDefault(e => e.NumberInfoId == to.CustomerId) : null;
                if (member != null)
                {
                    context.GiftVoucherHistory.Add(new GiftVoucherHistory
                    {
                        GiftVoucherHistoryId = Guid.NewGuid(),
                        MemberKey = member.NumberInfoKey,
                        GiftVoucherAmount = job.GiftVoucherAmount,
                        HistoryType = (int)GiftVoucherType.Give,
                        GiveReason = job.SendJobName,
                        GiftVoucherDay = voucherSetting.GiftVoucherDay,
                        IsActive = true,
                        sDate = now,
                        eDate = now.AddDays(voucherSetting.GiftVoucherDay).Date + new TimeSpan(23, 59, 59),
                        CreatedTime = now,
                        LastUpdatedTime = now,
                    });
                }
                // Marking the recipient and saving inside the loop records progress one recipient
                // at a time.
                to.IsExec = true;
                to.ExecTime = now;
                context.SaveChanges();
                // The recount runs after the save, so it includes the row just written.
                if (member != null)
                    giftVoucherService.ReCountGiftVoucher(member.NumberInfoKey);
            }
            // The count covers every sent recipient of the job, including those from earlier runs.
            job.JobStatus = $"已寄送 {context.SendJobTos.Count(e => e.SendJobKey == sendJobKey && e.IsExec)} 封";
            context.SaveChanges();
        }
    }
}
