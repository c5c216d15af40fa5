/*
 * Holds only the success flag of a reCAPTCHA verify reply.
 */
namespace BrabeTia.Models.Googles
{
    public class GoogleReCAPTCHAValidate
    {
        public bool success { get; set; }
    }
}
