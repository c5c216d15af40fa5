namespace BrabeTia.Models.FBPixel
{
    public class ViewContent
    {
        public List<object> content_ids { get; set; }
        public string content_type { get; set; }
    }
}
