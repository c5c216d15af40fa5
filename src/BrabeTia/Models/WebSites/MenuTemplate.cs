/*
 * Holds the start and end strings of a menu template under a key and a Guid.
 */
namespace BrabeTia.Models.WebSites
{
    public class MenuTemplate
    {
        public int MenuTemplateKey { get; set; }
        public Guid MenuTemplateId { get; set; }
    
        public string MenuEnd { get; set; }
        public string MenuStart { get; set; }
    }
}
