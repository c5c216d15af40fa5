/*
 * Cropper settings: boundary and viewport sizes, both created empty, and a FromType code.
 */
namespace BrabeTia.Models.ViewModel
{
    public class ViewCroppie
    {
        public ViewCroppieSize boundary { get; set; } = new();
        public ViewCroppieSize viewport { get; set; } = new();
        public int FromType { get; set; }
    }
}
