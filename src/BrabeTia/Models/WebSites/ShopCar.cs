/*
 * A shopping cart line: one product detail with quantity, prices, a flat discount, size and
 * colour, shipping and cart types, an optional member and group, and audit fields. The product
 * detail lists, images, activity charges and SignUp objects are marked NotMapped, so Entity
 * Framework Core neither stores nor loads them and code fills them after loading. Total is stored,
 * while Total2 is computed on each read.
 */
using System.ComponentModel.DataAnnotations.Schema;

namespace BrabeTia.Models.WebSites
{
    public class ShopCar
    {
        /// <summary>
        /// Kept only in memory; it is null until code sets it, as with each NotMapped member below.
        /// </summary>
        [NotMapped]
        public List<BrabeTia.Models.SignUp.ActivityCharge> ActivityCharges { get; set; }
        public int ActivityKey { get; set; }
        public string Alt { get; set; }
        public int CartType { get; set; }
        public string CleanProductName { get; set; }
        public string ColorDesc { get; set; }
        public Guid CreatedBy { get; set; }
        public DateTime? CreatedTime { get; set; }
        /// <summary>
        /// A flat amount, not a percentage: Total2 subtracts it once per line, not once per unit.
        /// </summary>
        public int Discount { get; set; }
        [NotMapped]
        public List<ResourceImagesFiles> Images { get; set; }
        public Guid LastUpdatedBy { get; set; }
        public DateTime LastUpdatedTime { get; set; }
        public string LoadPath { get; set; }
        /// <summary>
        /// Nullable, so a cart line can exist with no member.
        /// </summary>
        public int? MemberId { get; set; }
        public int ProductDetailKey { get; set; }
        [NotMapped]
        public List<Products.ProductDetail> ProductDetails { get; set; }
        public string ProductExtName { get; set; }
        public Guid? ProductGroupId { get; set; }
        public int ProductKey { get; set; }
        public string ProductName { get; set; }
        public string ProductNo { get; set; }
        public string ProductSerNo { get; set; }
        public decimal Qty { get; set; }
        public int ShipType { get; set; }
        public Guid? ShopCarGroupId { get; set; }
        public int ShopCarKey { get; set; }
        [NotMapped]
        public BrabeTia.Models.Orders.SignUp SignUp { get; set; }
        [NotMapped]
        public List<BrabeTia.Models.Orders.SignUpDetail> SignUpDetails { get; set; }
        public string Size { get; set; }
        public decimal SpecialPrice { get; set; }
        public decimal StandardPrice { get; set; }
        [NotMapped]
        public List<Products.ProductDetail> SubProductDetails { get; set; }
        public string Title { get; set; }
        /// <summary>
        /// Stored value set by callers; Total2 computes from the current fields instead, so the two
        /// can differ.
        /// </summary>
        public decimal Total { get; set; }
        [NotMapped]
        public decimal Total2 => Qty * SpecialPrice - Discount;
        public decimal UnitPrice { get; set; }
    
        public string CSSColor { get; set; }
    
        public Guid? ProductClassId { get; set; }
    }
}
