namespace BrabeTia.Models.ECPay.Logistics
{
    /// <summary>
    /// ECPay's logistics sub-types.
    /// </summary>
    public enum EnumLogisticsSubType
    {
        FAMIC2C,
        UNIMARTC2C,
        HILIFEC2C,
        TCAT,
        ECAN,
    }
}
