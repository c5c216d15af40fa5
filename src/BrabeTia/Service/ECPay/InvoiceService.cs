/*
 * Talks to ECPay's B2C e-invoice API for a single order at a time: issuing the invoice, asking
 * ECPay to mail its notice, and voiding it. All three calls go through one private Post helper.
 * Post wraps the request data in ECPay's envelope, AES-encrypts it with the e-invoice key and IV,
 * then decrypts the reply and maps its result codes onto a ViewReturnModel. Issuing and voiding
 * write the result back to the order with an immediate UPDATE, and only after ECPay reports
 * success. Voiding clears InvoiceNo, which lets the issue method run again for that order.
 */
using System.Text;
using System.Text.Json;
using BrabeTia.Context;
using BrabeTia.Models.ECPay.Invoice;
using BrabeTia.Models.Orders;
using BrabeTia.Models.ViewModel;
using BrabeTia.Service.Core;
using BrabeTia.Tools;
using Microsoft.EntityFrameworkCore;

namespace BrabeTia.Service.ECPay
{
    /// <summary>
    /// ECPay's B2C e-invoice API: issue an order's invoice (AppSetting.ECPaySetting.InvoiceUrl),
    /// mail its notice to the buyer and void it (InvoiceNotify and Invalid beside it). The data
    /// goes AES-encrypted with the e-invoice HashKey/HashIV.
    /// </summary>
    public class InvoiceService(IDbContextFactory<BrabeTiaContext> dbContextFactory, SettingService settingService, IHttpClientFactory httpClientFactory)
    {
        /// <summary>
        /// Builds the invoice from the order, its detail lines, any shipping charge and a balancing
        /// discount line, then posts it to InvoiceUrl.
        /// </summary>
        public ViewReturnModel OpenInvoiceService(int orderMasterKey)
        {
            using var context = dbContextFactory.CreateDbContext();
            var order = context.OrderMaster.AsNoTracking().FirstOrDefault(e => e.OrderMasterKey == orderMasterKey);
            if (order == null)
                return new ViewReturnModel { Result = false, Message = "查無訂單" };
            // An order that already has an invoice number is refused, so an invoice is never
            // issued twice for the same order.
            if (!string.IsNullOrEmpty(order.InvoiceNo))
                return new ViewReturnModel { Result = false, Message = "已開立發票 " + order.InvoiceNo };
            var setting = settingService.GetSetting().ECPaySetting;
            // InvoiceType 3 invoices name the company and its tax id, while other types use the
            // contact person. Print is "1" for a paper invoice, or for a type 3 order with a tax
            // id, because && binds tighter than ||. Type 2 is marked as a donation.
            var data = new InvoiceParameterData
            {
                MerchantID = setting.金流商店代號,
                RelateNumber = order.OrderNo,
                CustomerName = order.InvoiceType == 3 ? order.CompanyName : order.Contactor,
                CustomerIdentifier = order.InvoiceType == 3 ? order.Tax : "",
                CustomerAddr = order.InvoiceZipCode + order.InvoiceAddress,
                CustomerPhone = order.Phone1,
                CustomerEmail = order.EMail,
                Print = order.IsPaperInvoice || !string.IsNullOrEmpty(order.Tax) && order.InvoiceType == 3 ? "1" : "0",
                Donation = order.InvoiceType == 2 ? "1" : "0",
                CarrierType = "",
                CarrierNum = "",
                TaxType = "1",
                SpecialTaxType = "0",
                SalesAmount = order.FTotal.ToString("0"),
                InvoiceRemark = "",
                InvType = "07",
                Items = context.OrderDetail.AsNoTracking().Where(e => e.OrderMasterId == order.OrderMasterId).OrderBy(e => e.OrderDetailKey).ToList()
                    .Select(e => new InvoiceParameterItem { ItemName = e.ProductName, ItemCount = (int)e.Qty, ItemWord = "個", ItemPrice = e.UnitPrice, ItemAmount = e.Total - e.Discount })
                    .ToList(),
            };
            // Shipping appears as its own line, net of the shipping discount, and only when
            // something is left to charge.
            if (order.ShipPay - order.ShipPayDiscount > 0)
                data.Items.Add(new InvoiceParameterItem { ItemName = "運費", ItemCount = 1, ItemWord = "個", ItemPrice = order.ShipPay - order.ShipPayDiscount, ItemAmount = order.ShipPay - order.ShipPayDiscount });
            // Discounts and credit used make the lines sum to more than the amount paid.
            var discount = data.Items.Sum(e => e.ItemAmount) - decimal.Round(order.FTotal);
            if (discount > 0)
                data.Items.Add(new InvoiceParameterItem { ItemName = "折扣", ItemCount = 1, ItemWord = "式", ItemPrice = -discount, ItemAmount = -discount });

            // The decrypted reply comes back through reply, which holds data only after the
            // request itself went through.
            var result = Post(setting.InvoiceUrl, data, out var reply);
            if (result.Result)
            {
                // The invoice number, date and random number are saved only on success, so a
                // failed issue leaves the order free to try again.
                context.OrderMaster.Where(e => e.OrderMasterKey == orderMasterKey).ExecuteUpdate(e => e
                    .SetProperty(p => p.InvoiceNo, reply.InvoiceNo)
                    .SetProperty(p => p.InvoiceDate, reply.InvoiceDate)
                    .SetProperty(p => p.InvoiceRandonNo, reply.RandomNumber));
            }
            return result;
        }

        /// <summary>Has ECPay mail the invoice notice of an order to its buyer.</summary>
        public ViewReturnModel SendInvoiceService(int orderMasterKey)
        {
            // A missing order and an order without an invoice are both caught by the
            // null-conditional check.
            using var context = dbContextFactory.CreateDbContext();
            var order = context.OrderMaster.AsNoTracking().FirstOrDefault(e => e.OrderMasterKey == orderMasterKey);
            if (string.IsNullOrEmpty(order?.InvoiceNo))
                return new ViewReturnModel { Result = false, Message = "尚未開立發票" };
            var setting = settingService.GetSetting().ECPaySetting;
            // Relative resolution swaps only the last path segment of InvoiceUrl, so a base ending
            // in /x/Issue becomes /x/InvoiceNotify.
            return Post(new Uri(new Uri(setting.InvoiceUrl), "InvoiceNotify").ToString(), new
            {
                MerchantID = setting.金流商店代號, order.InvoiceNo, NotifyMail = order.EMail, Notify = "E", InvoiceTag = "I", Notified = "C",
            }, out _);
        }

        /// <summary>Voids an order's invoice, if it has one, and clears it from the order.</summary>
        public ViewReturnModel InvalidInvoice(int orderMasterKey, string reason)
        {
            // Voiding works from the stored invoice number and date, so it needs an order that
            // went through a successful issue first.
            using var context = dbContextFactory.CreateDbContext();
            var order = context.OrderMaster.AsNoTracking().FirstOrDefault(e => e.OrderMasterKey == orderMasterKey);
            // Having no invoice counts as success, which lets the shop-side return go ahead for
            // orders that were never invoiced.
            if (string.IsNullOrEmpty(order?.InvoiceNo))
                return new ViewReturnModel { Result = true, Message = "無發票" };
            var setting = settingService.GetSetting().ECPaySetting;
            var result = Post(new Uri(new Uri(setting.InvoiceUrl), "Invalid").ToString(), new
            {
                MerchantID = setting.金流商店代號, order.InvoiceNo, InvoiceDate = order.InvoiceDate.ToString("yyyy-MM-dd"), Reason = reason,
            }, out _);
            // InvoiceNo is cleared only when ECPay accepts the void, so a failed void keeps the
            // number and the call can be repeated.
            if (result.Result)
                context.OrderMaster.Where(e => e.OrderMasterKey == orderMasterKey).ExecuteUpdate(e => e.SetProperty(p => p.InvoiceNo, ""));
            return result;
        }

        /// <summary>
        /// Sends one encrypted request and returns the outcome, with the decrypted reply data
        /// passed back through the out parameter.
        /// </summary>
        ViewReturnModel Post(string url, object data, out InvoiceReturnData reply)
        {
            // The reply stays null on every failure path, so callers read it only when the result
            // is a success.
            reply = null;
            var setting = settingService.GetSetting().ECPaySetting;
            try
            {
                // The outer JSON carries the merchant id and a header with the Unix time in
                // seconds; the inner data is serialized as its runtime type, so anonymous objects
                // keep their fields, and is then encrypted into Data.
                var body = JsonSerializer.Serialize(new InvoiceParameter
                {
                    MerchantID = setting.金流商店代號,
                    RqHeader = new InvoiceParameterHeader { Timestamp = DateTimeOffset.UtcNow.ToUnixTimeSeconds().ToString(), Revision = "3.0.0" },
                    Data = EncryptTool.Encrypt(setting.綠界電子發票HashKey, setting.綠界電子發票HashIV, JsonSerializer.Serialize(data, data.GetType())),
                });
                // The request is sent synchronously, and the body is also read by blocking, so the
                // calling thread waits for ECPay.
                using var response = httpClientFactory.CreateClient().Send(new HttpRequestMessage(HttpMethod.Post, url) { Content = new StringContent(body, Encoding.UTF8, "application/json") });
                var answer = Newtonsoft.Json.JsonConvert.DeserializeObject<InvoiceReturn>(response.Content.ReadAsStringAsync().GetAwaiter().GetResult());
                // TransCode other than 1 is a failure of the request as a whole, and the inner
                // data is then not decrypted; the HTTP status name stands in when there is no
                // message.
                if (answer?.TransCode != 1)
                    return new ViewReturnModel { Result = false, Message = answer?.TransMsg ?? response.StatusCode.ToString() };
                reply = Newtonsoft.Json.JsonConvert.DeserializeObject<InvoiceReturnData>(EncryptTool.Decrypt(setting.綠界電子發票HashKey, setting.綠界電子發票HashIV, answer.Data));
                // Once the request itself has gone through, the result comes from the inner
                // RtnCode, where "1" means success.
                return new ViewReturnModel { Result = reply.RtnCode == "1", Message = reply.RtnMsg };
            }
            catch (Exception ex) when (ex is HttpRequestException or Newtonsoft.Json.JsonException or FormatException)
            {
                // Only transport, Newtonsoft parsing and format errors are caught; each is logged
                // with the URL and returned as a failure.
                Serilog.Log.Error(ex, "ECPay e-invoice {Url}", url);
                return new ViewReturnModel { Result = false, Message = ex.Message };
            }
        }
    }
}
