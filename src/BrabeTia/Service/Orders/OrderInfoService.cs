using BrabeTia.Service.Orders.InterFaces;

namespace BrabeTia.Service.Orders
{
    public class OrderInfoService : IOrderInfoService
    {
        public void SendOrderPayInfo(int orderMasterKey) => throw new NotImplementedException();
        public void SendOrderOutStockInfo(int orderMasterKey) => throw new NotImplementedException();
        public void SendCancelApply(int orderMasterKey) => throw new NotImplementedException();
        public void SendBackApplyReply1(int orderMasterKey) => throw new NotImplementedException();
        public void SendBackApplyReply2(int orderMasterKey) => throw new NotImplementedException();
        public void SendContactMail(int qAndARecordKey) => throw new NotImplementedException();
        public void SendGitVocherApplyMail(int giftVoucherApplyMasterKey) => throw new NotImplementedException();
    }
}
