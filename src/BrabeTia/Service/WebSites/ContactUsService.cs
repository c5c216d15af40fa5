using BrabeTia.Models.WebSites;
using BrabeTia.Service.WebSites.InterFaces;

namespace BrabeTia.Service.WebSites
{
    public class ContactUsService : IContactUsService
    {
        public void SendLineResultMessage(QAndARecord record) => throw new NotImplementedException();
    }
}
