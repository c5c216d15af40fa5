namespace BrabeTia.Common
{
    /// <summary>
    /// Site-wide keys and switches.
    /// </summary>
    public static class Constants
    {
        /// <summary>
        /// Whether the public web site is on; AddPublicService turns it on.
        /// </summary>
        public static bool WebEnable { get; set; }

        public static bool EnableShopCart { get; set; } = true;

        /// <summary>
        /// The reCAPTCHA secret, read from the settings at start.
        /// </summary>
        public static string googleprivatekey { get; set; } = "";

        /// <summary>
        /// Largest upload the admin pages accept, 4 MB.
        /// </summary>
        public const long MaxUploadSize = 4 * 1024 * 1024;

        /// <summary>
        /// Folder under an entity's RealyPath where uploaded files go, in images/, others/, medias/ ...
        /// </summary>
        public const string OtherPath = "files/";

        public static readonly Guid 預設Banner樣板 = new("00000000-0000-0000-0000-000000000101");
        public static readonly Guid 預設BODY樣板 = new("00000000-0000-0000-0000-000000000102");
        public static readonly Guid 預設頁首ID = new("00000000-0000-0000-0000-000000000103");
        public static readonly Guid 預設頁腳ID = new("00000000-0000-0000-0000-000000000104");
        public static readonly Guid 預設首頁ID = new("00000000-0000-0000-0000-000000000105");
        public static readonly Guid 產品工具樣板 = new("00000000-0000-0000-0000-000000000106");
        public static readonly Guid 消息工具樣板 = new("00000000-0000-0000-0000-000000000107");
        public static readonly Guid 預設最新消息分類 = new("00000000-0000-0000-0000-000000000108");
        public static readonly Guid 預設主題報導分類 = new("00000000-0000-0000-0000-000000000109");
        public static readonly Guid 預設Menu樣板 = new("00000000-0000-0000-0000-000000000110");
        public static readonly Guid 預設產品分類 = new("00000000-0000-0000-0000-000000000111");
    }
}
