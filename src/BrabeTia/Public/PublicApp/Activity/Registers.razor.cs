/*
 * Builds a public Blazor page that lists activities open for registration. OnParametersSet fills
 * two fields before rendering: ActivitysContent gets the intro HTML from the content settings, and
 * GetData fills Data with activities, their main images and their charges. BuildRenderTree then
 * writes the page by hand: title, meta tags, header, breadcrumb, the intro HTML, and one
 * RegisterItem per activity. After each render, OnAfterRenderAsync runs the JavaScript function
 * named in the first JsOnInit row and then a global "init" function.
 */
using BrabeTia.Models.SignUp;
using BrabeTia.Models.ViewModel;
using BrabeTia.Models.WebSites;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.EntityFrameworkCore;
using Microsoft.JSInterop;
using Serilog;

namespace BrabeTia.Public.PublicApp.Activity
{
    /// <summary>
    /// The page answers both the bare path and the tagged path; on the bare path TagName stays ""
    /// and TagKey stays 0.
    /// </summary>
    [Layout(typeof(Shared.PublicLayout))]
    [Route("/public/registers")]
    [Route("/public/registers/{TagKey:int}/{TagName}")]
    public class Registers : PublicBase
    {
        /// <summary>
        /// Runs on first load and each time route parameters change, so moving between tag URLs
        /// reloads the intro text and the list.
        /// </summary>
        protected override void OnParametersSet()
        {
            base.OnParametersSet();
            // This HTML is later emitted as raw markup inside the "editor" div, so it is not
            // encoded.
            ActivitysContent = _settingService.GetContentSettings().ActivityContent;
            GetData();
        }

        /// <summary>
        /// firstRender is not checked, so both script calls run after every render, including
        /// re-renders.
        /// </summary>
        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            // Every error in the script calls is logged and not rethrown, so a failing script does
            // not break the component.
            try
            {
                // Only the first JsOnInit row is used; when the table is empty, the step is
                // skipped and only "init" runs.
                var jsInitCode = _context.JsOnInit.FirstOrDefault();
                if (jsInitCode != null)
                {
                    // The named function is called by its stored name; its string result is
                    // discarded.
                    if (!string.IsNullOrEmpty(jsInitCode.JsOnInitName))
                        await JSRuntime.InvokeAsync<string>(jsInitCode.JsOnInitName);
                    else
                    {
                        try
                        {
                            await JSRuntime.InvokeAsync<string>(jsInitCode.JsOnInitName);
                        }
                        catch (JSException ex)
                        {
                            Log.Logger.Error(ex, "");
                        }
                    }
                }
                // Yields for one short delay before the global "init" function is called.
                await Task.Delay(1);
                await JSRuntime.InvokeVoidAsync("init");

            }
            catch (Exception ex)
            {
                Log.Logger.Error(ex, "");
            }
        }

        /// <summary>
        /// Sequence numbers are fixed constants, as the render diff needs them to match across
        /// renders; the loop reuses 51 to 53 for every item.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder __builder)
        {
            __builder.OpenComponent<PageTitle>(0);
            __builder.AddAttribute(1, "ChildContent", (RenderFragment)(titleBuilder =>
            {
                // Title is wrapped in MarkupString, so any HTML in it is inserted as markup and
                // not encoded.
                titleBuilder.AddContent(2, new MarkupString(Title));
            }));
            __builder.CloseComponent();
            __builder.AddMarkupContent(3, "\n");

            __builder.OpenComponent<HeadContent>(4);
            __builder.AddAttribute(5, "ChildContent", (RenderFragment)(headBuilder =>
            {
                // The values are placed into the attribute strings as they are, and the whole
                // string is emitted as raw markup by the next call.
                var metaTags =
                    $"\n           <meta property=\"description\" content=\"{Meta}\">" +
                    $"\n           <meta property=\"keywords\" content=\"{Keywords}\">" +
                    $"\n            <meta property=\"og:url\" content=\"{OGURL}\">" +
                    $"\n            <meta property=\"og:type\" content=\"{OGTYPE}\">" +
                    $"\n            <meta property=\"og:title\" content=\"{OGTITLE}\">" +
                    $"\n            <meta property=\"og:description\" content=\"{OGDESC}\">" +
                    $"\n            <meta property=\"og:image\" content=\"{OGIMG}\">";
                headBuilder.AddContent(6, new MarkupString(metaTags));
            }));
            __builder.CloseComponent();
            __builder.AddMarkupContent(7, "\n");

            __builder.OpenElement(8, "div");

            __builder.OpenComponent<Header>(9);
            __builder.CloseComponent();
            __builder.AddMarkupContent(10, "\n\n    ");

            __builder.OpenComponent<PageHeader>(11);
            __builder.AddAttribute(12, "PageGroupType", PageGroupType);
            __builder.AddAttribute(13, "BreadCrumbList", BreadCrumbList);
            __builder.CloseComponent();
            __builder.AddMarkupContent(14, "\n\n    ");

            __builder.OpenElement(15, "main");
            __builder.AddAttribute(16, "class", "main");

            // breadcrumb
            __builder.OpenElement(17, "nav");
            __builder.AddAttribute(18, "aria-label", "breadcrumb");
            __builder.AddAttribute(19, "class", "breadcrumb-nav mb-2");
            __builder.OpenElement(20, "div");
            __builder.AddAttribute(21, "class", "container");
            __builder.OpenElement(22, "ol");
            __builder.AddAttribute(23, "class", "breadcrumb");
            // The first breadcrumb item is a fixed link to the site root; the second shows the
            // current TagName.
            __builder.AddMarkupContent(24, "<li class=\"breadcrumb-item\"><a href=\"/\">首頁</a></li>\n                    ");
            __builder.OpenElement(25, "li");
            __builder.AddAttribute(26, "class", "breadcrumb-item active");
            __builder.AddAttribute(27, "aria-current", "page");
            __builder.OpenElement(28, "a");
            __builder.AddAttribute(29, "href", "#");
            // AddContent encodes TagName as text, unlike the MarkupString values above.
            __builder.AddContent(30, TagName);
            __builder.CloseElement(); // a
            __builder.CloseElement(); // li
            __builder.CloseElement(); // ol
            __builder.CloseElement(); // div.container
            __builder.CloseElement(); // nav
            __builder.AddMarkupContent(31, "\n\n        ");

            // page content
            __builder.OpenElement(32, "div");
            __builder.AddAttribute(33, "class", "page-content");
            __builder.OpenElement(34, "div");
            __builder.AddAttribute(35, "class", "container");
            __builder.OpenElement(36, "div");
            __builder.AddAttribute(37, "class", "row");
            __builder.OpenElement(38, "div");
            __builder.AddAttribute(39, "class", "col-lg-12 col-xl-12 registration");

            __builder.OpenElement(40, "div");
            __builder.AddAttribute(41, "class", "editor");
            __builder.AddContent(42, (MarkupString)ActivitysContent);
            __builder.CloseElement();
            __builder.AddMarkupContent(43, "\n\n                        \n                        ");

            __builder.OpenElement(44, "div");
            __builder.AddAttribute(45, "class", "mt-5");
            __builder.AddAttribute(46, "id", "3-col");
            __builder.OpenElement(47, "div");
            __builder.AddAttribute(48, "class", "register-container");
            __builder.OpenElement(49, "div");
            __builder.AddAttribute(50, "class", "row");
            // When Data is empty, the row div renders with no items.
            foreach (var item in Data)
            {
                __builder.OpenComponent<RegisterItem>(51);
                __builder.AddAttribute(52, "data", item);
                __builder.AddAttribute(53, "TagName", TagName);
                __builder.CloseComponent();
            }
            __builder.CloseElement(); // div.row
            __builder.CloseElement(); // div.register-container
            __builder.CloseElement(); // div#3-col

            __builder.CloseElement(); // div.registration
            __builder.CloseElement(); // div.row
            __builder.CloseElement(); // div.container
            __builder.CloseElement(); // div.page-content
            __builder.CloseElement(); // main
            __builder.AddMarkupContent(54, "\n    ");

            __builder.OpenComponent<Footer>(55);
            __builder.CloseComponent();

            __builder.CloseElement(); // div
        }

        [Parameter]
        public string TagName { get; set; } = "";

        /// <summary>
        /// Passed unchanged to PageHeader; this component itself adds no entries.
        /// </summary>
        protected List<ViewBreadcrumb> BreadCrumbList = new List<ViewBreadcrumb>();

        protected int PageGroupType = 8;

        [Parameter]
        public int TagKey { get; set; }

        protected string ActivitysContent = "";

        /// <summary>
        /// Starts as an empty list so that BuildRenderTree always has a list to loop over; GetData
        /// replaces it.
        /// </summary>
        protected List<Models.SignUp.Activity> Data = new List<Models.SignUp.Activity>();

        protected void GetData()
        {
            var activity = _context.Activity;
            var setting = _context.ActivitySetting;

            // The anonymous-type join keeps only activities that have a setting row with
            // StatusCode 1, filtered to the current culture's LCID. Grouping by ActivityKey turns
            // several matching setting rows into one distinct key. ToList runs this first query in
            // the database.
            var pri = (from a in activity
                       join b in setting on new { key = a.ActivityKey, code = 1 } equals new { key = b.ActivityKey, code = b.StatusCode }
                       where (a.LCID == System.Globalization.CultureInfo.CurrentCulture.LCID)
                       group a by new
                       {
                           a.ActivityKey
                       } into g
                       select g.Key).ToList();

            // Because pri is an in-memory list, this query runs as LINQ to Objects. The join
            // matches on ActivityKey alone, so every Activity row with that key is returned. Each
            // let runs its own database query per row.
            Data = (from c in pri
                    join a in _context.Activity on c.ActivityKey equals a.ActivityKey
                    let img = (from d1 in _context.ResourceImagesFiles
                               join d2 in _context.ActivityImage on d1.ResourceImagesFilesId equals d2.ResourceImagesFilesId
                               where d2.ActivityId == a.ActivityId && d2.ImageType == (int)ResourceImagesFilesSortType.Main && d2.IsMain == true
                               orderby d2.SortBy
                               select new ResourceImagesFiles
                               {
                                   LoadPath = d1.LoadPath,
                                   IsMain = d2.IsMain,
                                   Alt = d1.Alt,
                                   Title = d1.Title,
                                   ImageType = d2.ImageType
                               }).ToList()
                    let charge = (from d3 in _context.ActivityCharge
                                  where d3.ActivityKey == a.ActivityKey
                                  select d3).ToList()

                    select new Models.SignUp.Activity
                    {
                        ActivityKey = a.ActivityKey,
                        ActivityId = a.ActivityId,
                        ActivityName = a.ActivityName,
                        ActivityShortDescription = a.ActivityShortDescription,
                        ActivityLocationDescription = a.ActivityLocationDescription,
                        Images = img,
                        ActivityCharges = charge
                    }).ToList();

            // Fills the display fields that the query does not set; activities with no charges
            // keep their default PriceInterval.
            foreach (var item in Data)
            {
                if (item.ActivityCharges.Count > 0)
                {
                    // N0 rounds to whole numbers with the culture's group separator; for example,
                    // charges 500, 1200 and 800 give min "500" and max "1,200" in an en-US
                    // culture.
                    var maxprice = item.ActivityCharges.Max(e => e.ActivityChargeAmount).ToString("N0");

                    var minprice = item.ActivityCharges.Min(e => e.ActivityChargeAmount).ToString("N0");

                    // The formatted strings are compared, not the amounts, so charges of 99.6 and
                    // 100.4 both become "100" and show as one price.
                    if (maxprice != minprice)
                    {

                        item.PriceInterval = $"{minprice} - {maxprice}";

                    }
                    else
                    {
                        item.PriceInterval = maxprice;
                    }
                }

                if (item.Images.Count > 0)
                {
                    // Takes the first image in SortBy order as the card image; with no images,
                    // LoadPath is left as it was.
                    item.LoadPath = item.Images.Select(e => e.LoadPath).First();
                }

            }
        }
    }
}
