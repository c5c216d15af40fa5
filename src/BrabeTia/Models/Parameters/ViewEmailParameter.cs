namespace BrabeTia.Models.Parameters
{
    public class ViewEmailParameter
    {
        public string HtmlContent { get; set; }
        public string Subject { get; set; }
        public List<object> Tos { get; set; }
    }
}
