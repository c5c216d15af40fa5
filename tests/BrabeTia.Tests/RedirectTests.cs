using Blazored.Toast;
using BootstrapBlazor.Components;
using Bunit;
using Bunit.TestDoubles;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.DependencyInjection;
using MudBlazor.Services;

namespace BrabeTia.Tests;

/// <summary>
/// A visitor who opens a protected page is sent to the sign-in of its kind: admin pages to the
/// Identity login, member pages to /public/login.
/// </summary>
public class RedirectTests : BunitContext
{
    public RedirectTests()
    {
        JSInterop.Mode = JSRuntimeMode.Loose;
        Services.AddMudServices();
        Services.AddBootstrapBlazor();
        Services.AddBlazoredToast();
        AddAuthorization();
    }

    // The address the page sends the browser to; the sign-in page itself is not rendered here.
    string Open(string url)
    {
        var navigation = Services.GetRequiredService<BunitNavigationManager>();
        navigation.NavigateTo(url);
        try
        {
            Render<App>();
        }
        catch (InvalidOperationException)
        {
        }
        return navigation.History.First().Uri;
    }

    [Fact]
    public void AnAdminPageSendsAVisitorToTheAdminSignIn()
        => Assert.EndsWith("/Identity/Account/Login?returnUrl=/header", Open("/header"));

    [Fact]
    public void AMemberPageSendsAVisitorToTheMemberSignIn()
        => Assert.EndsWith("/public/login", Open("/public/confirmlinepay/" + Guid.NewGuid()));
}
