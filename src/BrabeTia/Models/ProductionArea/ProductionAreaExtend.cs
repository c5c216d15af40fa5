/*
 * One file attached to a production area, with its path, plain file name and path, extension,
 * title, alt text and sort order.
 */
namespace BrabeTia.Models.ProductionArea
{
    public class ProductionAreaExtend
    {
        public string Alt { get; set; }
        public Guid CreatedBy { get; set; }
        public int ExntendType { get; set; }
        public string Extenstion { get; set; }
        public string LoadPath { get; set; }
        public Guid ProductionAreaExtendId { get; set; }
        public int ProductionAreaExtendKey { get; set; }
        public Guid ProductionAreaId { get; set; }
        public int ProductionAreaKey { get; set; }
        public string PureFileName { get; set; }
        public string PureLoadPath { get; set; }
        public int ResourceImagesFilesKey { get; set; }
        public int SortBy { get; set; }
        public string Title { get; set; }
    
        /// <summary>
        /// ResourceImagesFiles is an object reference beside ResourceImagesFilesKey; it stays null
        /// unless loaded or set.
        /// </summary>
        public BrabeTia.Models.WebSites.ResourceImagesFiles ResourceImagesFiles { get; set; }
    }
}
