/*
 * One string, MemberCenterOrderContent, for the member centre's order content.
 */
namespace BrabeTia.Models.Core
{
    public class MemberSetting
    {
        public string MemberCenterOrderContent { get; set; }
    }
}
