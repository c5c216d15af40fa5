/*
 * A city name with a key and sort order.
 */
namespace BrabeTia.Models.WebSites
{
    public class City
    {
        public int CityKey { get; set; }
        public string CityName { get; set; }
    
        public int SortBy { get; set; }
    }
}
