using BrabeTia.Models.Core;

namespace BrabeTia.Service.Line
{
    public class LinePayService
    {
        public Task<LinePayConfirmReturn> ConfirmPay(Guid orderMasterId) => throw new NotImplementedException();
        public Task<LinePayRefundReturn> SendRefund(string transactionId) => throw new NotImplementedException();
    }
}
