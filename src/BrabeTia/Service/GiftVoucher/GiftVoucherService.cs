
namespace BrabeTia.Service.GiftVoucher
{
    public class GiftVoucherService
    {
        public void BackGiftVoucher(Guid orderMasterId, int memberKey) => throw new NotImplementedException();
        public decimal GetGiftVoucherTotal(int memberKey) => throw new NotImplementedException();
        public void ReCountGiftVoucher(int memberKey) => throw new NotImplementedException();
        public void SendGiftVoucherEmail(Guid giftVoucherHistoryId, int memberKey, string reason) => throw new NotImplementedException();
    }
}
