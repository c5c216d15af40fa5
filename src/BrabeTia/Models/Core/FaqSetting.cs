/*
 * FAQ page title, description and keywords for the language whose locale identifier is LCID.
 */
namespace BrabeTia.Models.Core
{
    public class FaqSetting
    {
        public string FaqDesc { get; set; }
        public string FaqKeyWords { get; set; }
        public string FaqTitle { get; set; }
        public int LCID { get; set; }
    }
}
