/*
 * Builds a bunit context for back-office pages on a running site's services. MudBlazor and
 * BootstrapBlazor are registered here, and other services fall back to a site scope in which the
 * seeded admin is signed in as Admin. The popover and dialog providers render first, so dialogs
 * that the pages open appear in the dialogs field.
 */
using System.Globalization;
using System.Security.Claims;
using BootstrapBlazor.Components;
using BrabeTia.Context;
using Bunit;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using MudBlazor;
using MudBlazor.Services;

namespace BrabeTia.Tests;

/// <summary>
/// Back-office pages rendered by bunit on the running site's services, with its admin signed in;
/// the dialogs they open show in a dialog provider beside them.
/// </summary>
public abstract class AdminPageTests : BunitContext, IAsyncLifetime
{
    protected readonly IServiceScope scope;
    protected readonly IRenderedComponent<MudDialogProvider> dialogs;

    protected AdminPageTests(SiteFactory site)
    {
        // Labels that the tests look for are zh-TW text, and the pages are expected to save rows
        // in the current culture, LCID 1028.
        CultureInfo.CurrentCulture = CultureInfo.CurrentUICulture = new CultureInfo("zh-TW");
        JSInterop.Mode = JSRuntimeMode.Loose;
        Services.AddMudServices();
        Services.AddSingleton(site.Services.GetRequiredService<IConfiguration>());
        Services.AddBootstrapBlazor();
        scope = site.Services.CreateScope();
        // The admin row must already be in the site database; First throws if it is not.
        var admin = Db().Users.First(e => e.Email == "admin@brabetia.local");
        ((IHostEnvironmentAuthenticationStateProvider)scope.ServiceProvider.GetRequiredService<AuthenticationStateProvider>())
            .SetAuthenticationState(Task.FromResult(new AuthenticationState(new ClaimsPrincipal(new ClaimsIdentity(
                new[] { new Claim(ClaimTypes.NameIdentifier, admin.Id.ToString()), new Claim(ClaimTypes.Role, "Admin") }, "test")))));
        Services.AddFallbackServiceProvider(scope.ServiceProvider);
        Render<MudPopoverProvider>();
        dialogs = Render<MudDialogProvider>();
    }

    Task IAsyncLifetime.InitializeAsync() => Task.CompletedTask;

    // MudBlazor's services can only be disposed asynchronously.
    async Task IAsyncLifetime.DisposeAsync()
    {
        // The rendered components go before the scope whose services they used.
        await base.DisposeAsync();
        scope.Dispose();
    }

    /// <summary>
    /// Each call opens a new context, which the caller must dispose.
    /// </summary>
    protected BrabeTiaContext Db() => scope.ServiceProvider.GetRequiredService<IDbContextFactory<BrabeTiaContext>>().CreateDbContext();
}
