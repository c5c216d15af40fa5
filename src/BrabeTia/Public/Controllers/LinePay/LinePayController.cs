/*
 * Sets up an MVC controller with the site settings, the database context, an HTTP client factory
 * and the order-info service, all supplied by dependency injection; the controller declares no
 * actions of its own.
 */
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.RazorPages;
using System.Web;
using Microsoft.Extensions.Options;
using Microsoft.AspNetCore.Hosting.Server;
using BrabeTia.Models.Core;
using BrabeTia.Service.Core;
using BrabeTia.Service.Orders;
using BrabeTia.Service.Orders.InterFaces;
using BrabeTia.Context;
using System.Net.Http;

using Newtonsoft.Json;
using System.Text.Json;
using Microsoft.AspNetCore.DataProtection;

namespace BrabeTia.Public.Controllers.LinePay
{
    public class LinePayController : Controller
    {
        private AppSetting _appSetting;
        private SettingService _settingService;
        private BrabeTiaContext _context;
        private IHttpClientFactory _httpClientFactory;
        private IOrderInfoService _orderInfoService;

        public LinePayController(SettingService settingService,
            BrabeTiaContext context,
            IHttpClientFactory httpClientFactory,
            IOrderInfoService orderInfoService)
        {
            _settingService = settingService;
            // The settings are fetched once per controller instance and kept in _appSetting, while
            // the other fields simply hold the injected services.
            _appSetting = _settingService.GetSetting();
            _context = context;
            _httpClientFactory = httpClientFactory;
            _orderInfoService = orderInfoService;
        }
    }
}
