/*
 * The stored numbers are fixed and skip 3, so each value must stay as it is.
 */
namespace BrabeTia.Models.Constant
{
    /// <summary>
    /// OrderMaster.PayType.
    /// </summary>
    public enum EnumPayType
    {
        CashOnDelivery = 1,
        CreditCard = 2,
        Transfer = 4,
        StorePay = 5,
        LinePay = 6,
    }
}
