using System.Net;
using System.Text.RegularExpressions;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.Extensions.Hosting;

namespace BrabeTia.Tests;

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

    // The start seeds the menu from RouteInit's one shared list, so two sites start one at a time.
    static readonly object Starting = new();

    protected override IHost CreateHost(IHostBuilder builder)
    {
        lock (Starting)
            return base.CreateHost(builder);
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
