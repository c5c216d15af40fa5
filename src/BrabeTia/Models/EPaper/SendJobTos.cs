/*
 * One recipient row of a send job, tied to it by SendJobKey, with a planned time and an execution
 * record.
 */
namespace BrabeTia.Models.EPaper
{
    public class SendJobTos
    {
        public DateTime ArrangTime { get; set; }
        public Guid CustomerId { get; set; }
        public string CustomerName { get; set; }
        /// <summary>
        /// ExecTime stays null until set; nothing here keeps it in step with IsExec.
        /// </summary>
        public DateTime? ExecTime { get; set; }
        public bool IsExec { get; set; }
        public bool IsSch { get; set; }
        public int SendJobKey { get; set; }
        public Guid SendJobTosId { get; set; }
        public int SendJobTosKey { get; set; }
        public string ToEmail { get; set; }
    }
}
