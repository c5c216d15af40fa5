/*
 * Identity user with an int key. SeedData sets CanLogin and a new UserInfoId, and for the member
 * account only, MemberId and MemberKey from a NumberInfo row.
 */
using Microsoft.AspNetCore.Identity;

namespace BrabeTia.Models.Core
{
    public class UserInfo : IdentityUser<int>
    {
        public bool CanLogin { get; set; }
        public Guid CompanyListId { get; set; }
        public string EmpName { get; set; }
        public int ExternalLoginType { get; set; }
        public string JobTitle { get; set; }
        public Guid? MemberId { get; set; }
        public int? MemberKey { get; set; }
        public string UserIconPath { get; set; }
        public Guid UserInfoId { get; set; }
        public string UserNo { get; set; }
    }
}
