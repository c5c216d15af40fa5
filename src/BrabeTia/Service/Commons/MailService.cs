/*
 * Writes outgoing mail as files instead of sending it to a server. It creates the pickup folder
 * under the content root if needed, builds the message from the parameter with the configured
 * sender, and has SmtpClient drop it into the folder.
 */
using System.Net.Mail;
using BrabeTia.Models.Parameters;
using Microsoft.Extensions.Configuration;

namespace BrabeTia.Service.Commons
{
    /// <summary>
    /// Sends mail through .NET's SmtpClient into the pickup folder named in the settings
    /// (Mail:PickupDirectory), one .eml file a mail.
    /// </summary>
    public class MailService(IConfiguration configuration, Microsoft.AspNetCore.Hosting.IWebHostEnvironment environment)
    {
        public void SendMail(ViewEmailParameter parameter)
        {
            // Path.Combine keeps a relative setting under the content root, while an absolute
            // setting replaces the root.
            var folder = Path.Combine(environment.ContentRootPath, configuration["Mail:PickupDirectory"]);
            Directory.CreateDirectory(folder);
            using var message = new MailMessage
            {
                From = new MailAddress(configuration["Mail:From"]),
                Subject = parameter.Subject,
                Body = parameter.HtmlContent,
                IsBodyHtml = true,
            };
            // Blank addresses are skipped.
            foreach (var to in parameter.Tos.Where(e => !string.IsNullOrWhiteSpace(e)))
                message.To.Add(to);
            // Attachment paths that do not exist are skipped without error.
            foreach (var file in parameter.Attachments.Where(File.Exists))
                message.Attachments.Add(new Attachment(file));
            using var client = new SmtpClient
            {
                DeliveryMethod = SmtpDeliveryMethod.SpecifiedPickupDirectory,
                PickupDirectoryLocation = folder,
            };
            client.Send(message);
        }
    }
}
