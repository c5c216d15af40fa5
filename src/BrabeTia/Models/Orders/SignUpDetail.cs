/*
 * One person listed under a sign-up, tied by SignUpKey, with the chosen charge by
 * ActivityChargeKey and personal details.
 */
namespace BrabeTia.Models.Orders
{
    public class SignUpDetail
    {
        public int SignUpDetailKey { get; set; }
        public int ActivityChargeKey { get; set; }
        /// <summary>
        /// BirthDay is nullable and may be left empty.
        /// </summary>
        public DateTime? BirthDay { get; set; }
        public string ChargeTypeName { get; set; }
        public string SignUpName { get; set; }
        public string SignUpPid { get; set; }
    
        public int SignUpKey { get; set; }
    }
}
