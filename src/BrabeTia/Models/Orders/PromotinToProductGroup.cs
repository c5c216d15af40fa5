/*
 * Links a promotion, by PromotionKey, to a product group identified by number and name, with an
 * active flag and audit stamps.
 */
namespace BrabeTia.Models.Orders
{
    public class PromotinToProductGroup
    {
        public Guid CreatedBy { get; set; }
        public DateTime? CreatedTime { get; set; }
        /// <summary>
        /// A false IsActive marks the link inactive while the row stays.
        /// </summary>
        public bool IsActive { get; set; }
        public Guid LastUpdateBy { get; set; }
        public DateTime LastUpdateTime { get; set; }
        public string ProductGroupName { get; set; }
        public string ProductGroupNo { get; set; }
        public int PromotinToProductGroupKey { get; set; }
        public int PromotionKey { get; set; }
    }
}
