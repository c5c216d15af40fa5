namespace BrabeTia.Models.ViewModel
{
    public class ViewCroppie
    {
        public ViewCroppieSize boundary { get; set; }
        public ViewCroppieSize viewport { get; set; }
        public int FromType { get; set; }
    }
}
