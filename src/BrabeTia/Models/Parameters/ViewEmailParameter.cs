namespace BrabeTia.Models.Parameters
{
    /// <summary>
    /// A mail to send: its recipients, subject and HTML body, and files to attach.
    /// </summary>
    public class ViewEmailParameter
    {
        public string HtmlContent { get; set; }
        public string Subject { get; set; }
        public List<string> Tos { get; set; } = new();
        public List<string> Attachments { get; set; } = new();
    }
}
