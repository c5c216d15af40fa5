
namespace BrabeTia.Service.WebSites
{
    public class LineMessageService
    {
        public void SendMessage(string message) => throw new NotImplementedException();
    }
}
