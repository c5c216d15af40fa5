/*
 * A named member group; MemberGroupDetail rows refer to it by MemberGroupId, not by its int key.
 */
namespace BrabeTia.Models.WebSites
{
    public class MemberGroup
    {
        public int MemberGroupKey { get; set; }
        public Guid MemberGroupId { get; set; }
    
        public string MemberGroupName { get; set; }
    }
}
