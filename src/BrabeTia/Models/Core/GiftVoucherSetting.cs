/*
 * Gift voucher settings: a birthday voucher switch and amount, a registration amount, a day count,
 * a discount type number, a maximum discount and BackUse.
 */
namespace BrabeTia.Models.Core
{
    public class GiftVoucherSetting
    {
        public bool BackUse { get; set; }
        public decimal BirthDayVoucherAmount { get; set; }
        public bool BirthDayVoucherUse { get; set; }
        public int DiscountType { get; set; }
        public int GiftVoucherDay { get; set; }
        public decimal GiftVoucherForReg { get; set; }
        public decimal MaxDiscount { get; set; }
    }
}
