/*
 * A named, sortable group of investor entries for one locale; Investors rows refer to it through
 * InvestorsClassKey.
 */
namespace BrabeTia.Models.WebSites
{
    public class InvestorsClass
    {
        public DateTime? CreatedTime { get; set; }
        public Guid InvestorsClassId { get; set; }
        public int InvestorsClassKey { get; set; }
        public string InvestorsClassName { get; set; }
        public DateTime? LastUpdatedTime { get; set; }
    
        public int LCID { get; set; }
    
        public int SortBy { get; set; }
    }
}
