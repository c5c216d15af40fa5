/*
 * Encrypt URL-encodes the text, encrypts its UTF-8 bytes with AES-CBC and PKCS7 padding, and
 * returns Base64. Decrypt reverses each step, so the same key and IV give the text back.
 */
using System.Security.Cryptography;
using System.Web;

namespace BrabeTia.Tools
{
    /// <summary>
    /// ECPay's e-invoice data encryption: URL-encoded JSON under AES-128-CBC, Base64 on the wire.
    /// </summary>
    public static class EncryptTool
    {
        static Aes Create(string key, string iv)
        {
            var aes = Aes.Create();
            // Key and IV are the UTF-8 bytes of the strings. The IV must come to 16 bytes and the
            // key to 16, 24 or 32 bytes, or the setter throws.
            aes.Key = Encoding.UTF8.GetBytes(key);
            aes.IV = Encoding.UTF8.GetBytes(iv);
            return aes;
        }

        public static string Encrypt(string key, string iv, string data)
        {
            using var aes = Create(key, iv);
            var plain = Encoding.UTF8.GetBytes(HttpUtility.UrlEncode(data));
            return Convert.ToBase64String(aes.EncryptCbc(plain, aes.IV));
        }

        public static string Decrypt(string key, string iv, string data)
        {
            using var aes = Create(key, iv);
            var plain = aes.DecryptCbc(Convert.FromBase64String(data), aes.IV);
            return HttpUtility.UrlDecode(Encoding.UTF8.GetString(plain));
        }
    }
}
