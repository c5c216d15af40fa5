/*
 * One exclusion entry of a promotion, matched by PromotionKey, naming an excluded item by number
 * and name, with an active flag and audit stamps.
 */
namespace BrabeTia.Models.Orders
{
    public class PromotionExcludes
    {
        public Guid CreatedBy { get; set; }
        public DateTime? CreatedTime { get; set; }
        public string ExcludeName { get; set; }
        public string ExcludeNo { get; set; }
        public bool IsActive { get; set; }
        public Guid LastUpdateBy { get; set; }
        public DateTime LastUpdateTime { get; set; }
        public int PromotionExcludesKey { get; set; }
        public int PromotionKey { get; set; }
    }
}
