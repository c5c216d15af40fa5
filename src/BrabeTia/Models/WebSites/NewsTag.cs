/*
 * A news tag in one locale with its name, description, content, image, breadcrumb settings, meta
 * and Open Graph fields, and keys for the header, footer and JsOnInit record it uses. News rows
 * refer to it through NewsTagId and NewsTagKey. ParaentId is nullable, so a tag can be stored
 * without one; ParaentName and PNewsTagName carry names alongside.
 */
namespace BrabeTia.Models.WebSites
{
    public class NewsTag
    {
        public string BreadcrumbsImg { get; set; }
        public int BreadcrumbsKey { get; set; }
        public string BreadcrumbsName { get; set; }
        public string ContentString { get; set; }
        public Guid CourseId { get; set; }
        public int DataType { get; set; }
        public string Description { get; set; }
        public int FooterKey { get; set; }
        public int HeaderKey { get; set; }
        public bool IsActive { get; set; }
        public int JsOnInitKey { get; set; }
        public int LCID { get; set; }
        public Guid LocalizationId { get; set; }
        public string NewsTagAlt { get; set; }
        public Guid NewsTagId { get; set; }
        public int NewsTagKey { get; set; }
        public string NewsTagMetaDesc { get; set; }
        public string NewsTagMetaKeyWord { get; set; }
        public string NewsTagMetaOGDesc { get; set; }
        public string NewsTagMetaOGTitle { get; set; }
        public string NewsTagMetaOGType { get; set; }
        public string NewsTagMetaOGUrl { get; set; }
        public string NewsTagMetaOGimage { get; set; }
        public string NewsTagMetaTitle { get; set; }
        public string NewsTagName { get; set; }
        public string PNewsTagName { get; set; }
        public Guid? ParaentId { get; set; }
        public string ParaentName { get; set; }
        /// <summary>
        /// Refers to the tag image both by Guid here and by key in ResourceImagesFilesKey.
        /// </summary>
        public Guid ResourceImagesFilesId { get; set; }
        public int ResourceImagesFilesKey { get; set; }
        public int SortBy { get; set; }
        public int TagType { get; set; }
    }
}
