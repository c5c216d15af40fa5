/*
 * One entry of the media library, either a folder or a file, with names, content type, extension,
 * width and height, paths and audit stamps.
 */
namespace BrabeTia.Models.WebSites
{
    public class Folders
    {
        public string Alt { get; set; }
        public string ContentType { get; set; }
        public Guid CreatedBy { get; set; }
        public DateTime? CreatedTime { get; set; }
        public string Extenstion { get; set; }
        public string FileName { get; set; }
        public Guid FolderId { get; set; }
        public int FolderKey { get; set; }
        public string FolderName { get; set; }
        public string FolderType { get; set; }
        public int Height { get; set; }
        public Guid LastUpdatedBy { get; set; }
        public DateTime? LastUpdatedTime { get; set; }
        /// <summary>
        /// ListType 0 equals ListTypeEnum.Folders (MediaFolderType.folder) and 1 equals
        /// MediaFolderType.file.
        /// </summary>
        public int ListType { get; set; }
        public string LoadPath { get; set; }
        public int PFoldersKey { get; set; }
        public string RealPath { get; set; }
        public int Width { get; set; }
    }
}
