namespace BrabeTia.Service.Payment
{
    /// <summary>
    /// How checkout continues after an order is placed.
    /// </summary>
    public enum PayType
    {
        CreditCard = 2,
        Transfer = 4,
        PayPal = 6,
    }
}
