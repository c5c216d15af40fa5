namespace BrabeTia.Models.Core
{
    /// <summary>
    /// One group of site settings (AppSetting, GiftVoucherSetting, ...) kept as JSON under its name.
    /// </summary>
    public class Setting
    {
        public string Name { get; set; }
        public string Json { get; set; }
    }
}
