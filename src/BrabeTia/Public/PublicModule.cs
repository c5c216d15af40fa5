/*
 * Registers the public site's services with the dependency injection container and sets a static
 * web flag, then returns the same collection so startup calls can chain. Most site services are
 * scoped, helpers such as HTML, customer, LINE and ECPay services are transient, and the web site
 * data pack is shared.
 */
using Microsoft.Extensions.DependencyInjection;
using BrabeTia.Service.GiftVoucher;

namespace BrabeTia.Public;

public static class PublicModule
{
    public static IServiceCollection AddPublicService(this IServiceCollection services)
    {
        // Global static state, set as a side effect of registration, so it applies process-wide
        // and not just to this collection.
        Constants.WebEnable = true;
        services.AddScoped<BrabeTia.Service.ECPay.InvoiceService>();
        services.AddScoped<GiftVoucherService>();
        services.AddScoped<BrabeTia.Service.WebSites.InterFaces.IBannerService, BrabeTia.Service.WebSites.BannerService>();
        // Scoped, so each scope gets its own cart instance.
        services.AddScoped<BrabeTia.Service.WebSites.InterFaces.ICartService, BrabeTia.Service.WebSites.CartState>();
        services.AddScoped<BrabeTia.Service.WebSites.InterFaces.IMenuService, BrabeTia.Service.WebSites.MenuService>();
        services.AddScoped<BrabeTia.Service.WebSites.ProductImageState>();
        services.AddScoped<BrabeTia.Service.WebSites.InterFaces.IProductService, BrabeTia.Service.WebSites.ProductService>();
        services.AddTransient<BrabeTia.Service.WebSites.InterFaces.IHtmlService, BrabeTia.Service.WebSites.HtmlService>();
        services.AddScoped<BrabeTia.Service.WebSites.InterFaces.INewsService, BrabeTia.Service.WebSites.NewsService>();
        // One instance serves every request and user, so any state it holds is shared.
        services.AddSingleton<ViewWebSiteDataPack>();
        services.AddTransient<BrabeTia.Service.Customers.CustomersService>();
        services.AddTransient<BrabeTia.Service.WebSites.LineMessageService>();
        services.AddScoped<BrabeTia.Service.WebSites.InterFaces.IInvestorsService, BrabeTia.Service.WebSites.InvestorsService>();
        services.AddScoped<BrabeTia.Service.WebSites.CopyCultureService>();
        services.AddScoped<BrabeTia.Service.WebSites.InterFaces.IContactUsService, BrabeTia.Service.WebSites.ContactUsService>();
        services.AddScoped<BrabeTia.Service.WebSites.Base64ConverService>();
        services.AddTransient<BrabeTia.Service.ECPay.ECPayService>();
        services.AddTransient<BrabeTia.Service.ECPay.CreditCardService>();
        services.AddBlazorContextMenu();

        return services;
    }
}
