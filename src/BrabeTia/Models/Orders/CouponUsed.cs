/*
 * Records one use of a coupon number, with timestamps and an optional order link.
 */
namespace BrabeTia.Models.Orders
{
    public class CouponUsed
    {
        public int CouponUsedKey { get; set; }
        public string CouponNo { get; set; }
        public DateTime? CreatedTime { get; set; }
        public DateTime LastUpdateTime { get; set; }
        public int NumberInfoId { get; set; }
        /// <summary>
        /// OrderMasterId is nullable, so a use can be stored with no order linked.
        /// </summary>
        public Guid? OrderMasterId { get; set; }
    }
}
