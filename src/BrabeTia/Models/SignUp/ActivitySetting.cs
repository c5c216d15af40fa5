/*
 * One scheduled session of an activity, with a nullable start date, a name and number, a status
 * code and a limit count.
 */
namespace BrabeTia.Models.SignUp
{
    public class ActivitySetting
    {
        public DateTime? ActivitySDate { get; set; }
        public string ActivitySettingName { get; set; }
    
        public int ActivityKey { get; set; }
        public int ActivitySettingKey { get; set; }
        public int StatusCode { get; set; }
    
        public string ActivitySettingNo { get; set; }
        public int LimitCount { get; set; }
    }
}
