/*
 * Contact page title, keywords and meta description, plus the result and error HTML with their
 * CSS.
 */
namespace BrabeTia.Models.Core
{
    public class ContactUsSetting
    {
        public string ErrorResultHtmlContent { get; set; }
        public string ErrorResultHtmlContentCss { get; set; }
        public string KeyWord { get; set; }
        public string MetaDesc { get; set; }
        public string ResultHtmlContent { get; set; }
        public string ResultHtmlContentCss { get; set; }
        public string Title { get; set; }
    
        /// <summary>
        /// The locale identifier of the language these texts are for.
        /// </summary>
        public int LCID { get; set; }
    }
}
