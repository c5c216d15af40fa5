
namespace BrabeTia.Service.EPaper
{
    public class EPaperService
    {
        public void ProcessEpaper(int sendJobKey) => throw new NotImplementedException();
    }
}
