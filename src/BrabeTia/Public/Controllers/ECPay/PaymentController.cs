/*
 * Drives an ECPay checkout and shipping flow for orders stored in BrabeTiaContext. The credit-card
 * and ATM actions turn an OrderMaster and its OrderDetail rows into a signed form, which the view
 * posts to ECPaySetting.PayUrl, and the logistics actions build signed shipment and print forms
 * the same way. Each outgoing dictionary gets CheckMacValue last, computed over all other entries,
 * and each incoming ECPay callback returns 400 unless its own CheckMacValue recomputes. The order
 * key goes out in CustomField1 and comes back in payment callbacks, where PaymentCompleted marks
 * the order paid and queues a Hangfire job; logistics callbacks match orders by OrderNo, sent as
 * MerchantTradeNo.
 */
using BrabeTia.Context;
using System.Security.Claims;
using System.Text;
using BrabeTia.Models.Orders;
using BrabeTia.Tools;
using Microsoft.AspNetCore.Authorization;
using BrabeTia.Service.Orders.InterFaces;
using Microsoft.AspNetCore.Mvc;
using Serilog;
using System.Collections.Generic;
using System.Net;
using System.Linq;
using BrabeTia.Models.Core;
using BrabeTia.Models.ECPay.Logistics;
using FluentEcpay;
using System;
using BrabeTia.Models.ECPay.Invoice;
using Hangfire;
using BrabeTia.Service.Core;
using System.Text.Json;
using Microsoft.EntityFrameworkCore;
using BrabeTia.Service.ECPay;
using BrabeTia.Models.ViewModel;
using System.Net.Http;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Http;
using Z.EntityFramework.Plus;

using RouteAttribute = Microsoft.AspNetCore.Mvc.RouteAttribute;
namespace BrabeTia.Public.Controllers.ECPay
{
    public class PaymentController : Controller
    {
        /// <summary>
        /// Snapshot read once from SettingService in the constructor; merchant ids, hash keys and
        /// callback base URLs below all come from it, while Logistics alone re-reads the
        /// pickup-time setting through _settingService.
        /// </summary>
        private AppSetting _appSetting;
        private SettingService _settingService;
        private readonly BrabeTiaContext _context;
        private IHttpClientFactory _httpClientFactory;
        private readonly IOrderInfoService _orderInfoService;
        /// <summary>
        /// Lets PaymentCompleted open its own short-lived BrabeTiaContext instead of using the
        /// injected _context.
        /// </summary>
        private readonly DbContextOptions<BrabeTiaContext> _dbOptions;
        private readonly CreditCardService _creditCardService;
        private readonly ECPayService _payService;

        public PaymentController(SettingService settingService, BrabeTiaContext context, IHttpClientFactory httpClientFactory, IOrderInfoService orderInfoService, DbContextOptions<BrabeTiaContext> dbOptions, CreditCardService creditCardService, ECPayService payService)
        {
            _settingService = settingService;
            _appSetting = _settingService.GetSetting();
            _context = context;
            _httpClientFactory = httpClientFactory;
            _orderInfoService = orderInfoService;
            _dbOptions = dbOptions;
            _creditCardService = creditCardService;
            _payService = payService;
        }

        /// <summary>
        /// Renders the store-pick page, handing the map return model bound from the request to the
        /// view through ViewData.
        /// </summary>
        public IActionResult ChooseStore(LogisticsMapReturn logisticsMapReturn, string IsCollection = "N")
        {
            ViewData["logisticsMapReturn"] = logisticsMapReturn;
            return View();
        }

        [Authorize]
        [Route("Payment/StartPay/{OrderId}")]
        public IActionResult StartPay(Guid OrderId)
        {
            return View();
        }

        #region 信用卡
        /// <summary>
        /// Builds the signed credit-card form for one order; the order must exist, because
        /// FirstOrDefault returns null for an unknown OrderId and the next line dereferences it.
        /// </summary>
        [Authorize]
        [Route("Payment/CreditCard/{OrderId}")]
        public IActionResult CreditCard(Guid OrderId)
        {
            OrderMaster Order = _context.OrderMaster.Where(e => e.OrderMasterId == OrderId).FirstOrDefault();
            List<OrderDetail> OrderDetail = _context.OrderDetail.Where(e => e.OrderMasterId == OrderId).ToList();
            // Total is recomputed in memory as the sum of Qty * UnitPrice, e.g. 2*300 + 1*150 =
            // 750; the amount actually sent below is FTotal, not this value.
            Order.Total = OrderDetail.Select(e => { return e.Qty * e.UnitPrice; }).Sum();
            string ItemName = "";
            // Joins one "name :qty*price" entry per detail with '#', prices without decimals, so
            // the details above give "Shirt :2*300#Hat :1*150"; an order with no details gives an
            // empty string, and ItemName is then left out of the form.
            ItemName = string.Join('#', OrderDetail.Select(e => { return e.ProductName + " :" + e.Qty.ToString("0") + "*" + e.UnitPrice.ToString("0"); }));

            // Only FromType 0 orders get a shipping entry, priced as ShipPay minus
            // ShipPayDiscount; 100 and 40 append " : 1 * 60". The N0 format inserts the culture's
            // group separator above 999.
            if (Order.FromType == 0)
            {
                var ShipPay = (Order.ShipPay - Order.ShipPayDiscount).ToString("N0");
                ItemName = ItemName + "#" + "運費" + " : 1 * " + ShipPay;
            }

            Dictionary<string, string> PayParams = new Dictionary<string, string>();
            var Item = string.Join('|', OrderDetail.Select(e => { return e.ProductName; }));
            var ItemCount = string.Join('|', OrderDetail.Select(e => { return e.Qty.ToString("0"); }));
            var ItemWord = string.Join('|', OrderDetail.Select(e => { return "個"; }));
            var ItemPrice = string.Join('|', OrderDetail.Select(e => { return e.UnitPrice.ToString("0"); }));
            // Keys are the ECPay form field names that the view posts unchanged.
            PayParams.Add("MerchantID", _appSetting.ECPaySetting.金流商店代號);
            // MerchantTradeNo carries OrderNo; the trade date is the order's creation time, so
            // CreatedTime must be set or .Value throws.
            PayParams.Add("MerchantTradeNo", Order.OrderNo);
            PayParams.Add("MerchantTradeDate", Order.CreatedTime.Value.ToString("yyyy/MM/dd HH:mm:ss"));
            PayParams.Add("PaymentType", "aio");
            PayParams.Add("TotalAmount", Order.FTotal.ToString("0"));
            // TradeDesc falls back to "Nothing" when there is no note; the note is sent as is
            // here, whereas Transfer URL-encodes it.
            if (!string.IsNullOrEmpty(Order.Note))
                PayParams.Add("TradeDesc", Order.Note);
            else
                PayParams.Add("TradeDesc", "Nothing");
            if (!string.IsNullOrEmpty(ItemName))
                PayParams.Add("ItemName", ItemName);
            // ReturnURL is the server notice handled by CreditCardResult; OrderResultURL below is
            // where the shopper's browser lands, handled by Result.
            PayParams.Add("ReturnURL", _appSetting.domain + "Payment/CreditCardResult");
            switch (Order.PayType)
            {
                case 2:
                    PayParams.Add("ChoosePayment", "Credit");
                    break;
                default:
                    PayParams.Add("ChoosePayment", "Credit");
                    break;
            }
            PayParams.Add("ClientBackURL", _appSetting.domain + "public/cart/finish/");
            PayParams.Add("OrderResultURL", _appSetting.domain + "Payment/Result");
            PayParams.Add("InvoiceMark", "N");
            // Carries OrderMasterKey so PaymentCompleted can find the order from the callback by
            // key instead of by OrderNo.
            PayParams.Add("CustomField1", Order.OrderMasterKey.ToString());
            PayParams.Add("Redeem", "N");
            PayParams.Add("EncryptType", "1");
            PayParams.Add("NeedExtraPaidInfo", "Y");

            // The MAC covers every entry added so far, using the 綠界電子金流 key and IV and passing 1
            // where the logistics actions pass 2. It is added only afterwards, so it is not part
            // of its own input, and any entry added after this line would not be covered.
            String MacValue = _payService.BuildCheckMacValue(_appSetting.ECPaySetting.綠界電子金流HashKey, _appSetting.ECPaySetting.綠界電子金流HashIV, PayParams, 1);

            PayParams.Add("CheckMacValue", MacValue);
            // The view receives the finished dictionary and PayUrl and renders them as the form
            // posted to ECPay.
            ViewData["parameters"] = PayParams;
            ViewData["PayUrl"] = _appSetting.ECPaySetting.PayUrl;
            return View();
        }

        /// <summary>
        /// Server notice for a credit-card payment, reachable without login. A MAC mismatch returns
        /// 400; otherwise the reply is "1|OK" whether or not the payment succeeded.
        /// </summary>
        [AllowAnonymous]
        public IActionResult CreditCardResult()
        {
            //驗證前端回傳是否正確
            if (!_payService.CheckMacValue(HttpContext.Request, _appSetting.ECPaySetting.綠界電子金流HashKey, _appSetting.ECPaySetting.綠界電子金流HashIV))
                return BadRequest();
            //付款成功的狀態處理
            var result = HttpContext.Request.Form;
            // Only RtnCode "1" with SimulatePaid "0" updates the order, so a simulated payment is
            // acknowledged with no change. PaymentCompleted rethrows its errors, so a failed
            // update never reaches the "1|OK" reply.
            if (result["RtnCode"] == "1" && result["SimulatePaid"] == "0")
            {
                PaymentCompleted(result, 2);
            }
            return new OkObjectResult("1|OK"); ;
        }

        /// <summary>
        /// Browser return after a credit-card payment; after the MAC check it only passes RtnCode
        /// to the view and writes nothing to the database.
        /// </summary>
        public IActionResult Result(bool? InvoiceFlag)
        {
            //驗證前端回傳是否正確
            if (!_payService.CheckMacValue(HttpContext.Request, _appSetting.ECPaySetting.綠界電子金流HashKey, _appSetting.ECPaySetting.綠界電子金流HashIV))
                return BadRequest();

            ViewData["RtnCode"] = HttpContext.Request.Form["RtnCode"];
            return View();
        }

        /// <summary>
        /// Hands cancellation for the order key to CreditCardService.CancelPay and shows the
        /// returned ViewCancelPayType.
        /// </summary>
        [Authorize]
        [Route("Payment/CancelCreditCard/{OrderMasterKey}")]
        public async Task<IActionResult> CancelCreditCard(int OrderMasterKey)
        {
            ViewCancelPayType Result = await _creditCardService.CancelPay(OrderMasterKey);
            ViewData["result"] = Result;
            return View();
        }
        #endregion

        #region ATM
        /// <summary>
        /// Builds the signed ATM form. It mirrors CreditCard, but it adds no shipping entry to
        /// ItemName, does not recompute Total and URL-encodes a non-empty note.
        /// </summary>
        [Authorize]
        [Route("Payment/Transfer/{OrderId}")]
        public IActionResult Transfer(Guid OrderId)
        {
            OrderMaster Order = _context.OrderMaster.Where(e => e.OrderMasterId == OrderId).FirstOrDefault();
            List<OrderDetail> OrderDetail = _context.OrderDetail.Where(e => e.OrderMasterId == OrderId).ToList();
            string ItemName = "";
            ItemName = string.Join('#', OrderDetail.Select(e => { return e.ProductName + " :" + e.Qty.ToString("0") + "*" + e.UnitPrice.ToString("0"); }));
            Dictionary<string, string> Parameters = new Dictionary<string, string>();
            var Item = string.Join('|', OrderDetail.Select(e => { return e.ProductName; }));
            var ItemCount = string.Join('|', OrderDetail.Select(e => { return e.Qty.ToString("0"); }));
            var ItemWord = string.Join('|', OrderDetail.Select(e => { return "個"; }));
            var ItemPrice = string.Join('|', OrderDetail.Select(e => { return e.UnitPrice.ToString("0"); }));
            Parameters.Add("MerchantID", _appSetting.ECPaySetting.金流商店代號);
            Parameters.Add("MerchantTradeNo", Order.OrderNo);
            Parameters.Add("MerchantTradeDate", Order.CreatedTime.Value.ToString("yyyy/MM/dd HH:mm:ss"));
            Parameters.Add("PaymentType", "aio");
            Parameters.Add("TotalAmount", Order.FTotal.ToString("0"));
            if (!string.IsNullOrEmpty(Order.Note))
                Parameters.Add("TradeDesc", WebUtility.UrlEncode(Order.Note));
            else
                Parameters.Add("TradeDesc", "Nothing");
            if (!string.IsNullOrEmpty(ItemName))
                Parameters.Add("ItemName", ItemName);
            // ReturnURL points at TransferResultInfoFromEcpay, which marks the order paid on
            // RtnCode 1. ClientRedirectURL points at TransferResult, which saves the account
            // details on RtnCode 2.
            Parameters.Add("ReturnURL", _appSetting.domain + "Payment/TransferResultInfoFromEcpay");
            Parameters.Add("ClientRedirectURL", _appSetting.domain + "Payment/TransferResult");
            Parameters.Add("ChoosePayment", "ATM");
            Parameters.Add("ChooseSubPayment", "TAISHIN");
            Parameters.Add("ExpireDate", "7");
            Parameters.Add("ClientBackURL", _appSetting.domain + "public/cart/finish/");
            Parameters.Add("InvoiceMark", "N");
            Parameters.Add("CustomField1", Order.OrderMasterKey.ToString());
            Parameters.Add("Redeem", "N");
            Parameters.Add("EncryptType", "1");

            // Signed exactly as in CreditCard, so CheckMacValue again comes after every other
            // entry.
            String MacValue = _payService.BuildCheckMacValue(_appSetting.ECPaySetting.綠界電子金流HashKey, _appSetting.ECPaySetting.綠界電子金流HashIV, Parameters, 1);

            Parameters.Add("CheckMacValue", MacValue);

            ViewData["parameters"] = Parameters;
            ViewData["PayUrl"] = _appSetting.ECPaySetting.PayUrl;
            return View();
        }

        /// <summary>
        /// Server notice for an ATM payment, with the same checks and reply as CreditCardResult,
        /// except that PaymentCompleted receives 4 instead of 2.
        /// </summary>
        [AllowAnonymous]
        public IActionResult TransferResultInfoFromEcpay()
        {
            //驗證前端回傳是否正確
            if (!_payService.CheckMacValue(HttpContext.Request, _appSetting.ECPaySetting.綠界電子金流HashKey, _appSetting.ECPaySetting.綠界電子金流HashIV))
                return BadRequest();
            //付款成功的狀態處理
            var result = HttpContext.Request.Form;
            if (result["RtnCode"] == "1" && result["SimulatePaid"] == "0")
            {
                PaymentCompleted(result, 4);
            }
            return new OkObjectResult("1|OK"); ;
        }

        /// <summary>
        /// Browser redirect after an ATM transfer is set up. Only when RtnCode is "2" are BankCode,
        /// vAccount and ExpireDate written to the order found through CustomField1 and shown in the
        /// view; any other code just passes RtnCode on.
        /// </summary>
        public IActionResult TransferResult()
        {
            //驗證前端回傳是否正確
            if (!_payService.CheckMacValue(HttpContext.Request, _appSetting.ECPaySetting.綠界電子金流HashKey, _appSetting.ECPaySetting.綠界電子金流HashIV))
                return BadRequest();
            var form = HttpContext.Request.Form;

            if (form["RtnCode"] == "2")
            {
                // int.Parse throws if CustomField1 is missing or not a number, which aborts the
                // request before any update.
                int orderkey = int.Parse(form["CustomField1"]);
                // The EF Plus batch Update runs its SQL immediately and bypasses the change
                // tracker.
                _context.OrderMaster.Where(e => e.OrderMasterKey == orderkey).Update(e => new OrderMaster { BankCode = form["BankCode"], vAccount = form["vAccount"], ExpireDate = form["ExpireDate"] });
                _context.SaveChanges();
                // First throws when no order has this key, even though the update above simply
                // matched no rows.
                var Order = _context.OrderMaster.Where(e => e.OrderMasterKey == orderkey).First();
                ViewData["BankCode"] = form["BankCode"];
                ViewData["vAccount"] = form["vAccount"];
                ViewData["ExpireDate"] = form["ExpireDate"];
                ViewData["TradeAmt"] = form["TradeAmt"];

            }
            ViewData["RtnCode"] = form["RtnCode"];
            return View();
        }
        #endregion

        #region 物流
        /// <summary>
        /// Builds the signed shipment form for the order with key Key. PickupType 1 gives a "CVS"
        /// shipment to CVSStoreID and PickupType 2 a "HOME" one; any other value leaves only
        /// CheckMacValue in the dictionary.
        /// </summary>
        [Authorize]
        public IActionResult Logistics(int Key)
        {
            var Data = _context.OrderMaster.Where(e => e.OrderMasterKey == Key).FirstOrDefault();
            List<OrderDetail> Detail = _context.OrderDetail.Where(e => e.OrderMasterId == Data.OrderMasterId).ToList();
            Dictionary<string, string> logisticsParameters = new Dictionary<string, string>();
            string GoodName = "";
            GoodName = "服飾配件";
            if (Data.PickupType == 1)
            {
                logisticsParameters.Add("MerchantID", _appSetting.ECPaySetting.商店代號);

                logisticsParameters.Add("MerchantTradeNo", Data.OrderNo);

                // Unlike the payment forms, MerchantTradeDate here is the current time, not the
                // order's creation time.
                logisticsParameters.Add("MerchantTradeDate", DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss"));

                logisticsParameters.Add("LogisticsType", "CVS");
                // Taken straight from the order's C2CSelect, the same value LogisticsPrintC2C
                // later hands to its view.
                logisticsParameters.Add("LogisticsSubType", Data.C2CSelect);

                logisticsParameters.Add("GoodsAmount", Data.FTotal.ToString("0"));

                logisticsParameters.Add("CollectionAmount", "0");
                // PayType 5 orders are sent with IsCollection "Y", and LogisticsInfo marks such
                // orders paid on the arrival codes; CollectionAmount stays "0" in both cases.
                if (Data.PayType == 5)
                {
                    logisticsParameters.Add("IsCollection", "Y");
                }
                else
                {
                    logisticsParameters.Add("IsCollection", "N");
                }
                logisticsParameters.Add("GoodsName", GoodName);
                logisticsParameters.Add("SenderName", _appSetting.ECPaySetting.寄件人姓名);
                // Optional phone fields are added only when non-empty, so an empty value is left
                // out of the MAC input rather than sent blank.
                if (!string.IsNullOrEmpty(_appSetting.ECPaySetting.寄件人電話))
                    logisticsParameters.Add("SenderPhone", _appSetting.ECPaySetting.寄件人電話);
                logisticsParameters.Add("SenderCellPhone", _appSetting.ECPaySetting.寄件人手機);

                logisticsParameters.Add("ReceiverName", Data.Contactor);
                if (!string.IsNullOrEmpty(Data.Phone1))
                    logisticsParameters.Add("ReceiverCellPhone", Data.Phone1);
                logisticsParameters.Add("ReceiverEmail", Data.EMail);
                logisticsParameters.Add("TradeDesc", "Nothing");

                // CVS status changes go to LogisticsInfo, and the creation result goes to
                // LogisticsResultStore, which also saves the CVSPaymentNo and CVSValidationNo that
                // LogisticsPrintC2C reads.
                logisticsParameters.Add("ServerReplyURL", _appSetting.domain + "Payment/LogisticsInfo");
                logisticsParameters.Add("ClientReplyURL", _appSetting.domain + "Payment/LogisticsResultStore");
                logisticsParameters.Add("LogisticsC2CReplyURL", _appSetting.domain + "Payment/LogisticsServerResult");

                // Remark and PlatformID are sent empty here; the HOME branch sets PlatformID to
                // the merchant id.
                logisticsParameters.Add("Remark", "");
                logisticsParameters.Add("PlatformID", "");
                logisticsParameters.Add("ReceiverStoreID", Data.CVSStoreID);

            }
            else if (Data.PickupType == 2)
            {
                logisticsParameters.Add("MerchantID", _appSetting.ECPaySetting.商店代號);

                logisticsParameters.Add("MerchantTradeNo", Data.OrderNo);

                logisticsParameters.Add("MerchantTradeDate", DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss"));

                logisticsParameters.Add("LogisticsType", "HOME");
                logisticsParameters.Add("LogisticsSubType", "ECAN");

                logisticsParameters.Add("GoodsAmount", Data.FTotal.ToString("0"));

                logisticsParameters.Add("GoodsName", GoodName);
                logisticsParameters.Add("SenderName", _appSetting.ECPaySetting.寄件人姓名);
                if (!string.IsNullOrEmpty(_appSetting.ECPaySetting.寄件人電話))
                    logisticsParameters.Add("SenderPhone", _appSetting.ECPaySetting.寄件人電話);
                if (!string.IsNullOrEmpty(_appSetting.ECPaySetting.寄件人手機))
                    logisticsParameters.Add("SenderCellPhone", _appSetting.ECPaySetting.寄件人手機);
                logisticsParameters.Add("SenderZipCode", _appSetting.ECPaySetting.寄件人郵遞區號);
                logisticsParameters.Add("SenderAddress", _appSetting.ECPaySetting.寄件人地址);
                logisticsParameters.Add("ReceiverName", Data.Contactor);
                if (!string.IsNullOrEmpty(Data.Phone1))
                    logisticsParameters.Add("ReceiverCellPhone", Data.Phone1);
                logisticsParameters.Add("ReceiverZipCode", Data.ReceiverZipCode);
                // City, Zone and Address are concatenated with no separator.
                logisticsParameters.Add("ReceiverAddress", Data.City + Data.Zone + Data.Address);

                if (!string.IsNullOrEmpty(Data.EMail))
                    logisticsParameters.Add("ReceiverEmail", Data.EMail);

                logisticsParameters.Add("Temperature", "0001");
                logisticsParameters.Add("Distance", "00");
                logisticsParameters.Add("Specification", Data.BoxSize);

                // Falls back in three steps: the order's own value if non-zero, else the setting
                // if non-zero, else "4". For example, order 0 with setting 2 sends "2", and both 0
                // send "4".
                if (Data.ScheduledPickupTime == 0)
                {
                    if (_settingService.GetSetting().ECPaySetting.ScheduledPickupTime != 0)
                    {
                        logisticsParameters.Add("ScheduledPickupTime", _settingService.GetSetting().ECPaySetting.ScheduledPickupTime.ToString());
                    }
                    else
                    {
                        logisticsParameters.Add("ScheduledPickupTime", "4");
                    }
                }
                else
                {
                    logisticsParameters.Add("ScheduledPickupTime", Data.ScheduledPickupTime.ToString());
                }
                logisticsParameters.Add("ScheduledDeliveryTime", "4");
                // BoxValue is formatted without decimals, while Specification takes BoxSize as
                // stored.
                logisticsParameters.Add("PackageCount", Data.BoxValue.ToString("0"));
                logisticsParameters.Add("TradeDesc", "Nothing");

                logisticsParameters.Add("ServerReplyURL", _appSetting.domain + "Payment/LogisticsInfo");
                // HOME shipments return to LogisticsResult, which saves AllPayLogisticsID and
                // BookingNote but not the CVS numbers.
                logisticsParameters.Add("ClientReplyURL", _appSetting.domain + "Payment/LogisticsResult");
                logisticsParameters.Add("LogisticsC2CReplyURL", _appSetting.domain + "Payment/LogisticsServerResult");

                logisticsParameters.Add("Remark", "");
                logisticsParameters.Add("PlatformID", _appSetting.ECPaySetting.商店代號);
            }



            // Signed with the 綠界物流 key and IV, passing 2, over whatever the chosen branch added.
            logisticsParameters.Add("CheckMacValue", _payService.BuildCheckMacValue(_appSetting.ECPaySetting.綠界物流HashKey, _appSetting.ECPaySetting.綠界物流HashIV, logisticsParameters, 2));


            ViewData["parameters"] = logisticsParameters;
            return View();
        }

        /// <summary>
        /// Builds the signed print form for several shipments. Key is a comma-separated list of
        /// order keys, e.g. "12,15" becomes [12, 15], and an empty or non-numeric segment makes
        /// int.Parse throw.
        /// </summary>
        [Authorize]
        public IActionResult LogisticsPrint(string Key)
        {
            string[] KeyList = Key.Split(",");
            List<int> Keys = new List<int>();
            foreach (string key in KeyList)
            {
                Keys.Add(int.Parse(key));
            }
            var orderMaster = _context.OrderMaster.Where(e => Keys.Contains(e.OrderMasterKey)).ToList();
            // Ids are joined in the order the query returns rows, which need not follow Key; an
            // order without an id adds an empty segment.
            var greenWorldOrderNo = string.Join(",", orderMaster.Select(e => e.AllPayLogisticsID));
            Dictionary<string, string> logisticsParameters = new Dictionary<string, string>();
            logisticsParameters.Add("MerchantID", _appSetting.ECPaySetting.商店代號);
            logisticsParameters.Add("AllPayLogisticsID", greenWorldOrderNo);
            logisticsParameters.Add("PlatformID", "");
            logisticsParameters.Add("CheckMacValue", _payService.BuildCheckMacValue(_appSetting.ECPaySetting.綠界物流HashKey, _appSetting.ECPaySetting.綠界物流HashIV, logisticsParameters, 2));
            ViewData["parameters"] = logisticsParameters;
            return View();
        }

        /// <summary>
        /// CVS print form; it also sends CVSPaymentNo and CVSValidationNo, joined from the same
        /// list as AllPayLogisticsID, so position i in each list refers to the same order.
        /// </summary>
        [Authorize]
        public IActionResult LogisticsPrintC2C(string Key)
        {
            string[] KeyList = Key.Split(",");
            List<int> Keys = new List<int>();
            foreach (string key in KeyList)
            {
                Keys.Add(int.Parse(key));
            }
            var orderMaster = _context.OrderMaster.Where(e => Keys.Contains(e.OrderMasterKey)).ToList();
            // First throws if no key matched; the view gets C2CSelect from this first order only.
            OrderMaster data = orderMaster.First();
            ViewData["C2CSelect"] = data.C2CSelect;
            var greenWorldOrderNo = string.Join(",", orderMaster.Select(e => e.AllPayLogisticsID));
            var CVSPaymentNo = string.Join(",", orderMaster.Select(e => e.CVSPaymentNo));
            var CVSValidationNo = string.Join(",", orderMaster.Select(e => e.CVSValidationNo));
            Dictionary<string, string> logisticsParameters = new Dictionary<string, string>();
            logisticsParameters.Add("MerchantID", _appSetting.ECPaySetting.商店代號);
            logisticsParameters.Add("AllPayLogisticsID", greenWorldOrderNo);
            logisticsParameters.Add("CVSPaymentNo", CVSPaymentNo);
            // string.Join turns null into an empty segment, so this check fails only for a single
            // order without a validation number ("" versus "," for two such orders); either way
            // the key appears in the MAC input.
            if (!string.IsNullOrEmpty(CVSValidationNo))
            {
                logisticsParameters.Add("CVSValidationNo", CVSValidationNo);
            }
            else
            {
                logisticsParameters.Add("CVSValidationNo", "");
            }


            logisticsParameters.Add("PlatformID", "");
            logisticsParameters.Add("CheckMacValue", _payService.BuildCheckMacValue(_appSetting.ECPaySetting.綠界物流HashKey, _appSetting.ECPaySetting.綠界物流HashIV, logisticsParameters, 2));
            ViewData["parameters"] = logisticsParameters;
            return View();
        }

        /// <summary>
        /// Server status notice for a shipment: it logs the bound payload, then rejects it with 400
        /// unless the MAC recomputes.
        /// </summary>
        [AllowAnonymous]
        public IActionResult LogisticsInfo(LogisticsInfoReturn result)
        {
            try
            {
                Log.Error("[" + nameof(LogisticsInfo) + "] " + JsonSerializer.Serialize(result));
            }
            catch (Exception ex)
            {
                Log.Error(ex.ToString());
            }
            // Hashes every LogisticsInfoReturn property except CheckMacValue (null as empty
            // string, MD5, 綠界物流 key/IV), so the model must declare exactly the fields ECPay signs;
            // a field posted but not declared, or declared but not posted, changes the hash.
            string checkMacValue = FluentEcpay.CheckMac.GetValue(
                typeof(LogisticsInfoReturn).GetProperties()
                .Where(property => property.Name != nameof(LogisticsInfoReturn.CheckMacValue))
                .ToDictionary(
                    property => property.Name,
                    property =>
                    {
                        var value = property.GetValue(result);
                        return (value?.ToString() ?? string.Empty);
                    }),
                _appSetting.ECPaySetting.綠界物流HashKey,
                _appSetting.ECPaySetting.綠界物流HashIV, EHashAlgorithm.MD5);

            if (result.CheckMacValue != checkMacValue)
                return BadRequest();

            // Read before the status update; it supplies the key for the return job below and is
            // null if no order has this OrderNo.
            var orgData = _context.OrderMaster.Where(e => e.OrderNo == result.MerchantTradeNo).FirstOrDefault();

            // Every verified notice, whatever its code, copies RtnMsg into ShipStatusName with an
            // immediate batch update.
            _context.OrderMaster.Where(e => e.OrderNo == result.MerchantTradeNo).Update(e => new OrderMaster { ShipStatusName = result.RtnMsg });





            // On arrival the order moves to StatusCode 3 with ShipToDate set. SaveChanges writes
            // only the properties changed here, so the ShipStatusName update above is not
            // overwritten.
            if (result.RtnCode == 3022 || result.RtnCode == 2067)//到店(超商已收到貨品，訂單已轉交買家取貨)
            {
                var orderMaster = _context.OrderMaster.Where(e => e.OrderNo == result.MerchantTradeNo).FirstOrDefault();
                if (orderMaster != null)
                {
                    var ShipToDate = DateTime.Now;
                    orderMaster.StatusCode = 3;
                    orderMaster.ShipToDate = ShipToDate;
                    orderMaster.LastUpdateTime = ShipToDate;
                    if (orderMaster.PayType == 5)
                    {
                        orderMaster.IsPay = true;
                        orderMaster.PayTime = ShipToDate;
                    }
                    _context.SaveChanges();
                    if (orderMaster.PayType == 5)
                    {
                        // Queued only after SaveChanges, so the job sees the committed paid state;
                        // Hangfire stores the method call with its key argument.
                        BackgroundJob.Enqueue(() => _orderInfoService.SendOrderPayInfo(orderMaster.OrderMasterKey));
                    }
                }

            }
            else if (result.RtnCode == 3032 || result.RtnCode == 2068)//退貨(包裹配達逾時或配送不成功經取消配送，逆物流至賣家完成退貨)
            {
                // Return codes set StatusCode 2 directly in the database and queue
                // SendOrderOutStockInfo for the order read before the update.
                _context.OrderMaster.Where(e => e.OrderNo == result.MerchantTradeNo).Update(e => new OrderMaster { StatusCode = 2, LastUpdateTime = DateTime.Now });
                BackgroundJob.Enqueue(() => _orderInfoService.SendOrderOutStockInfo(orgData.OrderMasterKey));
            }
            // Any verified notice, including codes not handled above, is acknowledged with "1|OK".
            return new OkObjectResult("1|OK");
        }


        /// <summary>
        /// Acknowledges the LogisticsC2CReplyURL set in Logistics with "1|OK" without reading or
        /// storing anything.
        /// </summary>
        [AllowAnonymous]
        public IActionResult LogisticsServerResult()
        {


            return new OkObjectResult("1|OK");
        }

        /// <summary>
        /// Browser return after a CVS shipment is created; the MAC check matches LogisticsInfo's.
        /// RtnCode "300" saves AllPayLogisticsID, CVSPaymentNo, CVSValidationNo and BookingNote on
        /// the order matched by OrderNo, while other codes change nothing and still render the
        /// view.
        /// </summary>
        [AllowAnonymous]
        public IActionResult LogisticsResultStore(LogisticsReturnHome result)
        {
            string checkMacValue = FluentEcpay.CheckMac.GetValue(
                typeof(LogisticsReturnHome).GetProperties()
                .Where(property => property.Name != nameof(LogisticsReturnHome.CheckMacValue))
                .ToDictionary(
                    property => property.Name,
                    property =>
                    {
                        var value = property.GetValue(result);
                        return (value?.ToString() ?? string.Empty);
                    }),
                _appSetting.ECPaySetting.綠界物流HashKey,
                _appSetting.ECPaySetting.綠界物流HashIV, EHashAlgorithm.MD5);

            if (result.CheckMacValue != checkMacValue)
                return BadRequest();
            if (result.RtnCode == "300")
            {
                _context.OrderMaster.Where(e => e.OrderNo == result.MerchantTradeNo)
                    .Update(e => new OrderMaster
                    {
                        AllPayLogisticsID = result.AllPayLogisticsID,
                        CVSPaymentNo = result.CVSPaymentNo,
                        CVSValidationNo = result.CVSValidationNo,
                        BookingNote = result.BookingNote
                    });
                _context.SaveChanges();
            }

            return View();
        }

        /// <summary>
        /// HOME counterpart of LogisticsResultStore: on "300" it stores only AllPayLogisticsID and
        /// BookingNote, and it logs the payload after the update instead of before the MAC check.
        /// </summary>
        [AllowAnonymous]
        public IActionResult LogisticsResult(LogisticsReturnHome result)
        {
            string checkMacValue = FluentEcpay.CheckMac.GetValue(
                typeof(LogisticsReturnHome).GetProperties()
                .Where(property => property.Name != nameof(LogisticsReturnHome.CheckMacValue))
                .ToDictionary(
                    property => property.Name,
                    property =>
                    {
                        var value = property.GetValue(result);
                        return (value?.ToString() ?? string.Empty);
                    }),
                _appSetting.ECPaySetting.綠界物流HashKey,
                _appSetting.ECPaySetting.綠界物流HashIV, EHashAlgorithm.MD5);

            if (result.CheckMacValue != checkMacValue)
                return BadRequest();
            if (result.RtnCode == "300")
            {
                _context.OrderMaster.Where(e => e.OrderNo == result.MerchantTradeNo)
                    .Update(e => new OrderMaster
                    {
                        AllPayLogisticsID = result.AllPayLogisticsID,
                        BookingNote = result.BookingNote
                    });
                _context.SaveChanges();
            }

            try
            {
                Log.Error("[LogisticsResult] " + JsonSerializer.Serialize(result));
            }
            catch (Exception ex)
            {
                Log.Error(ex.ToString());
            }
            return View();
        }
        #endregion

        #region 開立發票
        /// <summary>
        /// Obsolete with error set to true, so any call to it fails to compile. The invoice data is
        /// serialized to JSON, URL-encoded and encrypted with the 綠界電子發票 key and IV into Data, and
        /// the whole request is posted as JSON to InvoiceUrl.
        /// </summary>
        [Obsolete("移往服務", true)]
        private ViewReturnModel OpenInvoiceService(int Key)
        {
            ViewReturnModel viewReturnModel = new ViewReturnModel();
            try
            {
                var client = _httpClientFactory.CreateClient();
                OrderMaster OrderData = _context.OrderMaster.Where(e => e.OrderMasterKey == Key).FirstOrDefault();
                List<OrderDetail> detail = _context.OrderDetail.Where(e => e.OrderMasterId == OrderData.OrderMasterId).ToList();
                InvoiceParameter invoiceParameter = new InvoiceParameter();

                //Header
                invoiceParameter.RqHeader = new InvoiceParameterHeader();
                invoiceParameter.MerchantID = _appSetting.ECPaySetting.金流商店代號;
                invoiceParameter.RqHeader.Timestamp = DateTimeOffset.UtcNow.ToUnixTimeSeconds().ToString();
                invoiceParameter.RqHeader.Revision = "3.2.7";

                //data
                InvoiceParameterData invoiceParameterData = new InvoiceParameterData();
                invoiceParameterData.Items = new List<InvoiceParameterItem>();
                invoiceParameterData.MerchantID = _appSetting.ECPaySetting.金流商店代號;
                invoiceParameterData.RelateNumber = OrderData.OrderNo;
                invoiceParameterData.CustomerName = OrderData.Contactor;
                invoiceParameterData.CustomerIdentifier = OrderData.Tax;
                invoiceParameterData.CustomerAddr = OrderData.InvoiceZipCode + OrderData.InvoiceAddress;
                invoiceParameterData.CustomerPhone = OrderData.Phone1;
                invoiceParameterData.CustomerEmail = OrderData.EMail;
                // Print is "1" for paper invoices and is forced to "1" whenever Tax is non-empty,
                // even for a non-paper order.
                if (OrderData.IsPaperInvoice)
                {
                    invoiceParameterData.Print = "1";
                }
                else
                {
                    invoiceParameterData.Print = "0";
                }

                if (!string.IsNullOrEmpty(OrderData.Tax))
                {
                    invoiceParameterData.Print = "1";
                }
                invoiceParameterData.Donation = "0";
                invoiceParameterData.CarrierType = "";
                invoiceParameterData.CarrierNum = "";
                invoiceParameterData.TaxType = "1";
                invoiceParameterData.SpecialTaxType = "0";
                // SalesAmount is the stored Total formatted without decimals.
                invoiceParameterData.SalesAmount = OrderData.Total.ToString("0");
                invoiceParameterData.InvoiceRemark = "";
                invoiceParameterData.InvType = "07";

                foreach (OrderDetail item in detail)
                {
                    invoiceParameterData.Items.Add(new InvoiceParameterItem { ItemName = item.ProductName, ItemCount = (int)item.Qty, ItemWord = "個", ItemPrice = item.UnitPrice, ItemAmount = item.Total2 });
                }
                // A shipping item is added only when ShipPay minus ShipPayDiscount is positive:
                // 100 and 40 give one item of 60, while 50 and 50 add none.
                if (OrderData.ShipPay - OrderData.ShipPayDiscount > 0)
                {
                    invoiceParameterData.Items.Add(new InvoiceParameterItem { ItemName = "運費", ItemCount = 1, ItemWord = "個", ItemPrice = OrderData.ShipPay - OrderData.ShipPayDiscount, ItemAmount = OrderData.ShipPay - OrderData.ShipPayDiscount });
                }

                string DataString = JsonSerializer.Serialize(invoiceParameterData);
                DataString = WebUtility.UrlEncode(DataString);
                invoiceParameter.Data = EncryptTool.Encrypt(_appSetting.ECPaySetting.綠界電子發票HashKey, _appSetting.ECPaySetting.綠界電子發票HashIV, DataString);

                string postData = JsonSerializer.Serialize(invoiceParameter);

                HttpRequestMessage httpRequestMessage = new HttpRequestMessage(HttpMethod.Post, _appSetting.ECPaySetting.InvoiceUrl);
                httpRequestMessage.Content = new StringContent(postData, Encoding.UTF8, "application/json");
                var httpResponse = client.SendAsync(httpRequestMessage);

                InvoiceReturn invoiceReturn = Newtonsoft.Json.JsonConvert.DeserializeObject<InvoiceReturn>(httpResponse.Result.Content.ReadAsStringAsync().Result);

                // There are two levels of success. TransCode 1 means Data can be decrypted, and
                // the decrypted, URL-decoded RtnCode "1" means the invoice was issued; only then
                // are InvoiceNo, InvoiceDate and RandomNumber written to the order.
                if (invoiceReturn.TransCode == 1)
                {
                    string DecryptData = EncryptTool.Decrypt(_appSetting.ECPaySetting.綠界電子發票HashKey, _appSetting.ECPaySetting.綠界電子發票HashIV, invoiceReturn.Data);

                    DecryptData = WebUtility.UrlDecode(DecryptData);
                    var invoiceReturnData = Newtonsoft.Json.JsonConvert.DeserializeObject<InvoiceReturnData>(DecryptData);

                    if (invoiceReturnData.RtnCode != "1") //開立發票失敗
                    {
                        viewReturnModel.Result = false;
                        viewReturnModel.Message = invoiceReturnData.RtnMsg;
                        return viewReturnModel;
                    }
                    viewReturnModel.Result = true;
                    viewReturnModel.Message = invoiceReturn.TransMsg;
                    _context.OrderMaster.Where(e => e.OrderMasterKey == Key)
                        .Update(e => new OrderMaster
                        {
                            InvoiceNo = invoiceReturnData.InvoiceNo,
                            InvoiceDate = invoiceReturnData.InvoiceDate,
                            InvoiceRandonNo = invoiceReturnData.RandomNumber
                        });
                    _context.SaveChanges();


                }
                viewReturnModel.Result = true;
            }
            catch (Exception ex)
            {
                ex.ToString();
                viewReturnModel.Result = false;
            }
            return viewReturnModel;
        }
        #endregion

        #region 付款完成
        /// <summary>
        /// Marks the order named in CustomField1 as paid, storing StatusCode 1, IsPay, the current
        /// PayTime, the callback's CheckMacValue and TradeNo, and gwsr as CreditRefundID, then
        /// queues SendOrderPayInfo. Any exception is logged and rethrown, so the calling callback
        /// does not send "1|OK".
        /// </summary>
        private void PaymentCompleted(IFormCollection result, int PayType)
        {

            try
            {
                int OrderKey = int.Parse(result["CustomField1"]);
                int CreditRefundID = 0;
                // gwsr is optional; when it is absent or not an integer, CreditRefundID stays 0.
                if (!string.IsNullOrEmpty(result["gwsr"]))
                {
                    int.TryParse(result["gwsr"], out CreditRefundID);
                }
                // A separate context built from _dbOptions runs the batch update and is disposed
                // right after; the EF Plus Update executes immediately, so no SaveChanges call
                // follows.
                using (BrabeTiaContext _context2 = new BrabeTiaContext(_dbOptions))
                {
                    _context2.OrderMaster.Where(e => e.OrderMasterKey == OrderKey)
                                      .Update(e => new OrderMaster
                                      {
                                          StatusCode = 1,
                                          IsPay = true,
                                          PayTime = DateTime.Now,
                                          CheckMacValue2 = result["CheckMacValue"],
                                          CreditRefundID = CreditRefundID,
                                          TradeNo = result["TradeNo"],
                                      });
                }



                // Queued only after the update has completed, with just the order key stored for
                // the job.
                BackgroundJob.Enqueue(() => _orderInfoService.SendOrderPayInfo(OrderKey));
                return;

            }
            catch (Exception e)
            {
                Log.Error(e.ToString());
                throw;
            }
        }
        #endregion
    }
}
