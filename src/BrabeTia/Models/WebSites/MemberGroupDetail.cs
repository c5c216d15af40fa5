/*
 * Links one member by MemberKey to a MemberGroup by its Guid.
 */
namespace BrabeTia.Models.WebSites
{
    public class MemberGroupDetail
    {
        public int MemberGroupDetailKey { get; set; }
        public int MemberKey { get; set; }
    
        public Guid MemberGroupId { get; set; }
    }
}
