/*
 * Puts a product class into one zone of a pair promotion, referenced both by PromotionKey and by
 * the nullable PromotionId.
 */
namespace BrabeTia.Models.Orders
{
    public class PromotionPair
    {
        public Guid CreatedBy { get; set; }
        public DateTime? CreatedTime { get; set; }
        public Guid LastUpdateBy { get; set; }
        public DateTime LastUpdateTime { get; set; }
        public Guid? ProductClassId { get; set; }
        public string ProductClassName { get; set; }
        public Guid? PromotionId { get; set; }
        public int PromotionKey { get; set; }
        public Guid PromotionPairId { get; set; }
        public int PromotionPairKey { get; set; }
        /// <summary>
        /// ZoneType holds zoneType.Zone1 (0) or Zone2 (1); nothing here rejects other values.
        /// </summary>
        public int ZoneType { get; set; }
    }
}
