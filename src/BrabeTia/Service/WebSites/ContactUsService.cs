using BrabeTia.Models.WebSites;
using BrabeTia.Service.WebSites.InterFaces;

namespace BrabeTia.Service.WebSites
{
    public class ContactUsService(LineMessageService lineMessageService) : IContactUsService
    {
        /// <summary>
        /// Tells the shop on LINE that a contact form came in, with who sent it and what it says.
        /// </summary>
        public void SendLineResultMessage(QAndARecord record)
            => lineMessageService.SendMessage($"聯絡我們通知\n主旨：{record.QATitle}\n姓名：{record.ContactorName} {record.SexTitle}\n電話：{record.ContactPhone}\nEmail：{record.Email}\n內容：{record.QAContent}");
    }
}
