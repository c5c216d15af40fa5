/*
 * A category of question-and-answer entries for one locale with a name, description, active flag,
 * sort position, meta and Open Graph fields and audit fields. QAndARecord rows refer to it by Guid
 * and key.
 */
namespace BrabeTia.Models.WebSites
{
    public class QAndARecordClass
    {
        public bool IsActive { get; set; }
        public Guid LastUpdatedBy { get; set; }
        public DateTime LastUpdatedTime { get; set; }
        public string QAndARecordClassDesc { get; set; }
        public Guid QAndARecordClassId { get; set; }
        public int QAndARecordClassKey { get; set; }
        public string QAndARecordClassMetaDesc { get; set; }
        public string QAndARecordClassMetaKeyWord { get; set; }
        public string QAndARecordClassMetaOGDesc { get; set; }
        public string QAndARecordClassMetaOGTitle { get; set; }
        public string QAndARecordClassMetaOGType { get; set; }
        public string QAndARecordClassMetaOGUrl { get; set; }
        public string QAndARecordClassMetaOGimage { get; set; }
        public string QAndARecordClassMetaTitle { get; set; }
        public string QAndARecordClassName { get; set; }
        /// <summary>
        /// Named SortedBy here, not SortBy as on the other entities.
        /// </summary>
        public int SortedBy { get; set; }
    
        public Guid CreatedBy { get; set; }
        public DateTime? CreatedTime { get; set; }
        public int LCID { get; set; }
    }
}
