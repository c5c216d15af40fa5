/*
 * Attaches one tag name to a production area through ProductionAreaKey.
 */
namespace BrabeTia.Models.ProductionArea
{
    public class ProductionAreaDataTag
    {
        public int ProductionAreaDataTagKey { get; set; }
        public int ProductionAreaKey { get; set; }
        public string ProductionAreaTagName { get; set; }
    }
}
