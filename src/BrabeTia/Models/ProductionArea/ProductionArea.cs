/*
 * Describes one production area in a language given by LCID, placed in a class both by key and by
 * id, with texts and a sort order.
 */
using System.ComponentModel.DataAnnotations.Schema;

namespace BrabeTia.Models.ProductionArea
{
    public class ProductionArea
    {
        public Guid CreatedBy { get; set; }
        public DateTime? CreatedTime { get; set; }
        public int LCID { get; set; }
        public DateTime? LastUpdateTime { get; set; }
        public int ProductionAreaClassKey { get; set; }
        public string ProductionAreaDescription { get; set; }
        public Guid ProductionAreaId { get; set; }
        public int ProductionAreaKey { get; set; }
        public string ProductionAreaLocationDescription { get; set; }
        public string ProductionAreaName { get; set; }
        public int SortBy { get; set; }
        /// <summary>
        /// productionAreaExtends is outside the database mapping and has no initializer, so it is
        /// null until filled; callers must check before looping over it.
        /// </summary>
        [NotMapped]
        public List<ProductionAreaExtend> productionAreaExtends { get; set; }
    
        public Guid ProductionAreaClassId { get; set; }
    }
}
