namespace BrabeTia.Shares.Enums
{
    public static class EnumHelper
    {
        /// <summary>
        /// Back-office pages by the key of their Program row, for breadcrumbs.
        /// </summary>
        public enum Pages
        {
            GiftVoucherSetting = 85,
        }
    }
}
