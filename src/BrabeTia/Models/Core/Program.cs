namespace BrabeTia.Models.Core
{
    /// <summary>
    /// A back-office menu entry; ProgramKey is the key pages ask their breadcrumbs by.
    /// </summary>
    public class Program
    {
        public int ProgramKey { get; set; }
        public string Icon { get; set; }
        public bool IsActive { get; set; }
        public bool IsExpanded { get; set; }
        public bool IsMenu { get; set; }
        public int? PProgramId { get; set; }
        public string ProgramHeaderText { get; set; }
        public int ProgramId { get; set; }
        public string ProgramName { get; set; }
        public string ProgramUrl { get; set; }
        public int SortBy { get; set; }
    }
}
