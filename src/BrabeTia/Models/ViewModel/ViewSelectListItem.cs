/*
 * One option of a select list, text and value both strings.
 */
namespace BrabeTia.Models.ViewModel
{
    public class ViewSelectListItem
    {
        public string Text { get; set; }
        public string Value { get; set; }
    }
}
