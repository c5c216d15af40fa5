// Stand-in for ECPay's logistics API and convenience-store map, under /ecpay/logistics (the site's
// setting AppSetting.ECPaySetting.LogisticsUrl points here):
// - POST /Express/map: a store map; the user picks a store of the asked chain and the choice is
//   posted back from the browser to the ServerReplyURL given.
// - POST /Express/Create: checks the CheckMacValue (MD5, as ECPay's logistics API signs), creates
//   the shipment with its logistics id (and payment/validation numbers for C2C, booking note for
//   home delivery) and answers "1|..." or, with a ClientReplyURL, posts the result back from the
//   browser, signed the same way.
// - POST /helper/printTradeDocument and /Express/Print{UniMart,FAMI,HILIFE}C2COrderInfo: the
//   shipping slips of created shipments.
using System.Collections.Concurrent;
using System.Security.Cryptography;
using System.Text;
using System.Text.Encodings.Web;
using System.Web;

public static class ECPayLogistics
{
    record Store(string Id, string Name, string Address);
    record Shipment(string LogisticsId, string MerchantTradeNo, string SubType, string Receiver, string StoreId, string PaymentNo, string ValidationNo, string BookingNote);

    // ECPay's published test merchant, the one the site's seed uses.
    static readonly Dictionary<string, (string Key, string IV)> Merchants = new() { ["2000132"] = ("5294y06JbISpM5x9", "v77hoKGq4kWxNNIS") };

    /// <summary>
    /// Each chain has a fixed few stores, whereas ECPay's real map lists the chain's actual stores.
    /// Here an unknown or missing sub-type shows no stores at all.
    /// </summary>
    static readonly Dictionary<string, Store[]> Stores = new()
    {
        ["UNIMARTC2C"] = [new("131386", "7-ELEVEN 建成門市", "台北市中正區重慶南路一段20號"), new("991182", "7-ELEVEN 大安門市", "台北市大安區復興南路一段300號"), new("175366", "7-ELEVEN 板橋門市", "新北市板橋區文化路一段100號")],
        ["FAMIC2C"] = [new("006598", "全家 中正店", "台北市中正區衡陽路50號"), new("013714", "全家 大安店", "台北市大安區和平東路二段100號")],
        ["HILIFEC2C"] = [new("2001", "萊爾富 中正店", "台北市中正區南昌路一段30號"), new("3779", "萊爾富 板橋店", "新北市板橋區中山路一段200號")],
    };

    static readonly ConcurrentDictionary<string, Shipment> Shipments = new();
    static int next = 1000000;

    public static void MapECPayLogistics(this WebApplication app)
    {
        var group = app.MapGroup("/ecpay/logistics");

        group.MapPost("/Express/map", async (HttpRequest request) =>
        {
            var form = await request.ReadFormAsync();
            var subType = (string)form["LogisticsSubType"];
            var stores = Stores.GetValueOrDefault(subType ?? "") ?? [];
            var html = new StringBuilder($"<h3>選擇門市 ({Encode(subType)})</h3><form method=\"post\" action=\"{Encode(form["ServerReplyURL"])}\">");
            foreach (var name in new[] { "MerchantID", "MerchantTradeNo", "LogisticsSubType", "ExtraData" })
                html.Append(Hidden(name, form[name]));
            foreach (var store in stores)
                html.Append($"<label><input type=\"radio\" name=\"CVSStoreID\" value=\"{Encode(store.Id)}\" data-name=\"{Encode(store.Name)}\" data-address=\"{Encode(store.Address)}\" onchange=\"pick(this)\" required> {Encode(store.Name)} {Encode(store.Address)}</label><br>");
            // CVSTelephone is always sent empty and CVSOutSide is always 0, whereas ECPay's map
            // fills both from the chosen store.
            html.Append(Hidden("CVSStoreName", "")).Append(Hidden("CVSAddress", "")).Append(Hidden("CVSTelephone", "")).Append(Hidden("CVSOutSide", "0"));
            html.Append("<button type=\"submit\">確定</button></form>");
            html.Append("<script>function pick(r){r.form.CVSStoreName.value=r.dataset.name;r.form.CVSAddress.value=r.dataset.address;}</script>");
            return Page("ECPay 電子地圖", html.ToString());
        }).DisableAntiforgery();

        group.MapPost("/Express/Create", async (HttpRequest request) =>
        {
            var form = await request.ReadFormAsync();
            if (!Verify(form, out var merchant))
                return Results.Text("0|CheckMacValue Error");
            var type = (string)form["LogisticsType"];
            var subType = (string)form["LogisticsSubType"];
            // Only these fields are checked. ECPay's Create also requires others, such as the
            // goods amount and the sender's details, and rejects bad values.
            if (string.IsNullOrEmpty(form["MerchantTradeNo"]) || string.IsNullOrEmpty(form["ReceiverName"])
                || (type == "CVS" && string.IsNullOrEmpty(form["ReceiverStoreID"])) || (type == "HOME" && string.IsNullOrEmpty(form["ReceiverAddress"])))
                return Results.Text("0|Parameter Error");
            // Ids count up from 1000001, and shipments live only in this process's memory, so a
            // restart loses them. ECPay issues its own ids.
            var id = Interlocked.Increment(ref next).ToString();
            var shipment = new Shipment(id, form["MerchantTradeNo"], subType, form["ReceiverName"], form["ReceiverStoreID"],
                type == "CVS" ? "C" + id : "", type == "CVS" && subType == "UNIMARTC2C" ? id[^4..] : "", type == "HOME" ? "B" + id : "");
            Shipments[id] = shipment;
            var reply = new Dictionary<string, string>
            {
                ["MerchantTradeNo"] = shipment.MerchantTradeNo,
                ["RtnCode"] = "300",
                ["AllPayLogisticsID"] = shipment.LogisticsId,
                ["BookingNote"] = shipment.BookingNote,
                ["CVSPaymentNo"] = shipment.PaymentNo,
                ["CVSValidationNo"] = shipment.ValidationNo,
            };
            reply["CheckMacValue"] = Mac(reply, merchant);
            var clientReply = (string)form["ClientReplyURL"];
            if (string.IsNullOrEmpty(clientReply))
                return Results.Text("1|" + string.Join("&", reply.Select(e => e.Key + "=" + HttpUtility.UrlEncode(e.Value))));
            return Page("ECPay 物流", $"<form id=\"reply\" method=\"post\" action=\"{Encode(clientReply)}\">{string.Concat(reply.Select(e => Hidden(e.Key, e.Value)))}</form><script>document.getElementById('reply').submit();</script>");
        }).DisableAntiforgery();

        group.MapPost("/helper/printTradeDocument", Print).DisableAntiforgery();
        group.MapPost("/Express/PrintUniMartC2COrderInfo", Print).DisableAntiforgery();
        group.MapPost("/Express/PrintFAMIC2COrderInfo", Print).DisableAntiforgery();
        group.MapPost("/Express/PrintHILIFEC2COrderInfo", Print).DisableAntiforgery();
    }

    static async Task<IResult> Print(HttpRequest request)
    {
        var form = await request.ReadFormAsync();
        if (!Verify(form, out _))
            return Results.Text("0|CheckMacValue Error");
        // The slip here is a plain HTML table of the stored fields, not ECPay's printable store or
        // delivery slip.
        var html = new StringBuilder("<table border=\"1\"><tr><th>物流編號</th><th>訂單編號</th><th>收件人</th><th>門市</th><th>寄貨編號</th><th>驗證碼</th><th>託運單號</th></tr>");
        foreach (var id in ((string)form["AllPayLogisticsID"] ?? "").Split(',', StringSplitOptions.RemoveEmptyEntries))
        {
            if (!Shipments.TryGetValue(id, out var s))
                return Results.Text("0|AllPayLogisticsID Error");
            html.Append($"<tr><td>{s.LogisticsId}</td><td>{Encode(s.MerchantTradeNo)}</td><td>{Encode(s.Receiver)}</td><td>{Encode(s.StoreId)}</td><td>{s.PaymentNo}</td><td>{s.ValidationNo}</td><td>{s.BookingNote}</td></tr>");
        }
        return Page("ECPay 託運單", html.Append("</table>").ToString());
    }

    static bool Verify(IFormCollection form, out (string Key, string IV) merchant)
    {
        if (!Merchants.TryGetValue(form["MerchantID"].ToString(), out merchant))
            return false;
        var values = form.Where(e => e.Key != "CheckMacValue").ToDictionary(e => e.Key, e => e.Value.ToString());
        return string.Equals(Mac(values, merchant), form["CheckMacValue"], StringComparison.OrdinalIgnoreCase);
    }

    // ECPay's CheckMacValue: sorted by name, wrapped in HashKey and HashIV, URL-encoded, lower-cased, MD5, upper-case hex.
    static string Mac(IDictionary<string, string> values, (string Key, string IV) merchant)
    {
        var query = string.Join("&", values.OrderBy(e => e.Key, StringComparer.OrdinalIgnoreCase).Select(e => $"{e.Key}={e.Value}"));
        var raw = HttpUtility.UrlEncode($"HashKey={merchant.Key}&{query}&HashIV={merchant.IV}").ToLower();
        return Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes(raw)));
    }

    static string Encode(string value) => HtmlEncoder.Default.Encode(value ?? "");

    static string Hidden(string name, string value) => $"<input type=\"hidden\" name=\"{name}\" value=\"{Encode(value)}\">";

    static IResult Page(string title, string body)
        => Results.Content($"<!DOCTYPE html><html lang=\"zh-Hant-TW\"><head><meta charset=\"utf-8\"><title>{title}</title></head><body>{body}</body></html>", "text/html; charset=utf-8");
}
