using BrabeTia.Models.Parameters;

namespace BrabeTia.Service.Commons
{
    public class MailService
    {
        public void SendMail(ViewEmailParameter parameter) => throw new NotImplementedException();
    }
}
