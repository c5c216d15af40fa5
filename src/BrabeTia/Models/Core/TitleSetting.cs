/*
 * Three shopping cart titles, CartTitle1 to CartTitle3, held as strings.
 */
namespace BrabeTia.Models.Core
{
    public class TitleSetting
    {
        public string CartTitle1 { get; set; }
        public string CartTitle2 { get; set; }
        public string CartTitle3 { get; set; }
    }
}
