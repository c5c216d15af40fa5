/*
 * An uploaded image with the same file fields as ResourceFiles plus width, height, an image type
 * code and an IsMain flag. It is linked to a news item by NewsId and to a page by PageKey. News,
 * NewsTag and NewsImage rows refer to it by Guid or key.
 */
namespace BrabeTia.Models.WebSites
{
    public class ResourceImagesFiles
    {
        public string Alt { get; set; }
        public string ContentType { get; set; }
        public Guid CreatedBy { get; set; }
        public DateTime? CreatedTime { get; set; }
        public string Extenstion { get; set; }
        public byte[] FileContent { get; set; }
        public string FileName { get; set; }
        public int FolderKey { get; set; }
        public int Height { get; set; }
        public int ImageType { get; set; }
        public bool IsMain { get; set; }
        public Guid LastUpdatedBy { get; set; }
        public DateTime LastUpdatedTime { get; set; }
        public string LoadPath { get; set; }
        public Guid NewsId { get; set; }
        public int PageKey { get; set; }
        public string PureFileName { get; set; }
        public string PureLoadPath { get; set; }
        /// <summary>
        /// Defaults to "/uploads/" as in ResourceFiles.
        /// </summary>
        public string RealyPath { get; set; } = "/uploads/";
        public Guid ResourceImagesFilesId { get; set; }
        public int ResourceImagesFilesKey { get; set; }
        public string SavePath { get; set; }
        public string Title { get; set; }
        public int Width { get; set; }
    }
}
