/*
 * A footer per LCID with a description; its content sections point back by FooterKey or FooterId.
 */
namespace BrabeTia.Models.WebSites
{
    public class Footer
    {
        public string Desc { get; set; }
        public Guid FooterId { get; set; }
        public int FooterKey { get; set; }
    
        public int LCID { get; set; }
    }
}
