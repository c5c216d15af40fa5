/*
 * Parameters of a Pixel purchase event; the lowercase names serialize unchanged.
 */
namespace BrabeTia.Models.FBPixel
{
    public class Purchase
    {
        public string content_category { get; set; }
        public string currency { get; set; }
        public float value { get; set; }
    }
}
