/*
 * Sign-up settings: a BackUse switch and a PagePerCount number.
 */
namespace BrabeTia.Models.Core
{
    public class SignUpSetting
    {
        public bool BackUse { get; set; }
        public int PagePerCount { get; set; }
    }
}
