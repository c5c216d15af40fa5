/*
 * Image handling settings: a flag for opening Croppie, a maximum folder size and a list of
 * ViewCroppie entries.
 */
namespace BrabeTia.Models.WebSites
{
    public class ImageManage
    {
        public bool IsOpenCroppie { get; set; }
        public int MaxFolderSize { get; set; }
        public List<BrabeTia.Models.ViewModel.ViewCroppie> ViewCroppies { get; set; }
    }
}
