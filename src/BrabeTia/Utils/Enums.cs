/*
 * Enums for activity image types, order origins and sign-up statuses, with Chinese member names.
 */
namespace BrabeTia.Utils
{
    public enum ActivityImageTypeEnums
    {
        封面圖片 = 1,
    }

    public enum OrderFromTypeEnums
    {
        一般訂單 = 0,
        報名活動 = 1,
    }

    public enum SignUpStatusCodeEnums
    {
        報名取消 = -1,
        未付款 = 0,
        已報名 = 1,
    }
}
