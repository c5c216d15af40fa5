/*
 * A file attached to an e-paper template by EpaperTemplateKey, kept with its bytes, name, type and
 * extension; RealyPath starts as "/uploads/".
 */
namespace BrabeTia.Models.EPaper
{
    public class EPaperTemplateAtt
    {
        public string ContentType { get; set; }
        public int EPaperTemplateAttKey { get; set; }
        public int EpaperTemplateKey { get; set; }
        public string Extenstion { get; set; }
        public byte[] FileContent { get; set; }
        public string FileName { get; set; }
        public string RealyPath { get; set; } = "/uploads/";
    }
}
