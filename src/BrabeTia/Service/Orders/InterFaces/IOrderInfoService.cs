namespace BrabeTia.Service.Orders.InterFaces
{
    /// <summary>
    /// The mails about orders, contact replies and voucher cash-outs; run by Hangfire.
    /// </summary>
    public interface IOrderInfoService
    {
        void SendOrderPayInfo(int orderMasterKey);
        void SendOrderOutStockInfo(int orderMasterKey);
        void SendCancelApply(int orderMasterKey);
        void SendBackApplyReply1(int orderMasterKey);
        void SendBackApplyReply2(int orderMasterKey);
        void SendContactMail(int qAndARecordKey);
        void SendGitVocherApplyMail(int giftVoucherApplyMasterKey);
    }
}
