/*
 * Pairs a key with a mail address for e-paper orders.
 */
namespace BrabeTia.Models.EPaper
{
    public class OrderEpaper
    {
        public int OrderEpaperKey { get; set; }
        public string OrderMail { get; set; }
    }
}
