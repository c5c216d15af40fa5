/*
 * Builds and runs the web host. It sets up Serilog from configuration and registers a
 * SQLite-backed BrabeTiaContext, Identity with int-keyed roles, Razor Pages, server-side Blazor,
 * MVC, UI component libraries, browser storage, in-memory Hangfire and the app's own services. It
 * also sets request localisation from the Cultures list. Once the app is built,
 * SeedData.Initialize runs before any middleware is added. The pipeline then runs localisation,
 * static files, routing, authentication and authorization, and maps controllers, pages, the Blazor
 * hub and the _Host fallback.
 */
using System.Globalization;
using Blazored.LocalStorage;
using Blazored.Toast;
using BrabeTia.Context;
using BrabeTia.Models.Core;
using BrabeTia.Public;
using BrabeTia.Service.Commons;
using BrabeTia.Service.Commons.Interface;
using BrabeTia.Service.Core;
using BrabeTia.Service.EPaper;
using BrabeTia.Service.Line;
using BrabeTia.Service.Orders;
using BrabeTia.Service.Orders.InterFaces;
using BootstrapBlazor.Components;
using Hangfire;
using Microsoft.AspNetCore.Identity;
using Microsoft.AspNetCore.Localization;
using Microsoft.EntityFrameworkCore;
using MudBlazor.Services;
using Serilog;

namespace BrabeTia.Web
{
    // The host sits in a namespace of its own so that its Program does not hide the menu's
    // BrabeTia.Models.Core.Program.
    public class Program
    {
        /// <summary>
        /// Run blocks until the host shuts down.
        /// </summary>
        public static void Main(string[] args) => Build(args).Run();

        public static WebApplication Build(string[] args)
        {
            var builder = WebApplication.CreateBuilder(args);
            // The global logger is made before the host so that startup itself can log. Settings
            // come from the Serilog section of configuration, and a console sink is added on top
            // of them.
            Log.Logger = new LoggerConfiguration().ReadFrom.Configuration(builder.Configuration).WriteTo.Console().CreateLogger();
            // Sends the host's own logging through the Serilog logger set just above.
            builder.Host.UseSerilog();

            // Both the factory and the context registration below use this one connection string.
            var connection = builder.Configuration.GetConnectionString("BrabeTia");
            // The factory is a singleton, so the AddDbContext call below registers its options as
            // singleton too; the singleton factory could not consume scoped options.
            builder.Services.AddDbContextFactory<BrabeTiaContext>(o => o.UseSqlite(connection));
            // Each page gets a context of its own, so a list opened again after an edit shows the saved rows.
            builder.Services.AddDbContext<BrabeTiaContext>(o => o.UseSqlite(connection), ServiceLifetime.Transient, ServiceLifetime.Singleton);

            // Identity stores users and roles in BrabeTiaContext; roles use int keys, so the
            // context's Identity types have to use int keys as well.
            builder.Services.AddDefaultIdentity<UserInfo>(o =>
                {
                    // Sign-in does not wait for the account to be confirmed.
                    o.SignIn.RequireConfirmedAccount = false;
                    // Passwords need no symbol, but Identity's other default rules still apply: a
                    // digit, upper and lower case, and at least six characters.
                    o.Password.RequireNonAlphanumeric = false;
                })
                .AddRoles<IdentityRole<int>>()
                .AddEntityFrameworkStores<BrabeTiaContext>();
            // Requests that need a signed-in user are redirected to this login page.
            builder.Services.ConfigureApplicationCookie(o => o.LoginPath = "/Identity/Account/Login");

            // Pages are looked up under /Public/Pages, so the _Host page named in the fallback
            // below has to live there.
            builder.Services.AddRazorPages(o => o.RootDirectory = "/Public/Pages");
            builder.Services.AddServerSideBlazor();
            builder.Services.AddControllersWithViews();
            builder.Services.AddHttpClient();
            builder.Services.AddHttpContextAccessor();
            builder.Services.AddMemoryCache();
            builder.Services.AddMudServices();
            builder.Services.AddBootstrapBlazor();
            builder.Services.AddBlazoredToast();
            builder.Services.AddBlazoredLocalStorage();
            builder.Services.AddBlazoredSessionStorage();
            // Jobs are kept in process memory and are lost when the app restarts; the server added
            // next runs them inside this process.
            builder.Services.AddHangfire(c => c.UseInMemoryStorage());
            builder.Services.AddHangfireServer();

            builder.Services.AddPublicService();
            // Scoped services get one instance per circuit in server-side Blazor and one per
            // request in MVC and Razor Pages.
            builder.Services.AddScoped<CommonService>();
            builder.Services.AddScoped<IOptionService, OptionService>();
            builder.Services.AddScoped<SettingService>();
            builder.Services.AddScoped<UserService>();
            builder.Services.AddScoped<ImageService>();
            builder.Services.AddScoped<MailService>();
            builder.Services.AddScoped<IOrderInfoService, OrderInfoService>();
            builder.Services.AddScoped<OrderNoService>();
            builder.Services.AddScoped<LinePayService>();
            builder.Services.AddScoped<EPaperService>();
            builder.Services.AddScoped<OnlineState>();
            builder.Services.AddScoped<PostFormService>();

            // Cultures must be a non-empty string array. A missing section makes Get return null
            // and Select throw, an empty array makes cultures[0] throw, and an unknown name makes
            // the CultureInfo constructor throw, each at startup. The first entry is the default:
            // ["fr-FR", "en-US"] defaults to fr-FR.
            var cultures = builder.Configuration.GetSection("Cultures").Get<string[]>().Select(e => new CultureInfo(e)).ToList();
            builder.Services.Configure<RequestLocalizationOptions>(o =>
            {
                o.DefaultRequestCulture = new RequestCulture(cultures[0]);
                // Only listed cultures are accepted; a request for any other culture falls back to
                // the default.
                o.SupportedCultures = cultures;
                o.SupportedUICultures = cultures;
                // The culture changes only when asked for, not with the browser's language.
                o.RequestCultureProviders = new List<IRequestCultureProvider> { new QueryStringRequestCultureProvider(), new CookieRequestCultureProvider() };
            });
            // Static copy of the reCAPTCHA secret that can be read without dependency injection;
            // it is null when ReCaptcha:Secret is missing.
            BrabeTia.Common.Constants.googleprivatekey = builder.Configuration["ReCaptcha:Secret"];

            var app = builder.Build();
            // Seeding runs synchronously after the container is built and before any request is
            // served, so startup waits for it and an exception here stops the app.
            SeedData.Initialize(app.Services, app.Configuration, app.Environment);

            // Comes first so that the culture is already set for every later step.
            app.UseRequestLocalization();
            app.UseStaticFiles();
            app.UseRouting();
            // Authentication and authorization sit between routing and the endpoint maps so that
            // they can see endpoint metadata such as authorize attributes.
            app.UseAuthentication();
            app.UseAuthorization();
            // Conventional route: "/" maps to Home.Index, and "/Foo/Bar/5" maps to
            // FooController.Bar with id 5.
            app.MapControllerRoute("default", "{controller=Home}/{action=Index}/{id?}");
            app.MapRazorPages();
            // The SignalR endpoint that Blazor Server circuits connect through.
            app.MapBlazorHub();
            // Any path no other endpoint matches serves the _Host page, which starts the Blazor
            // app so that its router can handle the URL.
            app.MapFallbackToPage("/_Host");
            // Returned without Run; Main starts it.
            return app;
        }
    }
}
