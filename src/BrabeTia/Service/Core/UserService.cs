/*
 * Finds the signed-in user in an HTTP request or an interactive circuit. It prefers an
 * authenticated HttpContext user, falls back to the AuthenticationStateProvider, and then reads
 * the Users row named by the NameIdentifier claim. The synchronous wrappers block on the async
 * versions.
 */
using System.Security.Claims;
using BrabeTia.Context;
using BrabeTia.Models.Core;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.EntityFrameworkCore;

namespace BrabeTia.Service.Core
{
    /// <summary>
    /// The signed-in user of the current circuit or request.
    /// </summary>
    public class UserService(IServiceProvider services, IDbContextFactory<BrabeTiaContext> dbContextFactory)
    {
        async Task<ClaimsPrincipal> GetPrincipalAsync()
        {
            var http = services.GetService<IHttpContextAccessor>()?.HttpContext;
            // An authenticated request user wins without asking the provider.
            if (http?.User?.Identity?.IsAuthenticated == true)
                return http.User;
            var auth = services.GetService<AuthenticationStateProvider>();
            if (auth == null)
                return http?.User ?? new ClaimsPrincipal();
            // If the provider throws InvalidOperationException, the request user or an empty
            // principal is returned instead.
            try
            {
                return (await auth.GetAuthenticationStateAsync()).User;
            }
            catch (InvalidOperationException)
            {
                return http?.User ?? new ClaimsPrincipal();
            }
        }

        public async Task<UserInfo> getCurrentUserAsync()
        {
            var principal = await GetPrincipalAsync();
            // A missing or non-numeric NameIdentifier means no user; for example, "42" gives id
            // 42.
            if (!int.TryParse(principal.FindFirstValue(ClaimTypes.NameIdentifier), out var id))
                return null;
            using var context = dbContextFactory.CreateDbContext();
            // Returns null when no row has that id.
            return context.Users.AsNoTracking().FirstOrDefault(e => e.Id == id);
        }

        public UserInfo getCurrentUser() => getCurrentUserAsync().GetAwaiter().GetResult();

        public async Task<bool> IsAuthAsync() => (await GetPrincipalAsync()).Identity?.IsAuthenticated == true;

        public bool IsAuth() => IsAuthAsync().GetAwaiter().GetResult();

        /// <summary>
        /// True only for the Admin role.
        /// </summary>
        public async Task<bool> IsManager() => (await GetPrincipalAsync()).IsInRole("Admin");
    }
}
