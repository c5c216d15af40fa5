// Stand-in for ECPay's payment services the site uses: the AIO checkout page the site's payment
// views post to (it always answers unpaid: a card trade fails, an ATM trade gets an account to pay
// into), the card refund API CreditDetail/DoAction, and the B2C e-invoice API (Issue,
// InvoiceNotify, Invalid). It keeps the trades and invoices in memory and checks CheckMacValue and
// the AES data with the keys of the merchants it knows (the ECPay test merchant of the seed).
// Only a test's own call to /ecpay/aio/pay makes it send a paid answer.
using System.Collections.Concurrent;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Web;

static class EcPayPayment
{
    record Trade(string MerchantID, string MerchantTradeNo, string TradeNo, int Amount, Dictionary<string, string> Form)
    {
        public bool Paid { get; set; }
        public bool Refunded { get; set; }
    }

    record Invoice(string RelateNumber, string InvoiceNo, DateTime InvoiceDate, string RandomNumber)
    {
        public bool Invalid { get; set; }
        public List<string> Notices { get; } = new();
    }

    static readonly Dictionary<string, (string Key, string IV)> PaymentKeys = new() { ["2000132"] = ("5294y06JbISpM5x9", "v77hoKGq4kWxNNIS") };
    static readonly Dictionary<string, (string Key, string IV)> InvoiceKeys = new() { ["2000132"] = ("ejCk326UnaZWKisg", "q9jcZX8Ib9LM8wYk") };
    static readonly ConcurrentDictionary<string, Trade> Trades = new();
    static readonly ConcurrentDictionary<string, Invoice> Invoices = new();
    static int invoiceCounter = 10000000;
    static readonly HttpClient Client = new();

    public static void MapEcPayPayment(this WebApplication app)
    {
        app.MapPost("/ecpay/aio", async (HttpRequest request) =>
        {
            var form = (await request.ReadFormAsync()).ToDictionary(e => e.Key, e => e.Value.ToString());
            // Beyond the CheckMacValue, no field is validated, and TotalAmount is just parsed.
            // ECPay's AIO also requires fields such as ItemName and TradeDesc.
            if (!Verified(form))
                return Results.BadRequest("CheckMacValue Error");
            // A repeated MerchantTradeNo reuses the first trade with its amount and form, whereas
            // ECPay refuses a trade number it has already seen.
            var trade = Trades.GetOrAdd(form["MerchantTradeNo"], no => new Trade(form["MerchantID"], no,
                DateTime.Now.ToString("yyMMddHHmmss") + Random.Shared.Next(100000, 999999), int.Parse(form.GetValueOrDefault("TotalAmount", "0")), form));
            var atm = form.GetValueOrDefault("ChoosePayment") == "ATM";
            var answer = Answer(trade, atm ? "2" : "10100058", atm ? "取號成功" : "交易未付款");
            if (atm)
            {
                // The bank code is always 812, and the account is 9103 plus the last ten digits of
                // the trade number. ECPay also posts the account to the shop's PaymentInfoURL,
                // which this stub never calls.
                answer["BankCode"] = "812";
                answer["vAccount"] = "9103" + trade.TradeNo[^10..];
                answer["ExpireDate"] = DateTime.Now.AddDays(int.Parse(form.GetValueOrDefault("ExpireDate", "3"))).ToString("yyyy/MM/dd");
                Sign(answer, trade.MerchantID);
            }
            var target = form.GetValueOrDefault(atm ? "ClientRedirectURL" : "OrderResultURL");
            var fields = string.Concat(answer.Select(e => $"<input type=\"hidden\" name=\"{WebUtility.HtmlEncode(e.Key)}\" value=\"{WebUtility.HtmlEncode(e.Value)}\">"));
            var html = $"<!DOCTYPE html><html><head><meta charset=\"utf-8\"><title>綠界科技 付款</title></head><body>"
                + $"<h1>訂單 {WebUtility.HtmlEncode(trade.MerchantTradeNo)}：{WebUtility.HtmlEncode(answer["RtnMsg"])}</h1><p>金額 {trade.Amount} 元</p>"
                + (string.IsNullOrEmpty(target)
                    ? $"<a href=\"{WebUtility.HtmlEncode(form.GetValueOrDefault("ClientBackURL"))}\">返回商店</a>"
                    : $"<form method=\"post\" action=\"{WebUtility.HtmlEncode(target)}\">{fields}<button type=\"submit\">返回商店</button></form><script>document.forms[0].submit();</script>")
                + "</body></html>";
            return Results.Content(html, "text/html; charset=utf-8");
        });

        // For tests only: pays a trade and posts the paid answer to the shop's ReturnURL.
        app.MapPost("/ecpay/aio/pay", async (HttpRequest request) =>
        {
            var form = await request.ReadFormAsync();
            if (!Trades.TryGetValue(form["MerchantTradeNo"].ToString(), out var trade))
                return Results.NotFound("查無此交易");
            trade.Paid = true;
            var answer = Answer(trade, "1", "交易成功");
            answer["gwsr"] = Random.Shared.Next(10000000, 99999999).ToString();
            Sign(answer, trade.MerchantID);
            using var reply = await Client.PostAsync(trade.Form["ReturnURL"], new FormUrlEncodedContent(answer));
            return Results.Text(await reply.Content.ReadAsStringAsync());
        });

        // Action is ignored, so every accepted call is a refund, and any later call on that trade
        // is refused. ECPay's DoAction acts on Action values such as C, R, E and N.
        app.MapPost("/CreditDetail/DoAction", async (HttpRequest request) =>
        {
            var form = (await request.ReadFormAsync()).ToDictionary(e => e.Key, e => e.Value.ToString());
            string rtnCode = "0", rtnMsg;
            if (!Verified(form))
                rtnMsg = "CheckMacValue Error";
            else if (!Trades.TryGetValue(form.GetValueOrDefault("MerchantTradeNo", ""), out var trade) || trade.TradeNo != form.GetValueOrDefault("TradeNo"))
                rtnMsg = "查無此交易";
            else if (!trade.Paid)
                rtnMsg = "交易未付款，無法退刷";
            else if (trade.Refunded)
                rtnMsg = "此交易已退刷";
            else if (!int.TryParse(form.GetValueOrDefault("TotalAmount"), out var amount) || amount <= 0 || amount > trade.Amount)
                rtnMsg = "退刷金額錯誤";
            else
            {
                trade.Refunded = true;
                (rtnCode, rtnMsg) = ("1", "成功");
            }
            var answer = $"MerchantID={form.GetValueOrDefault("MerchantID")}&MerchantTradeNo={form.GetValueOrDefault("MerchantTradeNo")}"
                + $"&TradeNo={form.GetValueOrDefault("TradeNo")}&RtnCode={rtnCode}&RtnMsg={HttpUtility.UrlEncode(rtnMsg)}";
            return Results.Text(answer);
        });

        app.MapPost("/B2CInvoice/{action}", async (string action, HttpRequest request) =>
        {
            var body = JsonNode.Parse(await new StreamReader(request.Body).ReadToEndAsync());
            var merchant = body?["MerchantID"]?.ToString() ?? "";
            if (!InvoiceKeys.TryGetValue(merchant, out var keys))
                return Results.Json(new { TransCode = 10000006, TransMsg = "廠商編號錯誤" });
            JsonNode data;
            try
            {
                using var aes = Aes(keys);
                var plain = aes.DecryptCbc(Convert.FromBase64String(body["Data"]?.ToString() ?? ""), aes.IV);
                data = JsonNode.Parse(HttpUtility.UrlDecode(Encoding.UTF8.GetString(plain)));
            }
            catch (Exception ex) when (ex is FormatException or CryptographicException or JsonException)
            {
                return Results.Json(new { TransCode = 999, TransMsg = "資料解密錯誤" });
            }
            var result = action switch
            {
                "Issue" => Issue(data),
                "InvoiceNotify" => Notify(data),
                "Invalid" => Void(data),
                _ => new JsonObject { ["RtnCode"] = 9000001, ["RtnMsg"] = "不支援的服務" },
            };
            using var encrypt = Aes(keys);
            var cipher = encrypt.EncryptCbc(Encoding.UTF8.GetBytes(HttpUtility.UrlEncode(result.ToJsonString())), encrypt.IV);
            return Results.Json(new { PlatformID = "", MerchantID = merchant, RpHeader = new { Timestamp = DateTimeOffset.UtcNow.ToUnixTimeSeconds() },
                TransCode = 1, TransMsg = "Success", Data = Convert.ToBase64String(cipher) });
        });
    }

    static JsonObject Issue(JsonNode data)
    {
        var relate = data["RelateNumber"]?.ToString();
        if (string.IsNullOrEmpty(relate) || Invoices.Values.Any(e => e.RelateNumber == relate))
            return new JsonObject { ["RtnCode"] = 5070453, ["RtnMsg"] = "訂單編號重覆" };
        var items = data["Items"]?.AsArray() ?? new JsonArray();
        // Only the relate number and the item total are checked. ECPay's Issue also checks the
        // request timestamp, the customer fields and the tax fields.
        if (items.Count == 0 || items.Sum(e => (decimal)e["ItemAmount"]) != decimal.Parse(data["SalesAmount"]?.ToString() ?? "0"))
            return new JsonObject { ["RtnCode"] = 1200, ["RtnMsg"] = "商品合計金額與發票金額不符" };
        var invoice = new Invoice(relate, "XA" + Interlocked.Increment(ref invoiceCounter), DateTime.Now, Random.Shared.Next(1000, 9999).ToString());
        Invoices[invoice.InvoiceNo] = invoice;
        return new JsonObject { ["RtnCode"] = 1, ["RtnMsg"] = "開立發票成功", ["InvoiceNo"] = invoice.InvoiceNo,
            ["InvoiceDate"] = invoice.InvoiceDate.ToString("yyyy-MM-dd HH:mm:ss"), ["RandomNumber"] = invoice.RandomNumber };
    }

    static JsonObject Notify(JsonNode data)
    {
        if (!Invoices.TryGetValue(data["InvoiceNo"]?.ToString() ?? "", out var invoice) || invoice.Invalid)
            return new JsonObject { ["RtnCode"] = 1600003, ["RtnMsg"] = "查無發票資料" };
        var mail = data["NotifyMail"]?.ToString();
        if (string.IsNullOrWhiteSpace(mail))
            return new JsonObject { ["RtnCode"] = 1600004, ["RtnMsg"] = "通知 Email 不可為空" };
        // The address is only recorded here and no mail goes out, unlike ECPay, which sends the
        // notice.
        invoice.Notices.Add(mail);
        return new JsonObject { ["RtnCode"] = 1, ["RtnMsg"] = "發送通知成功" };
    }

    static JsonObject Void(JsonNode data)
    {
        // Only InvoiceNo is read, whereas ECPay's Invalid also requires a Reason.
        if (!Invoices.TryGetValue(data["InvoiceNo"]?.ToString() ?? "", out var invoice))
            return new JsonObject { ["RtnCode"] = 1600003, ["RtnMsg"] = "查無發票資料" };
        if (invoice.Invalid)
            return new JsonObject { ["RtnCode"] = 5000024, ["RtnMsg"] = "發票已作廢" };
        invoice.Invalid = true;
        return new JsonObject { ["RtnCode"] = 1, ["RtnMsg"] = "作廢發票成功", ["InvoiceNo"] = invoice.InvoiceNo };
    }

    static Dictionary<string, string> Answer(Trade trade, string rtnCode, string rtnMsg)
    {
        var answer = new Dictionary<string, string>
        {
            ["MerchantID"] = trade.MerchantID, ["MerchantTradeNo"] = trade.MerchantTradeNo, ["RtnCode"] = rtnCode, ["RtnMsg"] = rtnMsg,
            ["TradeNo"] = trade.TradeNo, ["TradeAmt"] = trade.Amount.ToString(), ["PaymentDate"] = DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss"),
            ["PaymentType"] = trade.Form.GetValueOrDefault("ChoosePayment") == "ATM" ? "ATM_TAISHIN" : "Credit_CreditCard",
            ["TradeDate"] = trade.Form.GetValueOrDefault("MerchantTradeDate", ""), ["SimulatePaid"] = "0",
        };
        foreach (var field in new[] { "CustomField1", "CustomField2", "CustomField3", "CustomField4" })
            answer[field] = trade.Form.GetValueOrDefault(field, "");
        Sign(answer, trade.MerchantID);
        return answer;
    }

    static void Sign(Dictionary<string, string> fields, string merchant)
    {
        fields.Remove("CheckMacValue");
        fields["CheckMacValue"] = Mac(fields, PaymentKeys[merchant], true);
    }

    static bool Verified(Dictionary<string, string> form)
        => PaymentKeys.TryGetValue(form.GetValueOrDefault("MerchantID", ""), out var keys) && form.TryGetValue("CheckMacValue", out var mac)
            && string.Equals(mac, Mac(form, keys, form.GetValueOrDefault("EncryptType", "1") == "1"), StringComparison.OrdinalIgnoreCase);

    /// <summary>ECPay's CheckMacValue: sorted fields between HashKey and HashIV, URL-encoded, lower-cased, hashed.</summary>
    static string Mac(Dictionary<string, string> fields, (string Key, string IV) keys, bool sha256)
    {
        var query = string.Join("&", fields.Where(e => e.Key != "CheckMacValue").OrderBy(e => e.Key, StringComparer.OrdinalIgnoreCase).Select(e => $"{e.Key}={e.Value}"));
        var raw = Encoding.UTF8.GetBytes(HttpUtility.UrlEncode($"HashKey={keys.Key}&{query}&HashIV={keys.IV}").ToLower());
        return Convert.ToHexString(sha256 ? SHA256.HashData(raw) : MD5.HashData(raw));
    }

    static System.Security.Cryptography.Aes Aes((string Key, string IV) keys)
    {
        var aes = System.Security.Cryptography.Aes.Create();
        aes.Key = Encoding.UTF8.GetBytes(keys.Key);
        aes.IV = Encoding.UTF8.GetBytes(keys.IV);
        return aes;
    }
}
