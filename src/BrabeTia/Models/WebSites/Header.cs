/*
 * A header entry with a description, tied to a locale by LCID.
 */
namespace BrabeTia.Models.WebSites
{
    public class Header
    {
        public string Desc { get; set; }
        public Guid HeaderId { get; set; }
        public int HeaderKey { get; set; }
    
        public int LCID { get; set; }
    }
}
