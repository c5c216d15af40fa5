/*
 * Links an image file to an activity, by both ActivityKey and ActivityId, with a type, main flag
 * and sort order.
 */
namespace BrabeTia.Models.SignUp
{
    public class ActivityImage
    {
        public int ActivityImageKey { get; set; }
        public int ActivityKey { get; set; }
        public Guid ResourceImagesFilesId { get; set; }
    
        public Guid ActivityId { get; set; }
        public int ImageType { get; set; }
        public bool IsMain { get; set; }
    
        public int SortBy { get; set; }
    }
}
