using BrabeTia.Models.ViewModel;

namespace BrabeTia.Service.ECPay
{
    public class InvoiceService
    {
        public ViewReturnModel OpenInvoiceService(int orderMasterKey) => throw new NotImplementedException();
        public ViewReturnModel SendInvoiceService(int orderMasterKey) => throw new NotImplementedException();
    }
}
