/*
 * Holds a click count for an item on a date stored as separate Year, Month and Day ints, with a
 * FormType code.
 */
namespace BrabeTia.Models.WebSites
{
    public class ClickedReacord
    {
        public int ClickedReacordKey { get; set; }
        public int ClickTimes { get; set; }
        public int Day { get; set; }
        public int FormType { get; set; }
        public int ItemKey { get; set; }
        public int Month { get; set; }
        public int Year { get; set; }
    }
}
