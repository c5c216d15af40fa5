/*
 * Links an image file by id to a product group, flagging the main one.
 */
namespace BrabeTia.Models.Products
{
    public class ProductGroupImage
    {
        public int ProductGroupImageKey { get; set; }
        public Guid ResourceImagesFilesId { get; set; }
    
        public bool IsMain { get; set; }
        public Guid ProductGroupId { get; set; }
    }
}
