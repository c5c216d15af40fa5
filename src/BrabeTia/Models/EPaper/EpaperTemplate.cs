/*
 * Holds one e-paper template: its ids, a display name and the HTML body it sends.
 */
namespace BrabeTia.Models.EPaper
{
    public class EpaperTemplate
    {
        public Guid EpaperTemplateId { get; set; }
        public int EpaperTemplateKey { get; set; }
        public string HtmlContent { get; set; }
        public string TemplateName { get; set; }
    }
}
