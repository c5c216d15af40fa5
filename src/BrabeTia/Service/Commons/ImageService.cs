
namespace BrabeTia.Service.Commons
{
    public class ImageService
    {
        public void MakeThumbnail(string sourceFolder, string fileName, float scale, string targetFolder, string targetName) => throw new NotImplementedException();
    }
}
