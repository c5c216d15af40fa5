/*
 * One settings group read from its JSON; its nested properties take the shapes of the ECPay, FAQ,
 * product, header, member and title setting classes.
 */
namespace BrabeTia.Models.Core
{
    public class AppSetting
    {
        public ECPaySetting ECPaySetting { get; set; }
        /// <summary>
        /// Each entry is one FaqSetting, tagged with its own LCID.
        /// </summary>
        public List<FaqSetting> FaqSetting { get; set; }
        public ProductSetting ProductSetting { get; set; }
        public string domain { get; set; }
        public string systemname { get; set; }
    
        public int BannerType { get; set; }
        public HeaderSetting HeaderSetting { get; set; }
        public MemberSetting MemberSetting { get; set; }
        public bool OpenShipService { get; set; }
        public int RowsPerPage { get; set; }
        public string TinyMceCsses { get; set; }
        public TitleSetting TitleSetting { get; set; }
    }
}
