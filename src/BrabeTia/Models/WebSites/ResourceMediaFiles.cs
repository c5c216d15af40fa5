/*
 * An uploaded media file with the same file fields as ResourceFiles, minus alt text and title.
 */
namespace BrabeTia.Models.WebSites
{
    public class ResourceMediaFiles
    {
        public string ContentType { get; set; }
        public Guid CreatedBy { get; set; }
        public DateTime? CreatedTime { get; set; }
        public string Extenstion { get; set; }
        public byte[] FileContent { get; set; }
        public string FileName { get; set; }
        public int FolderKey { get; set; }
        public Guid LastUpdatedBy { get; set; }
        public DateTime LastUpdatedTime { get; set; }
        public string LoadPath { get; set; }
        public string PureFileName { get; set; }
        public string PureLoadPath { get; set; }
        /// <summary>
        /// Defaults to "/uploads/" like the other resource file types.
        /// </summary>
        public string RealyPath { get; set; } = "/uploads/";
        public Guid ResourceMediaFilesId { get; set; }
        public int ResourceMediaFilesKey { get; set; }
        public string SavePath { get; set; }
    }
}
