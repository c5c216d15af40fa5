/*
 * Search input: a keyword and an optional start and end date.
 */
namespace BrabeTia.Models.ViewModel
{
    public class ViewSearchBar
    {
        public string KeyWord { get; set; }
        public DateTime? eDate { get; set; }
        public DateTime? sDate { get; set; }
    }
}
