/*
 * Header and default message text for a copy success notice.
 */
namespace BrabeTia.Models.ViewModel
{
    public class ViewCopySuccess
    {
        public string DefaultMessage { get; set; }
        public string Header { get; set; }
    }
}
