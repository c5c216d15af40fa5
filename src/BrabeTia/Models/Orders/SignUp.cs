/*
 * One sign-up for an activity session, keyed to ActivityKey and ActivitySettingKey, with contact
 * details and a status code.
 */
namespace BrabeTia.Models.Orders
{
    public class SignUp
    {
        public int ActivityKey { get; set; }
        public int ActivitySettingKey { get; set; }
        public string ContactName { get; set; }
        public DateTime? CreatedTime { get; set; }
        public string EMail { get; set; }
        public DateTime LastUpdateTime { get; set; }
        public string Phone { get; set; }
        public int SignUpKey { get; set; }
        public int StatusCode { get; set; }
    }
}
