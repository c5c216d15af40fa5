/*
 * A product category per LCID, with an optional banner, a nullable ParaentId, HTML content, the
 * meta and Open Graph strings for its page, an active flag and a sort order.
 */
namespace BrabeTia.Models.Products
{
    public class ProductClass
    {
        public Guid? BannerId { get; set; }
        public int LCID { get; set; }
        /// <summary>
        /// ParaentId is nullable, so a class may be stored without one.
        /// </summary>
        public Guid? ParaentId { get; set; }
        public string ProductClassContentString { get; set; }
        public Guid ProductClassId { get; set; }
        public int ProductClassKey { get; set; }
        public string ProductClassMetaDesc { get; set; }
        public string ProductClassMetaKeyWord { get; set; }
        public string ProductClassMetaOGDesc { get; set; }
        public string ProductClassMetaOGTitle { get; set; }
        public string ProductClassMetaOGType { get; set; }
        public string ProductClassMetaOGUrl { get; set; }
        public string ProductClassMetaOGimage { get; set; }
        public string ProductClassName { get; set; }
        public string SectionTag { get; set; }
    
        public bool IsActive { get; set; }
    
        public int SortBy { get; set; }
    }
}
