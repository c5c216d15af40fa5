/*
 * Links a product to a class, both referenced by Guid.
 */
namespace BrabeTia.Models.Products
{
    public class ProductToClass
    {
        public int ProductToClassKey { get; set; }
        public Guid ProductClassId { get; set; }
        public Guid ProductId { get; set; }
    }
}
