/*
 * Member profile data: names, phone and fax numbers, email, birth date, gender, an address split
 * into parts plus a complete form, group name, level, gift voucher balance and contact-preference
 * flags, with audit fields. ResetCAPTCHA, ResetDateTime and isReset carry reset data.
 */
namespace BrabeTia.Models.WebSites
{
    public class NumberInfo
    {
        public string AddrDetail { get; set; }
        public string Address { get; set; }
        public string Address2 { get; set; }
        /// <summary>
        /// Birth holds the date and BirthString a text form; each is set on its own, so code that
        /// changes one must set the other.
        /// </summary>
        public DateTime Birth { get; set; }
        public string BirthString { get; set; }
        public string Bouns { get; set; }
        public string City { get; set; }
        public string CompleteAddress { get; set; }
        public string County { get; set; }
        public Guid CreatedBy { get; set; }
        public DateTime? CreatedTime { get; set; }
        public string District { get; set; }
        public string Email { get; set; }
        public string Fax { get; set; }
        /// <summary>
        /// Nullable, so gender may be unset; GenderName holds a name for it that is set separately.
        /// </summary>
        public int? Gender { get; set; }
        public string GenderName { get; set; }
        /// <summary>
        /// Nullable, as in GiftVoucher.GiftVoucherAmount.
        /// </summary>
        public decimal? GiftVoucherAmount { get; set; }
        public bool IsEmail { get; set; }
        public bool IsEpaper { get; set; }
        public bool IsExpo { get; set; }
        public bool IsFb { get; set; }
        public bool IsSms { get; set; }
        public bool IsWechat { get; set; }
        public string MemberCode { get; set; }
        public string MemberGroupName { get; set; }
        public string MemberLevel { get; set; }
        public string Mobile { get; set; }
        public string Name { get; set; }
        public string Name2 { get; set; }
        public bool NewsLetter { get; set; }
        public Guid NumberInfoId { get; set; }
        public int NumberInfoKey { get; set; }
        public DateTime ResetDateTime { get; set; }
        public string Road { get; set; }
        public string Tel { get; set; }
        public string Tel2 { get; set; }
        public string ZipCode { get; set; }
        public string Zone { get; set; }
    
        public string ResetCAPTCHA { get; set; }
        public bool isReset { get; set; }
    }
}
