/*
 * HTML description of a production area, referenced both by key and by id, with last-update
 * stamps.
 */
namespace BrabeTia.Models.ProductionArea
{
    public class ProductionAreaDesc
    {
        public int ProductionAreaDescKey { get; set; }
        public string HtmlContent { get; set; }
        public Guid LastUpdateBy { get; set; }
        public DateTime LastUpdateTime { get; set; }
        public Guid ProductionAreaId { get; set; }
        public int ProductionAreaKey { get; set; }
    
        public Guid ProductionAreaDescId { get; set; }
    }
}
