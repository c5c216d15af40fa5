/*
 * A named record with audit fields that News, NewsTag and PageContent rows refer to through
 * JsOnInitKey.
 */
namespace BrabeTia.Models.WebSites
{
    public class JsOnInit
    {
        public Guid CreatedBy { get; set; }
        public DateTime? CreatedTime { get; set; }
        public Guid JsOnInitId { get; set; }
        public string JsOnInitName { get; set; }
        public Guid LastUpdatedBy { get; set; }
        public DateTime LastUpdatedTime { get; set; }
    
        public int JsOnInitKey { get; set; }
    }
}
