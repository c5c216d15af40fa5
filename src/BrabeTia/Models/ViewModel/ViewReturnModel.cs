/*
 * Generic outcome returned to callers: a success flag and a message.
 */
namespace BrabeTia.Models.ViewModel
{
    public class ViewReturnModel
    {
        public string Message { get; set; }
        public bool Result { get; set; }
    }
}
