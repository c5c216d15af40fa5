/*
 * Width and height pair used for the cropper's boundary and viewport.
 */
namespace BrabeTia.Models.ViewModel
{
    public class ViewCroppieSize
    {
        public int height { get; set; }
        public int width { get; set; }
    }
}
