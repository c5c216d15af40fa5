using FluentEcpay;
using Microsoft.AspNetCore.Http;

namespace BrabeTia.Service.ECPay
{
    /// <summary>
    /// ECPay's CheckMacValue: the parameters sorted by name, between HashKey and HashIV,
    /// URL-encoded and lower-cased, then SHA256 (EncryptType 1, payments) or MD5 (logistics),
    /// in upper-case hex.
    /// </summary>
    public class ECPayService
    {
        public string BuildCheckMacValue(string hashKey, string hashIV, Dictionary<string, string> parameters, int encryptType)
            => CheckMac.GetValue(parameters.Where(e => e.Key != "CheckMacValue").ToDictionary(e => e.Key, e => e.Value), hashKey, hashIV,
                encryptType == 1 ? EHashAlgorithm.SHA256 : EHashAlgorithm.MD5);

        /// <summary>Whether a form ECPay posted carries the CheckMacValue of its other fields.</summary>
        public bool CheckMacValue(HttpRequest request, string hashKey, string hashIV)
        {
            if (!request.HasFormContentType)
                return false;
            var form = request.Form.ToDictionary(e => e.Key, e => e.Value.ToString());
            return form.TryGetValue("CheckMacValue", out var mac)
                && string.Equals(mac, BuildCheckMacValue(hashKey, hashIV, form, 1), StringComparison.OrdinalIgnoreCase);
        }
    }
}
