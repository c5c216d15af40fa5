/*
 * Holds the header's two strings, AuthedRight and Right, as given.
 */
namespace BrabeTia.Models.Core
{
    public class HeaderSetting
    {
        public string AuthedRight { get; set; }
        public string Right { get; set; }
    }
}
