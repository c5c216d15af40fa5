/*
 * A page body template: start and end HTML for the body and for a sub-body, a description and an
 * active flag.
 */
namespace BrabeTia.Models.WebSites
{
    public class BodyTemplate
    {
        public string BodyTemplateDesc { get; set; }
        public string BodyTemplateHtmlEnd { get; set; }
        public string BodyTemplateHtmlStart { get; set; }
        public Guid BodyTemplateId { get; set; }
        public int BodyTemplateKey { get; set; }
        public bool IsActive { get; set; }
        public string SubBodyTemplateHtmlEnd { get; set; }
        public string SubBodyTemplateHtmlStart { get; set; }
    }
}
