/*
 * A named block of copy text with its own key.
 */
namespace BrabeTia.Models.WebSites
{
    public class CopyWriting
    {
        public int CopyWritingKey { get; set; }
    
        public string CopyWritingContent { get; set; }
    
        public string CopyWritingName { get; set; }
    }
}
