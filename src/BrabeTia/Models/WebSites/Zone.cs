/*
 * A named zone in a city, linked by CityKey, with a zip code, a sort position and an IsOutlying
 * flag.
 */
namespace BrabeTia.Models.WebSites
{
    public class Zone
    {
        public int ZoneKey { get; set; }
        public string ZoneName { get; set; }
    
        public int CityKey { get; set; }
        public bool IsOutlying { get; set; }
        public int SortBy { get; set; }
        public string Zip { get; set; }
    }
}
