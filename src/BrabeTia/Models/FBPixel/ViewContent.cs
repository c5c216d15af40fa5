/*
 * Pixel content event parameters; content_ids starts as an empty list rather than null.
 */
namespace BrabeTia.Models.FBPixel
{
    public class ViewContent
    {
        public List<string> content_ids { get; set; } = new();
        public string content_type { get; set; }
    }
}
