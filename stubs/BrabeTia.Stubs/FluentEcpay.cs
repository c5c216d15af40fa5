// Replaces FluentEcpay (not served): CheckMac.GetValue, ECPay's CheckMacValue of a set of
// parameters: sorted by name, wrapped in HashKey and HashIV, URL-encoded, lower-cased, hashed and
// written as upper-case hex.
using System.Security.Cryptography;
using System.Text;
using System.Web;

namespace FluentEcpay;

public enum EHashAlgorithm { MD5, SHA256 }

public static class CheckMac
{
    public static string GetValue(IDictionary<string, string> parameters, string hashKey, string hashIV,
        EHashAlgorithm algorithm = EHashAlgorithm.SHA256)
    {
        var query = string.Join("&", parameters.OrderBy(p => p.Key, StringComparer.OrdinalIgnoreCase)
            .Select(p => $"{p.Key}={p.Value}"));
        var raw = HttpUtility.UrlEncode($"HashKey={hashKey}&{query}&HashIV={hashIV}").ToLower();
        var bytes = Encoding.UTF8.GetBytes(raw);
        var hash = algorithm == EHashAlgorithm.MD5 ? MD5.HashData(bytes) : SHA256.HashData(bytes);
        return Convert.ToHexString(hash);
    }
}
