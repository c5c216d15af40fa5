/*
 * One breadcrumb step: the text shown and its link.
 */
namespace BrabeTia.Models.ViewModel
{
    public class ViewBreadcrumb
    {
        public string Name { get; set; }
        public string Url { get; set; }
    }
}
