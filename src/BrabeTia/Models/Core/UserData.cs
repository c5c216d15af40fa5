/*
 * Per-user icon file name; UserDataKey is its database-numbered key.
 */
namespace BrabeTia.Models.Core
{
    public class UserData
    {
        public int UserDataKey { get; set; }
        public Guid UserId { get; set; }
    
        public string UserIconFileName { get; set; }
    }
}
