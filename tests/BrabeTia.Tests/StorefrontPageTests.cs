/*
 * Renders the real storefront components with bUnit on the site's own services. The constructor
 * opens a scope on the fixture's host, registers local storage and a UserService built on the
 * site's context factory, and authorizes the seeded member with its Id as the NameIdentifier
 * claim. Anything not registered in bUnit is then resolved from the site's scope. The tests click
 * through the markup, wait with WaitForAssertion for rendering and with Eventually for database
 * writes and JS calls, and read the database through fresh contexts so they see what the pages
 * saved.
 */
using System.Globalization;
using System.Security.Claims;
using Blazored.LocalStorage;
using BrabeTia.Context;
using BrabeTia.Models.ProductionArea;
using BrabeTia.Public.PublicApp;
using BrabeTia.Public.PublicApp.Activity;
using BrabeTia.Public.PublicApp.ProductionArea;
using BrabeTia.Public.PublicApp.Products;
using BrabeTia.Service.Core;
using Bunit;
using Microsoft.AspNetCore.Components;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using static BrabeTia.Tests.Waits;

namespace BrabeTia.Tests;

/// <summary>
/// The storefront pages once they run in the browser: the real components on the site's own
/// services and database, signed in as the seeded member.
/// </summary>
public class StorefrontPageTests : BunitContext, IClassFixture<SiteFactory>
{
    /// <summary>
    /// This scope lives as long as the test class instance, and its provider backs both the context
    /// factory and the fallback.
    /// </summary>
    readonly IServiceScope scope;

    public StorefrontPageTests(SiteFactory site)
    {
        // The culture is fixed before anything renders, so formatted text does not depend on the
        // machine running the tests.
        CultureInfo.CurrentCulture = CultureInfo.CurrentUICulture = new CultureInfo("zh-TW");
        scope = site.Services.CreateScope();
        JSInterop.Mode = JSRuntimeMode.Loose;
        Services.AddBlazoredLocalStorage();
        // UserService receives the bUnit provider together with the site's context factory.
        Services.AddScoped(e => new UserService(e, scope.ServiceProvider.GetRequiredService<IDbContextFactory<BrabeTiaContext>>()));
        var member = Db(e => e.Users.Single(u => u.UserName == "member@brabetia.local"));
        AddAuthorization().SetAuthorized(member.UserName).SetClaims(new Claim(ClaimTypes.NameIdentifier, member.Id.ToString()));
        // Services that bUnit does not register, such as the site's data services, come from the
        // site's scope.
        Services.AddFallbackServiceProvider(scope.ServiceProvider);
    }

    /// <summary>
    /// A look at the database in a context of its own, so it never meets the pages' work.
    /// </summary>
    T Db<T>(Func<BrabeTiaContext, T> query)
    {
        // A fresh context for each query neither returns entities tracked by the pages nor keeps
        // stale copies, so it sees their saved writes.
        using var context = scope.ServiceProvider.GetRequiredService<IDbContextFactory<BrabeTiaContext>>().CreateDbContext();
        return query(context);
    }

    /// <summary>
    /// The product titles in the order they are shown, joined by commas.
    /// </summary>
    static string Names(IRenderedComponent<ProductList> cut)
        => string.Join(",", cut.FindAll(".products-container .product-title").Select(e => e.TextContent));

    [Fact]
    public void ProductListTakesBackItsPageAndSortFromTheBrowserAndKeepsThem()
    {
        // The stored state asks for page 2 at 8 rows a page with SortType 3, which the list must
        // take back on its first render.
        JSInterop.Setup<string>("localStorage.getItem", "page")
            .SetResult("{\"ListType\":0,\"Page\":2,\"PageRow\":8,\"ProductClassKey\":0,\"SortType\":3,\"TagName\":\"\"}");
        var cut = Render<ProductList>();
        // Cheapest first, 8 a page: page 2 holds the two dearest.
        cut.WaitForAssertion(() => Assert.Equal("鳳梨酥禮盒,文山包種茶", Names(cut)));
        Assert.Equal("2", cut.Find(".pagination .page-item.active").TextContent);

        // Choosing page 1 reloads the list under the same sort.
        cut.FindAll(".pagination .page-link").Single(e => e.TextContent == "1").Click();
        cut.WaitForAssertion(() => Assert.StartsWith("柚子醬,蜂蜜檸檬醬", Names(cut)));
        Eventually(() =>
        {
            // The last setItem call holds the saved state, and its second argument is the JSON
            // value.
            var saved = JSInterop.Invocations["localStorage.setItem"].Last().Arguments[1].ToString();
            Assert.Contains("\"Page\":1", saved);
            Assert.Contains("\"SortType\":3", saved);
        });
    }

    [Fact]
    public void ProductPageCountsTheViewAndPutsTheChosenDetailInTheMembersCart()
    {
        // Rendering product 1 must add one to the click total of item 1 with form type 0.
        int Clicks() => Db(c => c.ClickedReacord.Where(e => e.ItemKey == 1 && e.FormType == 0).Sum(e => e.ClickTimes));
        var before = Clicks();
        var cut = Render<BrabeTia.Public.PublicApp.Products.Product.Products>(p => p.Add(e => e.ProductKey, 1));
        Eventually(() => Assert.Equal(before + 1, Clicks()));
        // Each size shown for the colour the page opens with gives that detail's price.
        cut.WaitForAssertion(() => Assert.NotEmpty(cut.FindAll(".product-size a")));
        // Every size link is clicked in turn, and after the last one the price must read $480.
        foreach (var size in cut.FindAll(".product-size a").Select(e => e.GetAttribute("title")).ToList())
            cut.Find($".product-size a[title='{size}']").Click();
        cut.WaitForAssertion(() => Assert.Contains("$480", cut.Find(".product-price").TextContent));

        // Picking the colour swatch changes the detail, and with it the price, to $880.
        cut.Find(".product-nav-dots a[title='金']").Click();
        cut.WaitForAssertion(() => Assert.Contains("$880", cut.Find(".product-price").TextContent));
        cut.Find(".btn-cart").Click();
        // The cart must gain one row for detail 3, with that detail's size, its special price and
        // a quantity of 1.
        Eventually(() => Assert.Single(Db(c => c.ShopCar.Where(e => e.ProductDetailKey == 3).ToList())));
        var line = Db(c => c.ShopCar.Single(e => e.ProductDetailKey == 3));
        Assert.Equal(("300g", 880m, 1m), (line.Size, line.SpecialPrice, line.Qty));
        // The header fills its right side once, the cart sets the new count.
        Eventually(() => JSInterop.VerifyInvoke("loadheaderleft", 2));
    }

    [Fact]
    public void ViewingAPageAddsToItsClickCount()
    {
        // Opening page 1 must raise its ClickCount by one.
        int Count() => Db(c => c.PageContent.Where(e => e.PageContentKey == 1).Select(e => e.ClickCount).Single());
        var before = Count();
        var cut = Render<Pages>(p => p.Add(e => e.PageKey, 1));
        Eventually(() => Assert.Equal(before + 1, Count()));
        cut.WaitForAssertion(() => Assert.Contains("歡迎光臨 BrabeTia", cut.Markup));
    }

    [Fact]
    public void SignUpNeedsEveryNameAndThenSavesThePeopleAndGoesOnToPay()
    {
        // Keys that existed before the test, so that only rows the page adds are counted.
        var seeded = Db(c => c.SignUp.Select(e => e.SignUpKey).ToList());
        var cut = Render<Register>(p => p.Add(e => e.ActivityKey, 1).Add(e => e.ActivityName, "採茶體驗營"));
        // The contact field is filled from the signed-in member.
        cut.WaitForAssertion(() => Assert.Equal("王小明", cut.Find("#contact").GetAttribute("value")));
        // A second attendee with an empty name is added before submitting.
        cut.FindAll("button").Single(e => e.TextContent == "新增報名人").Click();
        cut.FindAll("button").Single(e => e.TextContent == "報名並付款").Click();
        cut.WaitForAssertion(() => Assert.Contains("請選擇梯次", cut.Find(".text-danger").TextContent));
        // The refused submit must not have saved a SignUp.
        Assert.Empty(Db(c => c.SignUp.Where(e => !seeded.Contains(e.SignUpKey)).ToList()));

        // Once the second name is filled in, submitting saves one SignUp with session 1, status 0
        // and the member as contact, plus both attendees in order.
        cut.FindAll(".signup-name")[1].Change("王小華");
        cut.FindAll("button").Single(e => e.TextContent == "報名並付款").Click();
        Eventually(() => Assert.Single(Db(c => c.SignUp.Where(e => !seeded.Contains(e.SignUpKey)).ToList())));
        var signUp = Db(c => c.SignUp.Single(e => !seeded.Contains(e.SignUpKey)));
        Assert.Equal((1, 0, "王小明"), (signUp.ActivitySettingKey, signUp.StatusCode, signUp.ContactName));
        Assert.Equal(new[] { "王小明", "王小華" }, Db(c => c.SignUpDetail.Where(e => e.SignUpKey == signUp.SignUpKey).Select(e => e.SignUpName).ToList()));
        // The page then navigates to the pay route for this sign-up.
        Eventually(() => Assert.EndsWith($"/public/cart/pay/1/{signUp.SignUpKey}", Services.GetRequiredService<NavigationManager>().Uri));
    }

    [Fact]
    public void ProductionAreaClassShowsAPageOfAreasAtATime()
    {
        Db(c =>
        {
            // Seven areas in class 1, ordered by SortBy from 1 to 7.
            for (var i = 1; i <= 7; i++)
                c.ProductionArea.Add(new ProductionArea { ProductionAreaId = Guid.NewGuid(), ProductionAreaName = "茶園" + i, ProductionAreaClassKey = 1, LCID = 1028, SortBy = i });
            return c.SaveChanges();
        });
        var cut = Render<ProductAreaClass>(p => p.Add(e => e.classKey, 1).Add(e => e.tagname, "北部產區"));
        // The sign-up setting shows 6 a page.
        cut.WaitForAssertion(() => Assert.Equal(6, cut.FindAll(".register-title").Count));
        // Links with no text are dropped, which leaves only the page numbers.
        Assert.Equal(new[] { "1", "2" }, cut.FindAll(".pagination .page-link").Select(e => e.TextContent.Trim()).Where(e => e != ""));
        cut.Find(".page-link-next").Click();
        // The second page holds only the seventh area, and its next link is disabled because no
        // page follows it.
        cut.WaitForAssertion(() => Assert.Equal("茶園7", cut.Find(".register-title").TextContent));
        Assert.Contains("disabled", cut.Find(".page-link-next").ParentElement.ClassName);
    }
}
