/*
 * Five free-text content strings, from the activity text to the forget text, kept together in one
 * settings shape.
 */
namespace BrabeTia.Models.Core
{
    public class ContentSettings
    {
        public string ActivityContent { get; set; }
        public string BackResult { get; set; }
        public string CancelOrderContent { get; set; }
        public string FinishOrderContent { get; set; }
        public string ForgetContent { get; set; }
    }
}
