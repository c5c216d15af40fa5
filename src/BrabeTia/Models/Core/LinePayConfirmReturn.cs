/*
 * LINE Pay confirm reply; the lower-case names match the returnCode and returnMessage JSON fields.
 */
namespace BrabeTia.Models.Core
{
    public class LinePayConfirmReturn
    {
        public string returnCode { get; set; }
        public string returnMessage { get; set; }
    }
}
