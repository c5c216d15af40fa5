/*
 * Attaches a tag name to one news item by NewsKey.
 */
namespace BrabeTia.Models.WebSites
{
    public class NewsDataTag
    {
        public int NewsDataTagKey { get; set; }
        public string NewsDataTagName { get; set; }
        public int NewsKey { get; set; }
    
        public string TagName { get; set; }
    }
}
