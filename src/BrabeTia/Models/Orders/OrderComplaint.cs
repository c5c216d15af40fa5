/*
 * A complaint filed against an order, holding its classification, an expectation text, a code and
 * audit stamps.
 */
namespace BrabeTia.Models.Orders
{
    public class OrderComplaint
    {
        public int OrderComplaintKey { get; set; }
        public string Classification { get; set; }
        public Guid CreatedBy { get; set; }
        public DateTime? CreatedTime { get; set; }
        public string Expectation { get; set; }
        public Guid LastUpdateBy { get; set; }
        public DateTime LastUpdateTime { get; set; }
        public string OrderComplaintCode { get; set; }
        public Guid? OrderMasterId { get; set; }
        /// <summary>
        /// Both OrderMasterId and OrderMasterNumber are kept; nothing here checks that they name
        /// the same order.
        /// </summary>
        public string OrderMasterNumber { get; set; }
    }
}
