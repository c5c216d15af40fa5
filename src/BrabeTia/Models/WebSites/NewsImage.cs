/*
 * An image attached to a news item, linked by both NewsId and NewsKey and to its stored file by
 * ResourceImagesFilesId, with width, height, type code, alt text, title, load paths and sort
 * order.
 */
namespace BrabeTia.Models.WebSites
{
    public class NewsImage
    {
        public string Alt { get; set; }
        public string Extenstion { get; set; }
        public int Height { get; set; }
        public int ImageType { get; set; }
        public bool IsMain { get; set; }
        public string LoadPath { get; set; }
        public Guid NewsId { get; set; }
        public Guid NewsImageId { get; set; }
        public int NewsImageKey { get; set; }
        public int NewsKey { get; set; }
        public string PureFileName { get; set; }
        public string PureLoadPath { get; set; }
        public Guid ResourceImagesFilesId { get; set; }
        public int SortBy { get; set; }
        public string Title { get; set; }
        public int Width { get; set; }
    }
}
