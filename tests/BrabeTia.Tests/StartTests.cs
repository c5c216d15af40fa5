/*
 * Checks what starting the site through the fixture yields: a created and seeded database with two
 * users and Hangfire storage, the admin's menu sections and pages, breadcrumbs built from menu
 * entries, and member sign-in at the public login, which refuses a wrong password.
 */
using System.Net;
using BrabeTia.Context;
using BrabeTia.Service.Commons;
using Microsoft.Extensions.DependencyInjection;

namespace BrabeTia.Tests;

public class StartTests(SiteFactory site) : IClassFixture<SiteFactory>
{
    [Fact]
    public async Task StartCreatesAndSeedsTheSiteAndServesTheHomePage()
    {
        var response = await site.Browser().GetAsync("/");
        Assert.Equal(HttpStatusCode.OK, response.StatusCode);
        using var scope = site.Services.CreateScope();
        var context = scope.ServiceProvider.GetRequiredService<BrabeTiaContext>();
        // The seed creates the admin and the member that the fixture signs in.
        Assert.Equal(2, context.Users.Count());
        Assert.NotNull(Hangfire.JobStorage.Current);
    }

    [Fact]
    public async Task AdminSeesTheMenuSectionsWithTheirPages()
    {
        var html = await SiteFactory.Page(await site.Admin(), "/header");
        Assert.Contains("網站進階管理", html);
        Assert.Contains("Header管理", html);
        Assert.Contains("訂單管理(會員)", html);
        Assert.Contains("href=\"/promotionlist\"", html);
        // A menu entry that must not appear in the admin's menu.
        Assert.DoesNotContain("購物金紀錄", html);
    }

    [Fact]
    public void BreadcrumbsComeFromTheMenuEntries()
    {
        using var scope = site.Services.CreateScope();
        // Menu entry 61 gives its section followed by its page. An unknown key such as 9999 gives
        // an empty list.
        var items = scope.ServiceProvider.GetRequiredService<CommonService>().GetBreadcrumbItem(61);
        Assert.Equal(new[] { "網站進階管理", "Header管理" }, items.Select(e => e.Text));
        Assert.Empty(scope.ServiceProvider.GetRequiredService<CommonService>().GetBreadcrumbItem(9999));
    }

    [Fact]
    public async Task MemberSignsInAtThePublicLoginAndAWrongPasswordIsRefused()
    {
        await site.Member();
        var response = await site.Browser().PostAsync("/public/login", new FormUrlEncodedContent(new Dictionary<string, string>
        {
            ["account"] = "member@brabetia.local", ["password"] = "wrong",
        }));
        // A wrong password is sent back to the login with error=1 in place of the member page.
        Assert.StartsWith("/public/login?error=1", response.Headers.Location?.OriginalString);
    }
}
