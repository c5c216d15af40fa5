/*
 * Handles a posted form that marks one of the signed-in member's orders with a back request, but
 * only after checking the reCAPTCHA token with the verify service. BackApply calls GoogleValidate
 * first, then opens its own database context from _dbOptions and runs batch updates on the order
 * whose key and owner match. On success it redirects to the order's result page. A failed check or
 * any exception redirects to the error page instead.
 */
using BrabeTia.Common;
using BrabeTia.Context;
using BrabeTia.Models.Googles;
using BrabeTia.Service.Core;
using BrabeTia.Service.WebSites.InterFaces;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using System;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text.Json;
using System.Threading.Tasks;
using Z.EntityFramework.Plus;

namespace BrabeTia.Public.Controllers
{
    public class OrderController : Controller
    {
        SettingService _settingService;
        private BrabeTiaContext _context;
        private ICartService _cartState;
        private UserService _userService;
        private ILogger<ContactUsController> _logger;
        private DbContextOptions<BrabeTiaContext> _dbOptions;
        private System.Net.Http.IHttpClientFactory _clientFactory;
        private IConfiguration _configuration;
        public OrderController(
          SettingService settingService
          , BrabeTiaContext context
          , ICartService cartState
          , UserService userService
          , ILogger<ContactUsController> logger
          , DbContextOptions<BrabeTiaContext> dbOptions
            , IHttpClientFactory clientFactory
            , IConfiguration configuration
          )
        {
            _settingService = settingService;
            _context = context;
            _cartState = cartState;
            _userService = userService;
            _logger = logger;
            _dbOptions = dbOptions;
            _clientFactory = clientFactory;
            _configuration = configuration;
        }
        [Authorize]
        public async Task<IActionResult> BackApply(BrabeTia.Models.Orders.OrderMaster data, string Retreat1)
        {
            // The check runs before any database work, so a failed or unverifiable token leaves
            // the order unchanged.
            if (await GoogleValidate())
            {
                try
                {
                    // With no current user the key falls back to 0, so the filters below match
                    // only orders whose NumberInfoKey is 0.
                    var memberKey = _userService.getCurrentUser()?.MemberKey ?? 0;
                    using (BrabeTiaContext _context = new BrabeTiaContext(_dbOptions))
                    {
                        // Browsers post "on" for a checked checkbox, so Retreat is set only when
                        // the box was ticked and is never cleared here.
                        if (Retreat1 == "on")
                        {
                            // The Z.EntityFramework.Plus Update runs as an UPDATE statement in the
                            // database instead of going through tracked entities.
                            _context.OrderMaster.Where(e => e.OrderMasterKey == data.OrderMasterKey && e.NumberInfoKey == memberKey)
                                .Update(e => new BrabeTia.Models.Orders.OrderMaster() { Retreat = true });
                        }
                        // Filtering on memberKey as well as the order key stops a member from
                        // changing someone else's order. StatusCode becomes 5 and both timestamps
                        // get the same server time.
                        _context.OrderMaster.Where(e => e.OrderMasterKey == data.OrderMasterKey && e.NumberInfoKey == memberKey)
                            .Update(e => new BrabeTia.Models.Orders.OrderMaster()
                            {
                                BackReason = data.BackReason
                                 ,LastUpdateTime= DateTime.Now
                                 , BackApplyTime = DateTime.Now
                                 ,StatusCode = 5
                            });
                        _context.SaveChanges();
                    }
                    return Redirect($"/Public/backapply/result/{data.OrderMasterKey}");
                }
                catch (Exception e)
                {
                    // Any failure, including database errors, is logged and sent to the error page
                    // rather than shown to the user.
                    _logger.LogError(e, "退貨申請失敗");
                    return Redirect("/public/error");
                }
            }
            else
            {
                return Redirect("/public/error");
            }
        }

        private async Task<bool> GoogleValidate()
        {
            // Reads the token that the reCAPTCHA widget posts with the form.
            string response = (string)HttpContext.Request.Form["g-recaptcha-response"];
            bool Valid = false;
            //**VALID RECAPTCHA**//
            var ValidateReCAPTCHA = new HttpRequestMessage(HttpMethod.Get, _configuration["OutsideServices"] + "/recaptcha/api/siteverify?secret=" + Constants.googleprivatekey + "&response=" + response);
            var client = _clientFactory.CreateClient();
            var valItems = await client.SendAsync(ValidateReCAPTCHA);
            // A non-success HTTP status leaves Valid false, so the request is rejected.
            if (valItems.IsSuccessStatusCode)
            {
                using (var responseStream = await valItems.Content.ReadAsStreamAsync())
                {
                    var jsonDocument = await JsonSerializer.DeserializeAsync<GoogleReCAPTCHAValidate>(responseStream);
                    Valid = jsonDocument.success;
                }
            }
            return Valid;
        }
    }
}
