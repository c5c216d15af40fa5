/*
 * Takes an anonymous contact form post, checks its reCAPTCHA token with a verification endpoint
 * and, if that passes, stores the message as a new QAndARecord and hands it to
 * SendLineResultMessage on the contact-us service. ReciveContactUs calls GoogleValidate first, and
 * only a true result leads to the database write. Every outcome ends in a redirect to a result
 * page: ok once the record is saved and the service call returns, error when verification fails or
 * when the save or the send throws.
 */
using BrabeTia.Common;
using BrabeTia.Context;
using BrabeTia.Models;
using BrabeTia.Models.Googles;
using BrabeTia.Models.WebSites;
using BrabeTia.Service.Core;
using BrabeTia.Service.WebSites.InterFaces;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text.Json;
using System.Threading.Tasks;

namespace BrabeTia.Public.Controllers
{
    public class ContactUsController : Controller
    {
        SettingService _settingService;
        private BrabeTiaContext _context;
        private ICartService _cartState;
        private UserService _userService;
        private ILogger<ContactUsController> _logger;
        private DbContextOptions<BrabeTiaContext> _dbOptions;
        private System.Net.Http.IHttpClientFactory _clientFactory;
        private IContactUsService _contactUsService;
        private Microsoft.Extensions.Configuration.IConfiguration _configuration;
        public ContactUsController(
          SettingService settingService
          , BrabeTiaContext context
          , ICartService cartState
          , UserService userService
          , ILogger<ContactUsController> logger
          , DbContextOptions<BrabeTiaContext> dbOptions
          , System.Net.Http.IHttpClientFactory clientFactory
          , IContactUsService contactUsService
          , Microsoft.Extensions.Configuration.IConfiguration configuration
          )
        {
            _settingService = settingService;
            _context = context;
            _cartState = cartState;
            _userService = userService;
            _logger = logger;
            _dbOptions = dbOptions;
            _clientFactory = clientFactory;
            _contactUsService = contactUsService;
            _configuration = configuration;
        }
        [AllowAnonymous]
        public async Task<IActionResult> ReciveContactUs(QAndARecord data)
        {
            if (await GoogleValidate())
            {
                try
                {
                    // A context is built from the injected options and disposed at the end of this
                    // block. Inside it, this local _context hides the injected field.
                    using (BrabeTiaContext _context = new BrabeTiaContext(_dbOptions))
                    {
                        // Only the text fields come from the posted data. The key, both
                        // timestamps, QAType 1, IsHeader true, the empty creator Guids and
                        // MainQAndARecordKey 0 are set here, so any values the client posts for
                        // them are ignored.
                        var q = new QAndARecord()
                        {
                            QAndARecordId = Guid.NewGuid(),
                            CreatedTime = DateTime.Now,
                            LastUpdatedTime = DateTime.Now,
                            QATitle = data.QATitle,
                            ContactPhone = data.ContactPhone,
                            SexTitle = data.SexTitle,
                            ContactorName = data.ContactorName,
                            QAType = 1,
                            Email = data.Email,
                            QAContent = data.QAContent,
                            ExtContent1 = data.ExtContent1,
                            ExtContent2 = data.ExtContent2,
                            ExtContent3 = data.ExtContent3,
                            IsHeader = true,
                            CreatedBy = Guid.Empty,
                            LastUpdatedBy = Guid.Empty,
                            MainQAndARecordKey = 0,
                        };
                        _context.QAndARecord.Add(q);
                        // The record is saved before the message is sent. If the send throws, the
                        // record stays stored but the user is still redirected to the error page.
                        _context.SaveChanges();

                        _contactUsService.SendLineResultMessage(q);
                    }
                    return Redirect("/public/contactus/result/ok");
                }
                catch (Exception e)
                {
                    _logger.LogError(e, "新增聯絡我們失敗");
                    return Redirect("/public/contactus/result/error");
                }
            }
            else
            {
                // A failed or unsuccessful verification lands here without touching the database.
                return Redirect("/public/contactus/result/error");
            }
        }
        /// <summary>
        /// Reads the g-recaptcha-response form field and sends it, with the secret, as query
        /// parameters in a GET to the siteverify path under the OutsideServices configuration
        /// value. The result is the success flag from the JSON reply, or false when the HTTP status
        /// is not a success code.
        /// </summary>
        private async Task<bool> GoogleValidate()
        {
            string response = (string)HttpContext.Request.Form["g-recaptcha-response"];
            bool Valid = false;
            //**VALID RECAPTCHA**//
            var ValidateReCAPTCHA = new HttpRequestMessage(HttpMethod.Get, _configuration["OutsideServices"] + "/recaptcha/api/siteverify?secret=" + Constants.googleprivatekey + "&response=" + response);
            var client = _clientFactory.CreateClient();
            var valItems = await client.SendAsync(ValidateReCAPTCHA);
            if (valItems.IsSuccessStatusCode)
            {
                using (var responseStream = await valItems.Content.ReadAsStreamAsync())
                {
                    // Default JsonSerializer options match property names case-sensitively, so the
                    // success member must match the reply's field name exactly.
                    var jsonDocument = await JsonSerializer.DeserializeAsync<GoogleReCAPTCHAValidate>(responseStream);
                    Valid = jsonDocument.success;
                }
            }
            return Valid;
        }
    }
}
