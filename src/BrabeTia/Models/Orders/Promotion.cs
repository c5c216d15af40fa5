/*
 * Holds one promotion or coupon rule: its type, dates, discount and target settings, and three
 * child lists kept out of the database mapping. The conflict, exclude and pair lists all start
 * empty, so code can add to them or loop over them without a null check unless something sets them
 * to null. Child rows tie back by PromotionKey.
 */
using System.ComponentModel.DataAnnotations.Schema;

namespace BrabeTia.Models.Orders
{
    public class Promotion
    {
        public bool CountWithDiscountBefore { get; set; }
        public int CouponCount { get; set; }
        public string CouponLevel { get; set; }
        public string CouponNo { get; set; }
        public string CouponStartUp { get; set; }
        /// <summary>
        /// CouponType is a short while the CouponType enum is int-based, so comparing the two needs
        /// a cast; a stored 3, for example, is CouponType.Pair.
        /// </summary>
        public short CouponType { get; set; }
        public string CouponTypeName { get; set; }
        public Guid CreatedBy { get; set; }
        public DateTime? CreatedTime { get; set; }
        public decimal DisCountMoney { get; set; }
        public decimal DiscountNumber { get; set; }
        public int DiscountType { get; set; }
        /// <summary>
        /// SDate and EDate are both nullable, so a promotion may have an open start or end.
        /// </summary>
        public DateTime? EDate { get; set; }
        public int ExcludeType { get; set; }
        public int ExcuteSeq { get; set; }
        public bool IsCoupon { get; set; }
        public Guid LastUpdateBy { get; set; }
        public DateTime? LastUpdateTime { get; set; }
        public int LimitedCount { get; set; }
        public int LimitedTotalCount { get; set; }
        public Guid? ProductClassId { get; set; }
        public string ProductRecord { get; set; }
        public Guid? PromotionId { get; set; }
        public int PromotionKey { get; set; }
        public string PromotionName { get; set; }
        public string PromotionNo { get; set; }
        public DateTime? SDate { get; set; }
        public int ShowType { get; set; }
        public string StrProductClassId { get; set; }
        public int TargetNum { get; set; }
        public decimal TargetNumber { get; set; }
        public string TargetUrl { get; set; }
        [NotMapped]
        public List<PromotionConflict> promotionConflicts { get; set; } = new();
        [NotMapped]
        public List<PromotionExcludes> promotionExcludes { get; set; } = new();
        [NotMapped]
        public List<PromotionPair> promotionPairs { get; set; } = new();
    }
}
