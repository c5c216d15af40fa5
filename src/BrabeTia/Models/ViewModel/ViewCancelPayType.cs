/*
 * Result of a pay type cancel: a status flag and message.
 */
namespace BrabeTia.Models.ViewModel
{
    public class ViewCancelPayType
    {
        public string msg { get; set; }
        public bool status { get; set; }
    }
}
