// Stand-in for LINE Pay's online API v3, the calls the site makes: confirm a payment and refund
// it. It checks the channel and the request signature, and then always refuses: it holds no
// transaction records (no payment is ever requested from it), so every transaction is unknown.
using System.Security.Cryptography;
using System.Text;

public static class LinePay
{
    static readonly Dictionary<string, string> Channels = new() { ["1650000000"] = "local-linepay-secret" };

    public static void MapLinePay(this WebApplication app)
    {
        app.MapPost("/linepay/v3/payments/{transactionId}/{action}", async (string transactionId, string action, HttpRequest request) =>
        {
            var body = await new StreamReader(request.Body).ReadToEndAsync();
            var channel = request.Headers["X-LINE-ChannelId"].ToString();
            var nonce = request.Headers["X-LINE-Authorization-Nonce"].ToString();
            if (!Channels.TryGetValue(channel, out var secret) || string.IsNullOrEmpty(nonce))
                return Results.Json(new { returnCode = "1106", returnMessage = "Header information error." });
            var path = $"/v3/payments/{transactionId}/{action}";
            var signature = Convert.ToBase64String(HMACSHA256.HashData(Encoding.UTF8.GetBytes(secret), Encoding.UTF8.GetBytes(secret + path + body + nonce)));
            if (signature != request.Headers["X-LINE-Authorization"].ToString())
                return Results.Json(new { returnCode = "1106", returnMessage = "Header information error." });
            if (action != "confirm" && action != "refund")
                return Results.NotFound();
            return Results.Json(new { returnCode = "1150", returnMessage = "Transaction record not found." });
        });
    }
}
