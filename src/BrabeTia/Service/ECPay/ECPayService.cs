using Microsoft.AspNetCore.Http;

namespace BrabeTia.Service.ECPay
{
    public class ECPayService
    {
        public string BuildCheckMacValue(string hashKey, string hashIV, Dictionary<string, string> parameters, int encryptType) => throw new NotImplementedException();
        public bool CheckMacValue(HttpRequest request, string hashKey, string hashIV) => throw new NotImplementedException();
    }
}
