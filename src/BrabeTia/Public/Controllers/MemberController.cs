/*
 * Checks a posted account and password with ASP.NET Core Identity, issues the sign-in cookie and
 * redirects.
 */
using BrabeTia.Models.Core;
using Microsoft.AspNetCore.Identity;
using Microsoft.AspNetCore.Mvc;

namespace BrabeTia.Public.Controllers
{
    /// <summary>
    /// Signs members in from the form of /public/login; a Blazor circuit cannot set the cookie.
    /// </summary>
    public class MemberController(SignInManager<UserInfo> signInManager) : Controller
    {
        [HttpPost("/public/login")]
        [AllowAnonymous]
        public async Task<IActionResult> Login(string account, string password, string returnUrl)
        {
            // The account text is tried first as an e-mail address and then as a user name.
            var user = await signInManager.UserManager.FindByEmailAsync(account ?? "")
                ?? await signInManager.UserManager.FindByNameAsync(account ?? "");
            // isPersistent true keeps the cookie across browser sessions; lockoutOnFailure false
            // means failed tries don't count toward lockout.
            var result = user == null ? Microsoft.AspNetCore.Identity.SignInResult.Failed : await signInManager.PasswordSignInAsync(user, password ?? "", true, false);
            if (!result.Succeeded)
                return LocalRedirect("/public/login?error=1&returnUrl=" + Uri.EscapeDataString(returnUrl ?? ""));
            // LocalRedirect throws for a non-local URL, so an empty or non-local returnUrl is
            // replaced by /Public/Member.
            return LocalRedirect(string.IsNullOrEmpty(returnUrl) || !Url.IsLocalUrl(returnUrl) ? "/Public/Member" : returnUrl);
        }
    }
}
