/*
 * One order line: the product and its colour and size detail, quantity, prices, discount and a
 * stored Total, with a computed Total2 beside it. Total2 is kept out of the database mapping and
 * is worked out on every read from Qty, UnitPrice and Discount.
 */
using System.ComponentModel.DataAnnotations.Schema;

namespace BrabeTia.Models.Orders
{
    public class OrderDetail
    {
        public string Alt { get; set; }
        public string CSSColor { get; set; }
        public string CleanProductName { get; set; }
        public string ColorDesc { get; set; }
        public Guid CreatedBy { get; set; }
        public DateTime? CreatedTime { get; set; }
        public string DetailContent { get; set; }
        public decimal Discount { get; set; }
        public int FromType { get; set; }
        public bool IsGift { get; set; }
        public bool IsGrouped { get; set; }
        public Guid LastUpdateBy { get; set; }
        public DateTime LastUpdateTime { get; set; }
        public string LoadPath { get; set; }
        public Guid OrderDetailId { get; set; }
        public int OrderDetailKey { get; set; }
        public Guid? OrderMasterId { get; set; }
        public int ProductDetailKey { get; set; }
        public Guid ProductGroupId { get; set; }
        public Guid ProductId { get; set; }
        public int ProductKey { get; set; }
        public string ProductName { get; set; }
        /// <summary>
        /// Qty is decimal, so a fractional quantity passes straight into Total2.
        /// </summary>
        public decimal Qty { get; set; }
        public Guid? ShopCarGroupId { get; set; }
        public string Size { get; set; }
        public decimal StandardPrice { get; set; }
        public decimal Total { get; set; }
        /// <summary>
        /// Example: Qty 2, UnitPrice 150, Discount 30 gives 2 × 150 − 30 = 270; Discount is taken
        /// once per line, not per unit, and Total is not read here, so the two values can differ.
        /// </summary>
        [NotMapped]
        public decimal Total2 => Qty * UnitPrice - Discount;
        public string Unit { get; set; }
        public decimal UnitPrice { get; set; }
        public string WareHourseNo { get; set; }
    }
}
