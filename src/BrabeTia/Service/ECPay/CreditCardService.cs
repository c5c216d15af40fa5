using BrabeTia.Models.Core;
using BrabeTia.Models.Orders;
using BrabeTia.Models.ViewModel;

namespace BrabeTia.Service.ECPay
{
    public class CreditCardService
    {
        public Task<ViewCancelPayType> CancelPay(int orderMasterKey) => throw new NotImplementedException();
        public Task SendOutStockEMail(OrderMaster order) => throw new NotImplementedException();
        public Task GenerateGiftVoucher(OrderMaster order) => throw new NotImplementedException();
        public Task<ViewReturnModel> CallBack(int orderMasterKey, UserInfo user, string reason) => throw new NotImplementedException();
    }
}
