/*
 * Builds an admin page for editing one promotion by writing the Blazor render tree in C# rather
 * than in Razor markup. BuildRenderTree places a header and a tab strip, and RenderTabs chooses
 * which tab panels appear from data.CouponType. Each tab is assembled from the small
 * RenderFragment factories at the bottom of the class (Card, Grid, GridItem, TextField, Table and
 * others). The page state lives in inherited members: data, promotions, the selected values and
 * the captured table references. Every input writes back into that state through Bind,
 * ClickCallback or AsyncClickCallback, and each of these uses this page as the event receiver, so
 * a change re-renders the page and the visible tabs and fields follow the current coupon type.
 */
using BrabeTia.Models.Orders;
using BrabeTia.Models.Products;
using BrabeTia.Shares.Shared;
using Blazored.LocalStorage;
using BootstrapBlazor.Components;
using FluentEcpay;
using Hangfire;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.AspNetCore.Identity;
using Microsoft.AspNetCore.WebUtilities;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Primitives;
using Microsoft.JSInterop;
using MimeMapping;
using MoreLinq;
using MudBlazor;
using Newtonsoft.Json;
using SkiaSharp;
using System;
using System.Data;
using System.Globalization;
using System.IO.Compression;
using System.Linq;
using System.Text.Json;
using System.Threading.Tasks;
using BrabeTia.Models;
using Microsoft.AspNetCore.Http;
using System.Security.Principal;
using System.Linq.Expressions;
using Blazored.SessionStorage;
using static MudBlazor.CategoryTypes;
using static MudBlazor.Colors;

namespace BrabeTia.Public.Apps.Orders
{
    /// <summary>
    /// Only the Admin role can open the page. Besides the promotion Id, the routes can carry the
    /// list page number, SoryType and SortLabel, which the back button reuses to return to the same
    /// list position and sort.
    /// </summary>
    [Authorize(Roles="Admin")]
    [Route("/promotionlist/data/{Id:guid}")]
    [Route("/promotionlist/data/{Id:guid}/{CurrentPage:int}")]
    [Route("/promotionlist/data/{Id:guid}/{CurrentPage:int}/{SoryType:int}")]
    [Route("/promotionlist/data/{Id:guid}/{CurrentPage:int}/{SoryType:int}/{SortLabel}")]
    [Layout(typeof(MainLayout))]
    public class PromotionListData:PromotionListDataBase
    {
        /// <summary>
        /// The sequence numbers restart at 0 inside each nested RenderFragment lambda, because each
        /// delegate gets its own builder frame and Blazor only compares sequences within that
        /// frame.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<PageHeader>(0);
            builder.AddAttribute(1, "items", items);
            builder.CloseComponent();
            builder.OpenComponent<MudContainer>(2);
            builder.AddAttribute(3, "MaxWidth", MudBlazor.MaxWidth.False);
            builder.AddAttribute(4, "Class", "mt-4");
            // The lambda is stored as ChildContent and only runs when MudContainer renders, so the
            // tabs are rebuilt on every render of the page.
            builder.AddAttribute(5, "ChildContent", (RenderFragment)(container =>
            {
                container.OpenComponent<MudTabs>(0);
                container.AddAttribute(1, "ChildContent", (RenderFragment)RenderTabs);
                container.CloseComponent();
            }));
            builder.CloseComponent();
        }

        /// <summary>
        /// Runs on every render, so changing the coupon type in the form adds or removes tabs at
        /// once. For example, CouponType 3 gives the promotion, conflict, AB and exclude tabs, 5
        /// gives promotion, conflict, group and exclude, and 10 gives only promotion and conflict.
        /// </summary>
        private void RenderTabs(RenderTreeBuilder builder)
        {
            builder.AddContent(0, TabPanel("優惠資料", RenderPromotionTab));
            builder.AddContent(1, TabPanel("排除優惠", RenderConflictTab));
            // The conditional panels keep the fixed sequences 2, 3 and 4, so the diff matches each
            // panel to its own slot even when earlier ones are absent and does not reuse one panel
            // for another.
            if (data.CouponType == 3)
            {
                builder.AddContent(2, TabPanel("AB區", RenderPairTab));
            }
            if (data.CouponType == 5)
            {
                builder.AddContent(3, TabPanel("產品組合", RenderGroupTab));
            }
            if (data.CouponType != 10)
            {
                builder.AddContent(4, TabPanel("排除商品或組合", RenderExcludeTab));
            }
        }

        /// <summary>
        /// The save button awaits OnSend. The back button rebuilds the list URL from the same route
        /// values this page received.
        /// </summary>
        private void RenderPromotionTab(RenderTreeBuilder builder)
        {
            builder.AddContent(0, Card(RenderPromotionForm));
            builder.AddContent(1, Paper(buttons =>
            {
                buttons.AddContent(0, Button("儲存", MudBlazor.Variant.Filled, MudBlazor.Color.Primary, AsyncClickCallback(OnSend)));
                buttons.AddContent(1, Button("返回", MudBlazor.Variant.Filled, MudBlazor.Color.Secondary,
                    ClickCallback(() => _navigation.NavigateTo($"/promotionlist/{CurrentPage}/{SoryType}/{SortLabel}")), cssClass: "mx-2"));
            }));
        }

        /// <summary>
        /// IsValid and Errors are two-way bound, so the form pushes its validation result into
        /// success and errors after each check. The reference capture stores the live MudForm in
        /// form, and it is only set once the form has rendered.
        /// </summary>
        private void RenderPromotionForm(RenderTreeBuilder builder)
        {
            builder.OpenComponent<MudForm>(0);
            builder.AddAttribute(1, "Style", "width:100%");
            builder.AddAttribute(2, "IsValid", success);
            builder.AddAttribute(3, "IsValidChanged", Bind<bool>(value => success = value));
            builder.AddAttribute(4, "Errors", errors);
            builder.AddAttribute(5, "ErrorsChanged", Bind<string[]>(value => errors = value));
            builder.AddAttribute(6, "ChildContent", Grid(RenderPromotionFields));
            builder.AddComponentReferenceCapture(7, value => form = (MudForm)value);
            builder.CloseComponent();
        }

        /// <summary>
        /// The common fields come first. The switch then adds the inputs for the chosen coupon
        /// type, and each case uses its own sequence range (10 to 33), so the diff never pairs a
        /// field of one type with a field of another, such as a decimal field with an int field.
        /// </summary>
        private void RenderPromotionFields(RenderTreeBuilder builder)
        {
            builder.AddContent(0, Field(TextField("優惠名稱", data.PromotionName, Bind<string>(value => data.PromotionName = value), required: true)));
            builder.AddContent(1, Field(Switch("啟用手動輸入優惠代碼", data.IsCoupon, value => data.IsCoupon = value)));
            builder.AddContent(2, Field(DatePicker("起始日期", data.SDate, value => data.SDate = value)));
            builder.AddContent(3, Field(DatePicker("結束日期", data.EDate, value => data.EDate = value)));
            // Bound as an int. The "0" format shows it without decimals.
            builder.AddContent(4, Field(TextField("優惠順序(小=>大)", data.ExcuteSeq, Bind<int>(value => data.ExcuteSeq = value), "0")));
            builder.AddContent(5, Field(CouponTypeSelect()));

            // A coupon type with no case here, such as 2, gets no type-specific fields.
            switch (data.CouponType)
            {
                case 0:
                    builder.AddContent(10, Field(TargetNumberField("目標金額")));
                    builder.AddContent(11, Field(MultiDiscountSwitch()));
                    builder.AddContent(12, Field(DiscountNumberField("折扣金額")));
                    break;
                case 1:
                    builder.AddContent(13, Field(TargetNumberField("目標金額")));
                    builder.AddContent(14, Field(MultiDiscountSwitch()));
                    // The format is null for the rate fields so decimals are not rounded away.
                    // With "0", a rate of 0.85 would display as "1".
                    builder.AddContent(15, Field(DiscountNumberField("折數(小數)", null)));
                    break;
                case 3:
                    builder.AddContent(16, Field(DiscountNumberField("折扣金額")));
                    break;
                case 4:
                    builder.AddContent(17, Field(TargetNumberField("商品金額")));
                    builder.AddContent(18, Field(TargetNumField()));
                    builder.AddContent(19, Field(DiscountNumberField("組合金額")));
                    break;
                case 5:
                    builder.AddContent(20, Field(DiscountNumberField("折扣金額")));
                    break;
                case 6:
                    // The short overload of ProductClassSelect is used here: outlined, current UI
                    // culture, and lowercase ids.
                    builder.AddContent(21, Field(ProductClassSelect(data.StrProductClassId, value => data.StrProductClassId = value)));
                    builder.AddContent(22, Field(TargetNumField()));
                    builder.AddContent(23, Field(DiscountNumberField("組合金額")));
                    break;
                case 7:
                    builder.AddContent(24, Field(DiscountNumberField("折扣金額")));
                    // Field(null) still renders an empty MudItem, because GridItem skips only the
                    // ChildContent. This keeps a blank grid cell next to the discount field.
                    builder.AddContent(25, Field(null));
                    break;
                case 8:
                    builder.AddContent(26, Field(ProductClassSelect(data.StrProductClassId, value => data.StrProductClassId = value)));
                    builder.AddContent(27, Field(TargetNumField()));
                    builder.AddContent(28, Field(DiscountNumberField("折數(小數)", null)));
                    break;
                case 9:
                    builder.AddContent(29, Field(ProductClassSelect(data.StrProductClassId, value => data.StrProductClassId = value)));
                    builder.AddContent(30, Field(TargetNumField()));
                    builder.AddContent(31, Field(TargetNumberField("目標金額")));
                    break;
                case 10:
                    builder.AddContent(32, Field(TargetNumberField("每滿金額")));
                    builder.AddContent(33, Field(DiscountNumberField("贈送購物金")));
                    break;
            }

            // The coupon code and usage limits appear only while the manual coupon switch is on.
            // Their sequences (40 to 42) sit above the switch range so they never collide with it.
            if (data.IsCoupon)
            {
                builder.AddContent(40, Field(TextField("優惠代碼/優惠劵開頭碼", data.CouponNo, Bind<string>(value => data.CouponNo = value))));
                builder.AddContent(41, Field(TextField("使用次數", data.LimitedCount, Bind<int>(value => data.LimitedCount = value), "0")));
                builder.AddContent(42, Field(TextField("限制總使用次數", data.LimitedTotalCount, Bind<int>(value => data.LimitedTotalCount = value), "0")));
            }
        }

        /// <summary>
        /// The conflict tab pairs a promotion picker and an exclusion type with an add button that
        /// calls AddConflict. The table below loads rows through ServerReload, with columns of 35%,
        /// 35% and auto width, and its instance is kept in table.
        /// </summary>
        private void RenderConflictTab(RenderTreeBuilder builder)
        {
            builder.AddContent(0, Card(Grid(grid =>
            {
                grid.AddContent(0, GridItem(4, RenderPromotionKeySelect));
                grid.AddContent(1, GridItem(4, RenderExcludeTypeSelect));
                grid.AddContent(2, GridItem(4, Button("加入排除", null, MudBlazor.Color.Primary, ClickCallback(AddConflict), style: "margin-top:10px")));
                grid.AddContent(3, GridItem(12, Table<PromotionConflict>(ServerReload, "300",
                    new[] { "35%", "35%", null },
                    new[] { "排除優惠", "排除類型", "動作" },
                    context => row =>
                    {
                        // The row cells must follow the order of the headers array given to Table,
                        // because the headers and cells are rendered as parallel columns.
                        row.AddContent(0, Cell("產品名稱", context.ExcludePromotionName));
                        row.AddContent(1, Cell("排除類型", context.ExcludeTypeName));
                        row.AddContent(2, DeleteCell(ClickCallback(() => Delete(context))));
                    },
                    value => table = value)));
            })));
        }

        /// <summary>
        /// The value 0 is the "please select" placeholder, and real promotions are listed by start
        /// date. Reusing sequence 1 inside the loop is the normal Blazor pattern for repeated
        /// items.
        /// </summary>
        private void RenderPromotionKeySelect(RenderTreeBuilder builder)
        {
            builder.OpenComponent<MudSelect<int>>(0);
            builder.AddAttribute(1, "Variant", MudBlazor.Variant.Outlined);
            builder.AddAttribute(2, "Value", SeletedPromotionKey);
            builder.AddAttribute(3, "ValueChanged", Bind<int>(value => SeletedPromotionKey = value));
            builder.AddAttribute(4, "ChildContent", (RenderFragment)(options =>
            {
                options.AddContent(0, SelectItem(0, "請選擇"));
                foreach (var item in promotions.OrderBy(e => e.SDate))
                {
                    options.AddContent(1, SelectItem(item.PromotionKey, item.PromotionName));
                }
            }));
            builder.CloseComponent();
        }

        /// <summary>
        /// Offers two exclusion types: 0 for always excluding and 1 for excluding only when the
        /// other promotion is used. The choice is kept in SelectExcludeType.
        /// </summary>
        private void RenderExcludeTypeSelect(RenderTreeBuilder builder)
        {
            builder.OpenComponent<MudSelect<int>>(0);
            builder.AddAttribute(1, "Variant", MudBlazor.Variant.Outlined);
            builder.AddAttribute(2, "Value", SelectExcludeType);
            builder.AddAttribute(3, "ValueChanged", Bind<int>(value => SelectExcludeType = value));
            builder.AddAttribute(4, "ChildContent", (RenderFragment)(options =>
            {
                options.AddContent(0, SelectItem(0, "強制排除"));
                options.AddContent(1, SelectItem(1, "有使用才排除"));
            }));
            builder.CloseComponent();
        }

        /// <summary>
        /// Shown only for CouponType 3. The chosen zone goes to ABTypeChanged and the chosen class
        /// into ProductClassId, and ABTypeSend adds the pair. The rows load through ServerReload4
        /// into table4.
        /// </summary>
        private void RenderPairTab(RenderTreeBuilder builder)
        {
            builder.AddContent(0, Card(Grid(grid =>
            {
                grid.AddContent(0, GridItem(4, RenderABTypeSelect));
                // Unlike the short overload, this call is not outlined, uses CurrentCulture rather
                // than CurrentUICulture, and keeps the id text as ToString produces it.
                grid.AddContent(1, GridItem(4, ProductClassSelect("產品類別", ProductClassId, value => ProductClassId = value, false, CultureInfo.CurrentCulture, false)));
                grid.AddContent(2, GridItem(2, Button("新增", MudBlazor.Variant.Filled, MudBlazor.Color.Primary, ClickCallback(ABTypeSend))));
                grid.AddContent(3, GridItem(12, Table<PromotionPair>(ServerReload4, null,
                    new[] { null, "20%" },
                    new[] { "分類名稱", "動作" },
                    context => row =>
                    {
                        row.AddContent(0, Cell("分類名稱", context.ProductClassName));
                        row.AddContent(1, DeleteCell(AsyncClickCallback(() => DelPair(context))));
                    },
                    value => table4 = value)));
            })));
            // Paper(null) renders an empty padded block under the card as spacing.
            builder.AddContent(1, Paper(null));
        }

        /// <summary>
        /// No Value attribute is passed, so MudSelect tracks its own display value and each
        /// selection is simply forwarded to ABTypeChanged (0 for zone A, 1 for zone B).
        /// </summary>
        private void RenderABTypeSelect(RenderTreeBuilder builder)
        {
            builder.OpenComponent<MudSelect<int>>(0);
            builder.AddAttribute(1, "Variant", MudBlazor.Variant.Outlined);
            builder.AddAttribute(2, "ValueChanged", Bind<int>(value => ABTypeChanged(value)));
            builder.AddAttribute(3, "ChildContent", (RenderFragment)(options =>
            {
                options.AddContent(0, SelectItem(0, "A區"));
                options.AddContent(1, SelectItem(1, "B區"));
            }));
            builder.CloseComponent();
        }

        /// <summary>
        /// Shown only for CouponType 5. Entering a model number sends the text to AddGroupProduct,
        /// and the group rows load through ServerReload2 into table2.
        /// </summary>
        private void RenderGroupTab(RenderTreeBuilder builder)
        {
            builder.AddContent(0, Card(Grid(grid =>
            {
                // Created directly with a Func<string, Task> because Bind only accepts a
                // synchronous Action, and the handler here has to be awaited.
                grid.AddContent(0, GridItem(12, TextField("輸入型號", SearchProductGroupNo,
                    EventCallback.Factory.Create(this, new Func<string, Task>(AddGroupProduct)), outlined: false)));
                grid.AddContent(1, GridItem(12, Table<PromotinToProductGroup>(ServerReload2, null,
                    new[] { null, "20%", "20%" },
                    new[] { "組合代碼", "組合名稱", "動作" },
                    context => row =>
                    {
                        row.AddContent(0, Cell("產品名稱", context.ProductGroupNo));
                        row.AddContent(1, Cell("組合名稱", context.ProductGroupName));
                        row.AddContent(2, DeleteCell(AsyncClickCallback(() => DelGroup(context))));
                    },
                    value => table2 = value)));
            })));
            builder.AddContent(1, Paper(null));
        }

        private void RenderExcludeTab(RenderTreeBuilder builder)
        {
            builder.AddContent(0, Card(Grid(grid =>
            {
                // Committing a model number sends it to AddExclude. The inputs below depend on the
                // coupon type.
                grid.AddContent(0, GridItem(12, TextField("輸入型號", SearchExcludeNo,
                    EventCallback.Factory.Create(this, new Func<string, Task>(AddExclude)), outlined: false)));
                // CouponType 4 excludes by amount through TargetMoney and MoneyExcludeAdd. Any
                // other type excludes by product class through StrTargetProductClassId and
                // ClassExcludeAdd. Different sequences (1, 2 versus 3, 4) keep the two variants
                // from being diffed into each other.
                if (data.CouponType == 4)
                {
                    grid.AddContent(1, GridItem(5, TextField("輸入金額", TargetMoney, Bind<decimal>(value => TargetMoney = value), outlined: false)));
                    grid.AddContent(2, GridItem(5, Button("新增", MudBlazor.Variant.Filled, MudBlazor.Color.Primary, AsyncClickCallback(MoneyExcludeAdd), style: "margin-top:10px")));
                }
                else
                {
                    grid.AddContent(3, GridItem(5, ProductClassSelect(StrTargetProductClassId, value => StrTargetProductClassId = value)));
                    grid.AddContent(4, GridItem(5, Button("新增", MudBlazor.Variant.Filled, MudBlazor.Color.Primary, AsyncClickCallback(ClassExcludeAdd), style: "margin-top:10px")));
                }
                // The exclusion rows load through ServerReload3, and the instance is kept in
                // table3.
                grid.AddContent(5, GridItem(12, Table<PromotionExcludes>(ServerReload3, null,
                    new[] { null, "20%", "20%" },
                    new[] { "排除代碼", "排除名稱", "動作" },
                    context => row =>
                    {
                        row.AddContent(0, Cell("排除代碼", context.ExcludeNo));
                        row.AddContent(1, Cell("排除名稱", context.ExcludeName));
                        row.AddContent(2, DeleteCell(AsyncClickCallback(() => DelExclude(context))));
                    },
                    value => table3 = value)));
            })));
            builder.AddContent(1, Paper(null));
        }

        /// <summary>
        /// TargetNumberField, DiscountNumberField, TargetNumField and MultiDiscountSwitch let
        /// several switch cases share one data property under different labels.
        /// </summary>
        private RenderFragment TargetNumberField(string label) =>
            TextField(label, data.TargetNumber, Bind<decimal>(value => data.TargetNumber = value), "0");

        private RenderFragment DiscountNumberField(string label, string format = "0") =>
            TextField(label, data.DiscountNumber, Bind<decimal>(value => data.DiscountNumber = value), format);

        private RenderFragment TargetNumField() =>
            TextField("件數", data.TargetNum, Bind<int>(value => data.TargetNum = value), "0");

        private RenderFragment MultiDiscountSwitch() =>
            Switch("使用多重折扣計算", data.CountWithDiscountBefore, value => data.CountWithDiscountBefore = value);

        /// <summary>
        /// A MudSelect&lt;short&gt; filled from the options service. Picking a type writes
        /// data.CouponType, and the re-render that follows makes RenderTabs and the field switch
        /// switch to the new layout.
        /// </summary>
        private RenderFragment CouponTypeSelect() => builder =>
        {
            builder.OpenComponent<MudSelect<short>>(0);
            builder.AddAttribute(1, "Label", "優惠類型");
            builder.AddAttribute(2, "Variant", MudBlazor.Variant.Outlined);
            builder.AddAttribute(3, "Value", data.CouponType);
            builder.AddAttribute(4, "ValueChanged", Bind<short>(value => data.CouponType = value));
            builder.AddAttribute(5, "ChildContent", (RenderFragment)(options =>
            {
                foreach (var item in _optionsService.GetCouponTypes())
                {
                    options.AddContent(0, SelectItem(item.Key, item.Value));
                }
            }));
            builder.CloseComponent();
        };

        /// <summary>
        /// The preset used by the promotion form and the exclude tab: this label, outlined, current
        /// UI culture and lowercase ids.
        /// </summary>
        private RenderFragment ProductClassSelect(string value, Action<string> setter) =>
            ProductClassSelect("產品分類(不含子分類，不同可以設定商品排除)", value, setter, true, CultureInfo.CurrentUICulture, true);

        /// <summary>
        /// Lists the classes returned by GetProductClasses for a null Guid? and the LCID of the
        /// given culture. The option values are the ids as strings, lowercased when lowerCaseIds is
        /// true.
        /// </summary>
        private RenderFragment ProductClassSelect(string label, string value, Action<string> setter, bool outlined, CultureInfo culture, bool lowerCaseIds) => builder =>
        {
            builder.OpenComponent<MudSelect<string>>(0);
            builder.AddAttribute(1, "Label", label);
            if (outlined)
            {
                builder.AddAttribute(2, "Variant", MudBlazor.Variant.Outlined);
            }
            builder.AddAttribute(3, "Value", value);
            // T is inferred as string from setter, so this callback matches
            // MudSelect<string>.ValueChanged.
            builder.AddAttribute(4, "ValueChanged", Bind(setter));
            builder.AddAttribute(5, "ChildContent", (RenderFragment)(options =>
            {
                foreach (var item in _optionsService.GetProductClasses(default(Guid?), culture.LCID))
                {
                    var id = item.ProductClassId.ToString();
                    options.AddContent(0, SelectItem(lowerCaseIds ? id.ToLower() : id, item.ProductClassName));
                }
            }));
            builder.CloseComponent();
        };

        /// <summary>
        /// Wraps content in a MudTabPanel titled with the text.
        /// </summary>
        private RenderFragment TabPanel(string text, RenderFragment content) => builder =>
        {
            builder.OpenComponent<MudTabPanel>(0);
            builder.AddAttribute(1, "Text", text);
            builder.AddAttribute(2, "ChildContent", content);
            builder.CloseComponent();
        };

        /// <summary>
        /// Nests content inside MudCard and MudCardContent.
        /// </summary>
        private RenderFragment Card(RenderFragment content) => builder =>
        {
            builder.OpenComponent<MudCard>(0);
            builder.AddAttribute(1, "ChildContent", (RenderFragment)(card =>
            {
                card.OpenComponent<MudCardContent>(0);
                card.AddAttribute(1, "ChildContent", content);
                card.CloseComponent();
            }));
            builder.CloseComponent();
        };

        private RenderFragment Grid(RenderFragment content) => builder =>
        {
            builder.OpenComponent<MudGrid>(0);
            builder.AddAttribute(1, "ChildContent", content);
            builder.CloseComponent();
        };

        /// <summary>
        /// The CSS classes center and pad the contents. With null content the paper renders empty
        /// and only adds spacing.
        /// </summary>
        private RenderFragment Paper(RenderFragment content) => builder =>
        {
            builder.OpenComponent<MudPaper>(0);
            builder.AddAttribute(1, "Class", "pa-4 justify-center my-4 mud-text-align-center");
            if (content != null)
            {
                builder.AddAttribute(2, "ChildContent", content);
            }
            builder.CloseComponent();
        };

        /// <summary>
        /// Each form field takes the full width on extra-small screens and half the width from sm
        /// up.
        /// </summary>
        private RenderFragment Field(RenderFragment content) => GridItem(12, 6, 6, content);

        private RenderFragment GridItem(int xs, RenderFragment content) => GridItem(xs, null, null, content);

        /// <summary>
        /// The sm and xl breakpoints and the content are added only when they are given. Omitted
        /// attributes keep MudItem's defaults.
        /// </summary>
        private RenderFragment GridItem(int xs, int? sm, int? xl, RenderFragment content) => builder =>
        {
            builder.OpenComponent<MudItem>(0);
            builder.AddAttribute(1, "xs", xs);
            if (sm.HasValue)
            {
                builder.AddAttribute(2, "sm", sm.Value);
            }
            if (xl.HasValue)
            {
                builder.AddAttribute(3, "xl", xl.Value);
            }
            if (content != null)
            {
                builder.AddAttribute(4, "ChildContent", content);
            }
            builder.CloseComponent();
        };

        /// <summary>
        /// Required is added only when true, and Format only when not null. Outlined is the
        /// default, and the tab search fields turn it off.
        /// </summary>
        private RenderFragment TextField<T>(string label, T value, EventCallback<T> valueChanged, string format = null, bool required = false, bool outlined = true) => builder =>
        {
            builder.OpenComponent<MudTextField<T>>(0);
            builder.AddAttribute(1, "Label", label);
            if (required)
            {
                builder.AddAttribute(2, "Required", true);
            }
            if (outlined)
            {
                builder.AddAttribute(3, "Variant", MudBlazor.Variant.Outlined);
            }
            if (format != null)
            {
                builder.AddAttribute(4, "Format", format);
            }
            builder.AddAttribute(5, "Value", value);
            builder.AddAttribute(6, "ValueChanged", valueChanged);
            builder.CloseComponent();
        };

        /// <summary>
        /// Binds a boolean switch; each change goes through Bind, so the page re-renders and a
        /// switch such as IsCoupon shows or hides its fields.
        /// </summary>
        private RenderFragment Switch(string label, bool value, Action<bool> setter) => builder =>
        {
            builder.OpenComponent<MudSwitch<bool>>(0);
            builder.AddAttribute(1, "Label", label);
            builder.AddAttribute(2, "Color", MudBlazor.Color.Primary);
            builder.AddAttribute(3, "Value", value);
            builder.AddAttribute(4, "ValueChanged", Bind(setter));
            builder.CloseComponent();
        };

        /// <summary>
        /// The date picker works on a nullable DateTime, so SDate and EDate can stay empty.
        /// </summary>
        private RenderFragment DatePicker(string label, DateTime? date, Action<DateTime?> setter) => builder =>
        {
            builder.OpenComponent<MudDatePicker>(0);
            builder.AddAttribute(1, "Label", label);
            builder.AddAttribute(2, "Variant", MudBlazor.Variant.Outlined);
            builder.AddAttribute(3, "Date", date);
            builder.AddAttribute(4, "DateChanged", Bind(setter));
            builder.CloseComponent();
        };

        /// <summary>
        /// text is an object, so a promotion name or any other value can be shown as the option
        /// caption.
        /// </summary>
        private RenderFragment SelectItem<T>(T value, object text) => builder =>
        {
            builder.OpenComponent<MudSelectItem<T>>(0);
            builder.AddAttribute(1, "Value", value);
            builder.AddAttribute(2, "ChildContent", (RenderFragment)(content => content.AddContent(0, text)));
            builder.CloseComponent();
        };

        /// <summary>
        /// A null variant leaves MudButton's default, as the conflict tab's add button does. The
        /// class and style are added only when provided.
        /// </summary>
        private RenderFragment Button(string text, MudBlazor.Variant? variant, MudBlazor.Color color, EventCallback<MouseEventArgs> onClick, string cssClass = null, string style = null) => builder =>
        {
            builder.OpenComponent<MudButton>(0);
            if (variant.HasValue)
            {
                builder.AddAttribute(1, "Variant", variant.Value);
            }
            builder.AddAttribute(2, "Color", color);
            builder.AddAttribute(3, "OnClick", onClick);
            if (cssClass != null)
            {
                builder.AddAttribute(4, "Class", cssClass);
            }
            if (style != null)
            {
                builder.AddAttribute(5, "Style", style);
            }
            builder.AddAttribute(6, "ChildContent", (RenderFragment)(content => content.AddContent(0, text)));
            builder.CloseComponent();
        };

        /// <summary>
        /// The two-argument lambda matches MudTable's ServerData signature and drops the
        /// cancellation token. The headers and columnWidths arrays are read position by position,
        /// one entry per column.
        /// </summary>
        private RenderFragment Table<T>(Func<MudBlazor.TableState, Task<MudBlazor.TableData<T>>> serverData, string height, string[] columnWidths, string[] headers, RenderFragment<T> rowTemplate, Action<MudTable<T>> reference) => builder =>
        {
            builder.OpenComponent<MudTable<T>>(0);
            builder.AddAttribute(1, "ServerData", new Func<MudBlazor.TableState, CancellationToken, Task<MudBlazor.TableData<T>>>((state, token) => serverData(state)));
            builder.AddAttribute(2, "Dense", false);
            builder.AddAttribute(3, "Hover", true);
            if (height != null)
            {
                builder.AddAttribute(4, "Height", height);
            }
            // Turns each width into a col tag, and a null width becomes a bare col. For example,
            // {"35%","35%",null} gives two 35% columns and one that takes the rest.
            builder.AddAttribute(5, "ColGroup", (RenderFragment)(columns => columns.AddMarkupContent(0,
                string.Concat(columnWidths.Select(width => width == null ? "<col>" : $"<col style=\"width: {width}\">")))));
            builder.AddAttribute(6, "HeaderContent", (RenderFragment)(header =>
            {
                foreach (var title in headers)
                {
                    header.OpenComponent<MudTh>(0);
                    header.AddAttribute(1, "ChildContent", (RenderFragment)(cell => cell.AddContent(0, title)));
                    header.CloseComponent();
                }
            }));
            builder.AddAttribute(7, "RowTemplate", rowTemplate);
            builder.AddAttribute(8, "PagerContent", (RenderFragment)(pager =>
            {
                pager.OpenComponent<MudTablePager>(0);
                // The page-size choices come from the options service and are the same for every
                // table on this page.
                pager.AddAttribute(1, "PageSizeOptions", _optionsService.GetPageCount());
                pager.CloseComponent();
            }));
            // Casts the captured component to MudTable<T> and passes it to the caller's setter,
            // which stores it in table, table2, table3 or table4.
            builder.AddComponentReferenceCapture(9, value => reference((MudTable<T>)value));
            builder.CloseComponent();
        };

        /// <summary>
        /// DataLabel names the cell when MudTable stacks rows on narrow screens.
        /// </summary>
        private RenderFragment Cell(string label, object value) => builder =>
        {
            builder.OpenComponent<MudTd>(0);
            builder.AddAttribute(1, "DataLabel", label);
            builder.AddAttribute(2, "ChildContent", (RenderFragment)(cell => cell.AddContent(0, value)));
            builder.CloseComponent();
        };

        /// <summary>
        /// Wraps a delete icon button in a tooltip. The row's own delete handler is passed in as
        /// onClick.
        /// </summary>
        private RenderFragment DeleteCell(EventCallback<MouseEventArgs> onClick) => builder =>
        {
            builder.OpenComponent<MudTd>(0);
            builder.AddAttribute(1, "DataLabel", "操作");
            builder.AddAttribute(2, "ChildContent", (RenderFragment)(cell =>
            {
                cell.OpenComponent<MudTooltip>(0);
                cell.AddAttribute(1, "Text", "Delete");
                cell.AddAttribute(2, "ChildContent", (RenderFragment)(tooltip =>
                {
                    tooltip.OpenComponent<MudIconButton>(0);
                    tooltip.AddAttribute(1, "Icon", MudBlazor.Icons.Material.Filled.Delete);
                    tooltip.AddAttribute(2, "OnClick", onClick);
                    tooltip.CloseComponent();
                }));
                cell.CloseComponent();
            }));
            builder.CloseComponent();
        };

        /// <summary>
        /// Using this as the receiver makes the event go through this component, which for a
        /// ComponentBase-derived page means it re-renders after the setter runs.
        /// </summary>
        private EventCallback<T> Bind<T>(Action<T> setter) => EventCallback.Factory.Create(this, setter);

        /// <summary>
        /// Ignores the MouseEventArgs and runs a synchronous action, such as a navigation or
        /// AddConflict.
        /// </summary>
        private EventCallback<MouseEventArgs> ClickCallback(Action action) => EventCallback.Factory.Create<MouseEventArgs>(this, action);

        /// <summary>
        /// The asynchronous version, whose task is awaited before the re-render, as used by OnSend
        /// and the delete handlers.
        /// </summary>
        private EventCallback<MouseEventArgs> AsyncClickCallback(Func<Task> action) => EventCallback.Factory.Create<MouseEventArgs>(this, action);
    }
}
