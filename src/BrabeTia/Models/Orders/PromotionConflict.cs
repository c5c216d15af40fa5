/*
 * Marks that one promotion, PromotionKey, conflicts with another, ToPromotionKey, with an
 * exclusion type code and readable names.
 */
namespace BrabeTia.Models.Orders
{
    public class PromotionConflict
    {
        public string ExcludePromotionName { get; set; }
        public int ExcludeType { get; set; }
        public string ExcludeTypeName { get; set; }
        public int PromotionConflictKey { get; set; }
        public int PromotionKey { get; set; }
        public int ToPromotionKey { get; set; }
    }
}
