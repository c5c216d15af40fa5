/*
 * A file import entry with a name, extension, import text, section type and sort position;
 * RealyPath defaults to "/uploads/" like the resource file types.
 */
namespace BrabeTia.Models.WebSites
{
    public class StaticImports
    {
        public string Extenstion { get; set; }
        public string FileName { get; set; }
        public string ImportStrings { get; set; }
        public string RealyPath { get; set; } = "/uploads/";
        public int SectionType { get; set; }
        public int SortBy { get; set; }
        public Guid StaticImportsId { get; set; }
        public int StaticImportsKey { get; set; }
    }
}
