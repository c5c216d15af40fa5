using System.ComponentModel;

namespace BrabeTia.Models.WebSites
{
    /// <summary>
    /// Where an uploaded image is used; each has its own cropper setting.
    /// </summary>
    public enum FromTypeNameEnum
    {
        [Description("一般")] General = 0,
        [Description("最新消息")] News = 3,
        [Description("主題文章")] Topic = 4,
        [Description("橫幅")] Banner = 5,
        [Description("投資人專區")] Investors = 6,
        [Description("產區")] ProductionArea = 8,
    }

    public enum ImageFromType
    {
        news = 3,
        topic = 4,
    }

    public enum NewsDataType
    {
        News = 0,
        Topic = 1,
    }

    public enum MediaFolderType
    {
        folder = 0,
        file = 1,
    }

    public static class ListTypeEnum
    {
        public const int Folders = (int)MediaFolderType.folder;
    }

    public enum ResourceImagesFilesSortType
    {
        Main = 1,
    }

    /// <summary>
    /// Breadcrumb keys of back-office pages that have no number of their own.
    /// </summary>
    public static class PageOption
    {
        public const int PageBanner = 63;
        public const int TopicTag = 68;
        public const int ResourceImagesFilesIndex = 66;
    }
}
