/*
 * Shipping settings: free-shipping amounts for freezing, low, normal and shop, each with a second
 * "2" amount, with FreeShipLevel beside them. It also holds eight numbered fees and start and end
 * dates for the freeze, low, normal and ship periods.
 */
namespace BrabeTia.Models.Core
{
    public class ShipSettings
    {
        public decimal FreeShipFreezing { get; set; }
        public decimal FreeShipFreezing2 { get; set; }
        public decimal FreeShipLevel { get; set; }
        public decimal FreeShipLow { get; set; }
        public decimal FreeShipLow2 { get; set; }
        public decimal FreeShipNormal { get; set; }
        public decimal FreeShipNormal2 { get; set; }
        public decimal FreeShipShop { get; set; }
        public decimal FreeShipShop2 { get; set; }
        /// <summary>
        /// The date pairs run from SDate to EDate for each period; both dates are required and are
        /// never null.
        /// </summary>
        public DateTime FreezeEDate { get; set; }
        public DateTime FreezeSDate { get; set; }
        public DateTime LowEDate { get; set; }
        public DateTime LowSDate { get; set; }
        public DateTime NormalEDate { get; set; }
        public DateTime NormalSDate { get; set; }
        public DateTime ShipEDate { get; set; }
        public decimal ShipMoney1 { get; set; }
        public decimal ShipMoney2 { get; set; }
        public decimal ShipMoney3 { get; set; }
        public decimal ShipMoney4 { get; set; }
        public decimal ShipMoney5 { get; set; }
        public decimal ShipMoney6 { get; set; }
        public decimal ShipMoney7 { get; set; }
        public decimal ShipMoney8 { get; set; }
        public DateTime ShipSDate { get; set; }
        /// <summary>
        /// Unlike the other dates, these are nullable, so an absent value stays null where a
        /// DateTime field would hold DateTime.MinValue.
        /// </summary>
        public DateTime? eDate { get; set; }
        public DateTime? sDate { get; set; }
    }
}
