/*
 * Serves small helper endpoints to the public site: an HTML header fragment chosen by login state,
 * a cart count for the signed-in member, a JavaScript snippet listing stylesheets for the TinyMCE
 * editor, and zone options for a city key. Site settings are read from the settings service on
 * each call. The cart count depends on GetUser resolving the signed-in identity to a user row with
 * a member key, after which the cart service is refreshed and then read.
 */
using MudBlazor;
using BrabeTia.Models;
using BrabeTia.Models.Core;
using BrabeTia.Models.Orders;
using BrabeTia.Service.Core;
using BootstrapBlazor.Components;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Options;
using System;
using System.Linq;
using System.Security.Claims;
using BrabeTia.Service.WebSites.InterFaces;
using BrabeTia.Service.Commons.Interface;
using BrabeTia.Service.Orders.InterFaces;
using BrabeTia.Context;
using Microsoft.EntityFrameworkCore;
using Z.EntityFramework.Plus;

namespace BrabeTia.Public.Controllers
{
    public class ToolController : Controller
    {
        private SettingService _settingService;
        private BrabeTiaContext _context;
        private ICartService _cartState;
        private UserService _userService;
        private IOptionService _optionsService;
        public ToolController(SettingService settingService,
            BrabeTiaContext context,
            ICartService cartState,
            UserService userService,
            IOptionService optionsService)
        {
            _settingService = settingService;
            _context = context;
            _cartState = cartState;
            _userService = userService;
            _optionsService = optionsService;
        }

        /// <summary>
        /// Returns the raw header markup from settings as text/html: signed-in visitors get the
        /// AuthedRight variant and everyone else gets the Right variant.
        /// </summary>
        public IActionResult Index()
        {
            string headerStr = "";
            if (this.User.Identity.IsAuthenticated)
            {
                headerStr = _settingService.GetSetting().HeaderSetting.AuthedRight;
            }
            else
            {
                headerStr = _settingService.GetSetting().HeaderSetting.Right;
            }
            return this.Content(headerStr, "text/html");
        }

        /// <summary>
        /// Anonymous callers get a JSON body with both counts at zero; only an authenticated user
        /// whose member key is present and positive gets a computed Cars value.
        /// </summary>
        [AllowAnonymous]
        public IActionResult GetUserData()
        {
            int count = 0;
            int gcount = 0;
            if (this.User.Identity.IsAuthenticated)
            {
                var user = GetUser();
                if (user?.MemberKey != null && user.MemberKey > 0)
                {
                    // The cart is refreshed for the member before it is read, so the count comes
                    // from the state Refresh leaves behind.
                    _cartState.Refresh(user.MemberKey.Value);
                    var cars = _cartState.GetShopCars(user.MemberKey.Value);
                    // 一般商品
                    {
                        // Items without a group id count one each, while grouped items count once
                        // per distinct group id; for example, two loose items plus three items in
                        // group 5 and one in group 8 give 2 + 2 = 4.
                        count = cars.Where(e => !e.ShopCarGroupId.HasValue).Count();
                        count += cars.Where(e => e.ShopCarGroupId.HasValue).GroupBy(e => e.ShopCarGroupId).Count();
                    }
                }
            }
            return Json(new
            {
                Cars = count,
                GCars = gcount,
            });
        }

        [Authorize]
        public IActionResult GetTinyMceCss()
        {
            // Builds a script that assigns a stylesheet array to the global tinyobj; a non-empty
            // TinyMceCsses setting is inserted verbatim, so it must itself be a valid JavaScript
            // array expression, otherwise the built-in list is used.
            string cssStr = @"var tinyobj = ";

            if (!string.IsNullOrEmpty(_settingService.GetSetting().TinyMceCsses))
            {
                cssStr += _settingService.GetSetting().TinyMceCsses;
            }
            else
            {
                cssStr += @"[
                            '_content/MudBlazor/MudBlazor.min.css?v=5.1.2',
                            '/_content/BrabeTia.Shares/backend/js/contentbuilder/assets/minimalist-blocks/content.css',
                            '/_content/BrabeTia.Shares/backend/js/contentbuilder/contentbuilder.css',
                            'https://fonts.googleapis.com/css?family=Lato:300,300i,400,400i',
                            '/_content/BrabeTia.Shares/backend/css/bootstrap.min.css',
                            '/_content/BrabeTia.Shares/backend/css/font-awesome.css',
                            '/uploads/edweb/assets/css/style.css',
                            '/uploads/edweb/assets/css/skins/skin-demo-17.css',
                            '/uploads/edweb/assets/css/demos/demo-17.css',
                            '/uploads/edweb/assets/css/demos/demo-10.css',
                            '/uploads/edweb/assets/css/custom.css'
                        ]";
            }

            // The closing semicolon ends the assignment in either branch, giving text of the form
            // var tinyobj = [...]; served as application/javascript.
            cssStr += ";";

            return this.Content(cssStr, "application/javascript");
        }

        /// <summary>
        /// Looks up the signed-in user by the integer in the NameIdentifier claim and projects it
        /// into a UserInfo, taking UserIconPath from the first UserData row whose UserId matches
        /// the user's UserInfoId, or null if there is none; returns null when no user has that id.
        /// </summary>
        protected UserInfo GetUser()
        {
            string userid = this.User.Claims
                            .Where(c => c.Type == System.Security.Claims.ClaimTypes.NameIdentifier)
                            .Select(c => c.Value)
                            .FirstOrDefault();
            // int.Parse throws if the claim is missing or not a whole number; the caller in this
            // class checks IsAuthenticated before calling.
            var user = (from a in _context.Users
                        let iconPath = _context.UserData.Where(b1 => b1.UserId == a.UserInfoId).Select(b1 => b1.UserIconFileName).FirstOrDefault()
                        where a.Id == int.Parse(userid)
                        select new UserInfo
                        {
                            Id = a.Id,
                            CanLogin = a.CanLogin,
                            CompanyListId = a.CompanyListId,
                            Email = a.Email,
                            JobTitle = a.JobTitle,
                            EmpName = a.EmpName,
                            PhoneNumber = a.PhoneNumber,
                            UserInfoId = a.UserInfoId,
                            UserIconPath = iconPath,
                            UserNo = a.UserNo,
                            UserName = a.UserName,
                            MemberId = a.MemberId,
                            MemberKey = a.MemberKey,
                        }).FirstOrDefault();

            return user;
        }

        /// <summary>
        /// Requires a valid antiforgery token, then returns as JSON whatever the option service
        /// gives for the city key.
        /// </summary>
        [ValidateAntiForgeryToken]
        public IActionResult GetZones(int key)
        {
            return Json(this._optionsService.GetZonesByCity(key));
        }
    }
}
