/*
 * Calls LINE Pay's v3 payment API through the OutsideServices base address to confirm an order's
 * payment or refund a transaction. Both calls go through a single generic Post. Post signs each
 * request with HMAC-SHA256 using the channel secret and a fresh nonce, and parses the JSON reply
 * into the reply type given. Transport and parse errors become a reply of the same type, with
 * return code "9000" and the error text.
 */
using System.Security.Cryptography;
using System.Text;
using BrabeTia.Context;
using BrabeTia.Models.Core;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Newtonsoft.Json;

namespace BrabeTia.Service.Line
{
    /// <summary>
    /// LINE Pay's online API v3 (confirm a payment, refund it) at {OutsideServices}/linepay, signed
    /// with the channel of the settings LinePay:ChannelId and LinePay:ChannelSecret.
    /// </summary>
    public class LinePayService(IConfiguration configuration, IHttpClientFactory httpClientFactory, IDbContextFactory<BrabeTiaContext> dbContextFactory)
    {
        /// <summary>
        /// Looks up the order's LINE transaction id and confirms the order amount in TWD.
        /// </summary>
        public async Task<LinePayConfirmReturn> ConfirmPay(Guid orderMasterId)
        {
            using var context = dbContextFactory.CreateDbContext();
            var order = await context.OrderMaster.AsNoTracking().FirstOrDefaultAsync(e => e.OrderMasterId == orderMasterId);
            // An order that is missing, or has no transaction id, gets a failure reply made
            // locally, and no request is sent.
            if (string.IsNullOrEmpty(order?.LineTransactionId))
                return new LinePayConfirmReturn { returnCode = "1150", returnMessage = "查無 LINE Pay 交易" };
            // The cast to int drops the decimal part, so an FTotal of 1180.9 is sent as 1180.
            return await Post<LinePayConfirmReturn>($"/v3/payments/{order.LineTransactionId}/confirm", new { amount = (int)order.FTotal, currency = "TWD" });
        }

        /// <summary>
        /// The body is an empty JSON object, so the request names no amount.
        /// </summary>
        public Task<LinePayRefundReturn> SendRefund(string transactionId)
            => Post<LinePayRefundReturn>($"/v3/payments/{transactionId}/refund", new { });

        async Task<T> Post<T>(string path, object data) where T : new()
        {
            var body = JsonConvert.SerializeObject(data);
            var secret = configuration["LinePay:ChannelSecret"];
            var nonce = Guid.NewGuid().ToString();
            // The signature is Base64 of HMAC-SHA256, keyed by the secret, over the secret, path,
            // body and nonce joined in that order; the body signed here must be exactly the body
            // sent.
            var signature = Convert.ToBase64String(HMACSHA256.HashData(Encoding.UTF8.GetBytes(secret), Encoding.UTF8.GetBytes(secret + path + body + nonce)));
            // The path is appended after OutsideServices plus "/linepay", so the same path string
            // is used for both the URL and the signature.
            var request = new HttpRequestMessage(HttpMethod.Post, configuration["OutsideServices"] + "/linepay" + path)
            {
                Content = new StringContent(body, Encoding.UTF8, "application/json"),
            };
            request.Headers.Add("X-LINE-ChannelId", configuration["LinePay:ChannelId"]);
            request.Headers.Add("X-LINE-Authorization-Nonce", nonce);
            request.Headers.Add("X-LINE-Authorization", signature);
            try
            {
                using var response = await httpClientFactory.CreateClient().SendAsync(request);
                // An empty or null reply becomes a default T instead of null.
                return JsonConvert.DeserializeObject<T>(await response.Content.ReadAsStringAsync()) ?? new T();
            }
            catch (Exception ex) when (ex is HttpRequestException or JsonException)
            {
                Serilog.Log.Error(ex, "LINE Pay {Path}", path);
                // The error is sent through JSON so that it fills T's returnCode and returnMessage
                // fields without T needing a constructor for them.
                return JsonConvert.DeserializeObject<T>(JsonConvert.SerializeObject(new { returnCode = "9000", returnMessage = ex.Message }));
            }
        }
    }
}
