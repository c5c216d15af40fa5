using System.Net;
using System.Text.RegularExpressions;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.Extensions.DependencyInjection;

// Each test class starts a site of its own; starting two at once would race on the
// program's static menu list and on Hangfire's storage, so the classes run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace BrabeTia.Tests;

/// <summary>
/// Waits for what a page, a job or a mail does after the click that starts it has returned.
/// </summary>
public static class Waits
{
    // A busy machine renders more slowly than bunit's one second allows.
    [System.Runtime.CompilerServices.ModuleInitializer]
    internal static void LongerRenderWaits() => Bunit.BunitContext.DefaultWaitTimeout = TimeSpan.FromSeconds(15);

    /// <summary>Tries the check again for a while, until it passes.</summary>
    public static void Eventually(Action check, int tries = 150)
    {
        for (var i = 0; ; i++)
        {
            try { check(); return; }
            catch (Exception) when (i < tries) { Thread.Sleep(100); }
        }
    }
}

/// <summary>
/// The site as the start command runs it, on a database of its own that the start creates and
/// seeds.
/// </summary>
public class SiteFactory : WebApplicationFactory<BrabeTia.Web.Program>
{
    public string Folder { get; } = Directory.CreateTempSubdirectory("brabetia-").FullName;

    protected override void ConfigureWebHost(IWebHostBuilder builder)
    {
        builder.UseSetting("ConnectionStrings:BrabeTia", $"Data Source={Path.Combine(Folder, "site.db")}");
        builder.UseSetting("Mail:PickupDirectory", Path.Combine(Folder, "mail"));
    }

    public HttpClient Browser() => CreateClient(new WebApplicationFactoryClientOptions { AllowAutoRedirect = false });

    /// <summary>Signs the admin in through the Identity UI's login form.</summary>
    public async Task<HttpClient> Admin()
    {
        var client = Browser();
        var form = await client.GetStringAsync("/Identity/Account/Login");
        var token = Regex.Match(form, "name=\"__RequestVerificationToken\" type=\"hidden\" value=\"([^\"]+)\"").Groups[1].Value;
        var response = await client.PostAsync("/Identity/Account/Login", new FormUrlEncodedContent(new Dictionary<string, string>
        {
            ["Input.Email"] = "admin@brabetia.local", ["Input.Password"] = "Admin#2026", ["__RequestVerificationToken"] = token,
        }));
        Assert.Equal(HttpStatusCode.Redirect, response.StatusCode);
        return client;
    }

    /// <summary>Signs the member in through the form of /public/login.</summary>
    public async Task<HttpClient> Member()
    {
        var client = Browser();
        var response = await client.PostAsync("/public/login", new FormUrlEncodedContent(new Dictionary<string, string>
        {
            ["account"] = "member@brabetia.local", ["password"] = "Member#2026",
        }));
        Assert.Equal("/Public/Member", response.Headers.Location?.OriginalString);
        return client;
    }

    /// <summary>Work on the site's database in a context of its own, saved after it.</summary>
    public T Db<T>(Func<BrabeTia.Context.BrabeTiaContext, T> work)
    {
        using var scope = Services.CreateScope();
        var context = scope.ServiceProvider.GetRequiredService<BrabeTia.Context.BrabeTiaContext>();
        var result = work(context);
        context.SaveChanges();
        return result;
    }

    /// <summary>A page as its prerendered HTML, with the text decoded.</summary>
    public static async Task<string> Page(HttpClient client, string url)
        => WebUtility.HtmlDecode(await client.GetStringAsync(url));

    protected override void Dispose(bool disposing)
    {
        base.Dispose(disposing);
        Microsoft.Data.Sqlite.SqliteConnection.ClearAllPools();
        try { Directory.Delete(Folder, true); } catch (IOException) { }
    }
}
