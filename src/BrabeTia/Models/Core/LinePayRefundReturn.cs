/*
 * LINE Pay refund reply, with the same two fields as the confirm reply.
 */
namespace BrabeTia.Models.Core
{
    public class LinePayRefundReturn
    {
        public string returnCode { get; set; }
    
        public string returnMessage { get; set; }
    }
}
