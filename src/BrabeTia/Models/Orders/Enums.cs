namespace BrabeTia.Models.Orders
{
    /// <summary>
    /// Promotion.CouponType values that checkout works out itself.
    /// </summary>
    public enum CouponType
    {
        Directly = 0,
        Tag = 1,
        Pair = 3,
        Buy2Recive1 = 4,
        Group = 6,
        SpecialMoney = 7,
        Infinite = 8,
    }

    /// <summary>
    /// PromotionPair.ZoneType: the A and B zones of a pair promotion.
    /// </summary>
    public static class zoneType
    {
        public const int Zone1 = 0;
        public const int Zone2 = 1;
    }

    public enum GiftVoucherType
    {
        Give = 0,
        ShopUse = 1,
    }

    public enum FileUploadType
    {
        ship = 1,
    }
}
