/*
 * A question-and-answer entry in one locale: contact name, phone, email and SexTitle, a title and
 * content, three extra content fields, reply fields, type codes, IsActive and IsHeader flags, and
 * the class it belongs to, given by Guid, key and name, with audit fields.
 */
namespace BrabeTia.Models.WebSites
{
    public class QAndARecord
    {
        public string ContactPhone { get; set; }
        public string ContactorName { get; set; }
        public Guid CreatedBy { get; set; }
        public DateTime? CreatedTime { get; set; }
        public string Email { get; set; }
        public string ExtContent1 { get; set; }
        public string ExtContent2 { get; set; }
        public string ExtContent3 { get; set; }
        public bool IsActive { get; set; }
        public bool IsHeader { get; set; }
        public int LCID { get; set; }
        public Guid LastUpdatedBy { get; set; }
        public DateTime LastUpdatedTime { get; set; }
        /// <summary>
        /// MainQAndARecordKey and PQAndARecordKey hold keys of other QAndARecord entries.
        /// </summary>
        public int MainQAndARecordKey { get; set; }
        public int PQAndARecordKey { get; set; }
        public string QAContent { get; set; }
        public string QATitle { get; set; }
        public int QAType { get; set; }
        public Guid QAndARecordClassId { get; set; }
        public int QAndARecordClassKey { get; set; }
        public string QAndARecordClassName { get; set; }
        public Guid QAndARecordId { get; set; }
        public int QAndARecordKey { get; set; }
        public string ReplayName { get; set; }
        public string ReplayQAContent { get; set; }
        /// <summary>
        /// Nullable, so an entry can be stored with no ReplayTime.
        /// </summary>
        public DateTime? ReplayTime { get; set; }
        public int ReplyType { get; set; }
        public string SexTitle { get; set; }
    }
}
