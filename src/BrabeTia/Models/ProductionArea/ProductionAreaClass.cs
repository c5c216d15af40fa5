/*
 * A class grouping production areas, per LCID, with an HTML body, a sort order and a
 * PProductionAreaClassKey beside its own key.
 */
namespace BrabeTia.Models.ProductionArea
{
    public class ProductionAreaClass
    {
        public DateTime? CreatedTime { get; set; }
        public string HtmlContent { get; set; }
        public DateTime? LastUpdateTime { get; set; }
        public int PProductionAreaClassKey { get; set; }
        public Guid ProductionAreaClassId { get; set; }
        public int ProductionAreaClassKey { get; set; }
        public string ProductionAreaClassName { get; set; }
    
        public int LCID { get; set; }
        public int SortBy { get; set; }
    }
}
