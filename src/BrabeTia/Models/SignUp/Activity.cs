/*
 * An activity offered in one language (LCID) in a production area, with names, descriptions, a
 * price interval and a load path. ActivityCharges and Images are kept out of the database mapping
 * and have no initializer, so they are null until filled.
 */
using System.ComponentModel.DataAnnotations.Schema;

namespace BrabeTia.Models.SignUp
{
    public class Activity
    {
        [NotMapped]
        public List<ActivityCharge> ActivityCharges { get; set; }
        public string ActivityDescription { get; set; }
        public Guid ActivityId { get; set; }
        public int ActivityKey { get; set; }
        public string ActivityLocationDescription { get; set; }
        public string ActivityName { get; set; }
        public string ActivityNo { get; set; }
        public string ActivityPriceDescription { get; set; }
        public string ActivityShortDescription { get; set; }
        [NotMapped]
        public List<WebSites.ResourceImagesFiles> Images { get; set; }
        public string LoadPath { get; set; }
        public string PriceInterval { get; set; }
    
        public int ProductionAreaKey { get; set; }
    
        public int LCID { get; set; }
    }
}
