/*
 * Renders one member's activity sign-up as a summary row with a collapsible detail block and a
 * cancel button. OnParametersSet uses a fresh context from the factory to load the activity
 * setting, the activity with its main cover images, the sign-up's detail rows, the activity's
 * charges and any order linked to the sign-up. It then derives each charge's Count, the fee Total
 * and the display names. BuildRenderTree only reads these fields, and Blazor runs OnParametersSet
 * before each render that follows a parameter change. Cancel marks the sign-up as cancelled in the
 * database and passes the linked order's key to the parent through OnCancelClick.
 */
using BrabeTia.Context;
using BrabeTia.Models.Orders;
using BrabeTia.Models.SignUp;
using BrabeTia.Models.WebSites;
using BrabeTia.Utils;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.EntityFrameworkCore;
using Z.EntityFramework.Plus;

namespace BrabeTia.Public.PublicApp.Members.Datas;

/// <summary>
/// A component with a hand-written render tree. Its protected fields hold the data loaded for the
/// current SignUp, and the render method reads them.
/// </summary>
public class RegisterItem : ComponentBase
{
    /// <summary>
    /// Each method creates and disposes its own short-lived context from this factory, so no
    /// context is held across renders or events.
    /// </summary>
    [Inject]
    IDbContextFactory<BrabeTiaContext> _dbContextFactory { get; set; }
    /// <summary>
    /// Supplies the lookups that turn an order's pay type and status codes into display names.
    /// </summary>
    [Inject]
    BrabeTia.Service.Commons.Interface.IOptionService _optionService { get; set; }
    /// <summary>
    /// The sign-up being shown. Its keys drive every query, and when it is null OnParametersSet
    /// loads nothing.
    /// </summary>
    [Parameter]
    public SignUp SignUp { get; set; }
    /// <summary>
    /// Receives the OrderMasterKey of the linked order after a cancellation, or 0 when no order was
    /// loaded.
    /// </summary>
    [Parameter]
    public EventCallback<int> OnCancelClick { get; set; }
    /// <summary>
    /// Filled by a projection that copies only the listed columns plus Images. LoadPath is set
    /// after the query.
    /// </summary>
    protected Models.SignUp.Activity activity;
    protected ActivitySetting activitySetting;
    protected OrderMaster orderMaster;
    /// <summary>
    /// The order detail row that links this sign-up to an order. When it is null, orderMaster is
    /// not assigned in that pass.
    /// </summary>
    protected OrderDetail orderDetails;
    /// <summary>
    /// One row per registrant. It starts as an empty list, so the render loops have something to
    /// iterate before any load.
    /// </summary>
    protected List<SignUpDetail> signDetails = new List<SignUpDetail>();
    /// <summary>
    /// This activity's charges, ordered by SortBy. Each charge's Count is filled in from
    /// signDetails.
    /// </summary>
    protected List<ActivityCharge> activityCharges = new List<ActivityCharge>();
    /// <summary>
    /// Sum of Count × ActivityChargeAmount over activityCharges, recomputed on every parameter set.
    /// </summary>
    protected decimal Total;
    /// <summary>
    /// Runs whenever the parent supplies parameters, so every field is reloaded each time, not only
    /// on first render.
    /// </summary>
    protected override void OnParametersSet()
    {
        if (SignUp is not null)
        {
            // The context is disposed when the if block ends, after all queries in this method
            // have run.
            using var context = _dbContextFactory.CreateDbContext();
            // Takes the first setting with a matching key. FirstOrDefault yields null when there
            // is none.
            activitySetting = context.ActivitySetting.Where(e => e.ActivitySettingKey == SignUp.ActivitySettingKey).FirstOrDefault();

            // Pairs each activity with b, its list of images. The list comes from joining
            // ResourceImagesFiles with ActivityImage on ResourceImagesFilesId. It keeps only rows
            // for this activity whose ImageType is the enum value in the filter and whose IsMain
            // is true, sorts them by SortBy, and copies the display fields into new
            // ResourceImagesFiles objects. The ActivityKey filter is applied after that
            // projection, and EF translates the whole chain into one query.
            activity = context.Activity.Select(a => new
            {
                a,
                b = context.ResourceImagesFiles.Join(context.ActivityImage, b1 => b1.ResourceImagesFilesId,
                    b2 => b2.ResourceImagesFilesId, (b1,b2)=> new{b1 ,b2}).Where(h =>h.b2.ActivityKey ==a.ActivityKey 
                        && h.b2.ImageType == (int)ActivityImageTypeEnums.封面圖片
                        && h.b2.IsMain == true).OrderBy(h=>h.b2.SortBy).Select(h=>new ResourceImagesFiles{

                    LoadPath = h.b1.LoadPath,   
                    IsMain = h.b1.IsMain,
                    Alt = h.b1.Alt,
                    Title = h.b1.Title,
                    ImageType = h.b2.ImageType
                } ).ToList()
            }).Where(h => h.a.ActivityKey == SignUp.ActivityKey).Select(h => new Models.SignUp.Activity
            {
                ActivityKey = h.a.ActivityKey,
                ActivityName = h.a.ActivityName,
                ActivityNo = h.a.ActivityNo,
                ActivityDescription = h.a.ActivityDescription,
                ActivityLocationDescription = h.a.ActivityLocationDescription,
                ActivityShortDescription = h.a.ActivityShortDescription,
                ActivityPriceDescription = h.a.ActivityPriceDescription,
                Images = h.b
            }).FirstOrDefault();

            // LoadPath becomes the path of the first matching image in SortBy order, or null when
            // the list is empty.
            activity.LoadPath = activity.Images.Select(e=>e.LoadPath).FirstOrDefault();

            // Loads every registrant row that belongs to this sign-up.
            signDetails = context.SignUpDetail.Where(e => e.SignUpKey == SignUp.SignUpKey).ToList();

            activityCharges = context.ActivityCharge.Where(e => e.ActivityKey == SignUp.ActivityKey).OrderBy(e=>e.SortBy).ToList();

            // Reset before summing because the method can run again on the same instance. Without
            // it, Total would keep growing across parameter sets.
            Total = 0;
            foreach(var item in activityCharges)
            {
                // Count is the number of registrant rows pointing at this charge. Example: rows
                // with charge keys A, A, B and amounts A=500, B=300 give counts 2 and 1, so Total
                // = 2×500 + 1×300 = 1300. A charge with no rows gets 0 and adds nothing. Rows
                // whose charge key is not among this activity's charges are not counted.
                item.Count =signDetails.Where(e => e.ActivityChargeKey == item.ActivityChargeKey).Count();
                Total +=(decimal) item.Count * item.ActivityChargeAmount;
            }

            foreach(var item in signDetails)
            {
                // Sets the charge name shown in parentheses after each registrant heading. It is
                // null when the row's charge key is not in activityCharges.
                item.ChargeTypeName = activityCharges.Where(e => e.ActivityChargeKey == item.ActivityChargeKey).Select(e=>e.ActivityChargeName).FirstOrDefault();
            }

            // Finds the order line whose FromType is the sign-up enum value and whose
            // ProductDetailKey equals the SignUpKey. Only the first match is used.
            orderDetails = context.OrderDetail.Where(e => e.FromType == (int)OrderFromTypeEnums.報名活動
                && e.ProductDetailKey == SignUp.SignUpKey).FirstOrDefault();

            // orderMaster is assigned only inside this branch. Otherwise the order cells read a
            // null-conditional value.
            if (orderDetails is not null)
            {
                orderMaster = context.OrderMaster.Where(e => e.OrderMasterId == orderDetails.OrderMasterId).FirstOrDefault();
                // GetValueOrDefault returns the default value instead of throwing when a code has
                // no entry in the lookup.
                orderMaster.PayTypeName = _optionService.GetPayType().GetValueOrDefault(orderMaster.PayType);
                orderMaster.StatusCodeName = _optionService.GetOrderStatus().GetValueOrDefault(orderMaster.StatusCode);
            }
        }
    }

    /// <summary>
    /// Uses Z.EntityFramework.Plus UpdateAsync, which runs a set-based UPDATE in the database
    /// without loading the entity. It sets StatusCode to the cancellation enum value and
    /// LastUpdateTime to local server time.
    /// </summary>
    protected async Task Cancel()
    {
        using var context = _dbContextFactory.CreateDbContext();
        await context.SignUp.Where(e => e.SignUpKey == SignUp.SignUpKey).UpdateAsync(e => new SignUp
        {
            StatusCode = (int)SignUpStatusCodeEnums.報名取消,
            LastUpdateTime = DateTime.Now
        });
        // UpdateAsync has already executed its statement. This call only persists changes that
        // this context tracks.
        await context.SaveChangesAsync();

        // Sends the order key, or 0 when no order was loaded. This component's fields are not
        // reloaded here; they refresh the next time OnParametersSet runs.
        await OnCancelClick.InvokeAsync(orderMaster?.OrderMasterKey ?? 0);
    }

    /// <summary>
    /// Sequence numbers are fixed constants per source position, and the diff uses them to match
    /// frames between renders. They must stay unique and literal. Inside loops, every iteration
    /// reuses the same numbers. The output has an outer item div holding the summary row, then the
    /// collapsible block with the contact table, the charge breakdown and the registrant accordion.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "item");
        builder.OpenElement(2, "div");
        builder.AddAttribute(3, "class", "pd-rtable pd-rtable--collapse");
        builder.OpenElement(4, "ul");
        // Static header cells for the summary row, emitted as one markup frame.
        builder.AddMarkupContent(5, "<li class=\"tr\"><div class=\"pd-rtable-cell th\">活動日期</div>\n                <div class=\"pd-rtable-cell th name\">活動名稱</div>\n                <div class=\"pd-rtable-cell th\">總金額</div>\n                <div class=\"pd-rtable-cell th date\">報名時間</div>\n                <div class=\"pd-rtable-cell th\">付款方式</div>\n                <div class=\"pd-rtable-cell th\">處理狀況</div>\n                <div class=\"pd-rtable-cell th\">取消報名</div></li>\n            ");
        builder.OpenElement(6, "li");
        builder.AddAttribute(7, "class", "tr");
        builder.OpenElement(8, "div");
        builder.AddAttribute(9, "class", "pd-rtable-cell td");
        builder.AddMarkupContent(10, "<span>活動日期:</span>\n                    ");
        // The activity date is formatted as yyyy/MM/dd, e.g. 2024/03/05.
        builder.AddContent(11, activitySetting.ActivitySDate.Value.ToString("yyyy/MM/dd"));
        builder.CloseElement();
        builder.AddMarkupContent(12, "\n                ");
        builder.OpenElement(13, "div");
        builder.AddAttribute(14, "class", "pd-rtable-cell td name");
        builder.AddMarkupContent(15, "<span>活動名稱:</span>\n                    ");
        builder.OpenElement(16, "a");
        // The collapse target id is built from the sign-up key, and the detail block further down
        // uses the same id. Each instance of this component therefore has its own id.
        builder.AddAttribute(17, "href", "#e" + SignUp.SignUpKey);
        builder.AddAttribute(18, "data-toggle", "collapse");
        builder.AddAttribute(19, "aria-expanded", "false");
        builder.AddAttribute(20, "title", "查看明細");
        builder.AddContent(21, activity.ActivityName);
        builder.AddContent(22, " ");
        builder.AddMarkupContent(23, "<p>(查看報名內容)</p>");
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(24, "\n                                                            \n                ");
        builder.OpenElement(25, "div");
        builder.AddAttribute(26, "class", "pd-rtable-cell td");
        builder.AddMarkupContent(27, "<span>總金額:</span>");
        // Shows the order's FTotal, not the computed Total. With no order, the null-conditional
        // yields null, and "$" plus null renders as just "$".
        builder.AddContent(28, "$" + orderMaster?.FTotal.ToString("F0"));
        builder.CloseElement();
        builder.AddMarkupContent(29, "\n                ");
        builder.OpenElement(30, "div");
        builder.AddAttribute(31, "class", "pd-rtable-cell td date");
        builder.AddMarkupContent(32, "<span>報名時間:</span>");
        builder.AddContent(33, SignUp.CreatedTime.Value.ToString("yyyy/MM/dd"));
        builder.CloseElement();
        builder.AddMarkupContent(34, "\n                ");
        builder.OpenElement(35, "div");
        builder.AddAttribute(36, "class", "pd-rtable-cell td");
        builder.AddMarkupContent(37, "<span>付款方式:</span>");
        builder.AddContent(38, orderMaster?.PayTypeName);
        builder.CloseElement();
        builder.AddMarkupContent(39, "\n                ");
        builder.OpenElement(40, "div");
        builder.AddAttribute(41, "class", "pd-rtable-cell td track");
        builder.AddMarkupContent(42, "<span>處理狀況:</span>");
        builder.AddContent(43, orderMaster?.StatusCodeName);
        builder.CloseElement();
        builder.AddMarkupContent(44, "\n                \n                ");
        builder.OpenElement(45, "div");
        builder.AddAttribute(46, "class", "pd-rtable-cell td");
        builder.AddMarkupContent(47, "<span>取消報名:</span>\n                    ");
        builder.OpenElement(48, "button");
        builder.AddAttribute(49, "class", "cancel");
        // Creating the handler with this as receiver makes the component re-render after Cancel
        // completes.
        builder.AddAttribute(50, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Cancel));
        builder.AddMarkupContent(51, "取消");
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(52, "\n\n    ");
        builder.OpenElement(53, "div");
        // This id matches the href on the activity name link, so clicking the name toggles this
        // block.
        builder.AddAttribute(54, "id", "e" + SignUp.SignUpKey);
        builder.AddAttribute(55, "class", "collapse detail");
        builder.OpenElement(56, "div");
        builder.AddAttribute(57, "class", "detail-table");
        builder.OpenElement(58, "table");
        builder.AddAttribute(59, "width", "100%");
        builder.OpenElement(60, "tbody");
        builder.OpenElement(61, "tr");
        builder.AddMarkupContent(62, "<th width=\"80\">主聯絡人:</th>\n                    ");
        builder.OpenElement(63, "td");
        builder.OpenElement(64, "span");
        builder.AddContent(65, SignUp.ContactName);
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(66, "\n                    ");
        builder.OpenElement(67, "tr");
        builder.AddMarkupContent(68, "<th>手機:</th>\n                    ");
        builder.OpenElement(69, "td");
        builder.AddContent(70, SignUp.Phone);
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(71, "\n                    ");
        builder.OpenElement(72, "tr");
        builder.AddMarkupContent(73, "<th>E-mail:</th>\n                    ");
        builder.OpenElement(74, "td");
        builder.OpenElement(75, "p");
        builder.AddContent(76, SignUp.EMail);
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(77, "\n    \n            ");
        // A static table holding an empty note div.
        builder.AddMarkupContent(78, "<table width=\"100%\"><tbody><tr><td><div class=\"note\"></div></td></tr></tbody></table>");
        builder.CloseElement();
        builder.AddMarkupContent(79, "\n\n        ");
        builder.OpenElement(80, "div");
        builder.AddAttribute(81, "class", "pd-rtable pd-rtable--collapse");
        builder.AddMarkupContent(82, "<div class=\"title\"><span>商品明細</span>\n                <span>Detail</span></div>\n            ");
        builder.OpenElement(83, "ul");
        builder.AddAttribute(84, "class", "info");
        builder.AddMarkupContent(85, "<li class=\"tr\"><div class=\"pd-rtable-cell th\"></div>\n                    <div class=\"pd-rtable-cell th name\">活動名稱</div>\n                    <div class=\"pd-rtable-cell th time\">時段</div>\n                    <div class=\"pd-rtable-cell th\">數量</div>\n                    <div class=\"pd-rtable-cell th\">單價</div>\n                    <div class=\"pd-rtable-cell th\">優惠價</div>\n                    <div class=\"pd-rtable-cell th\">活動費用</div></li>\n\n                \n                ");
        builder.OpenElement(86, "li");
        builder.AddAttribute(87, "class", "tr");
        builder.OpenElement(88, "div");
        builder.AddAttribute(89, "class", "list");
        builder.OpenElement(90, "div");
        builder.AddAttribute(91, "class", "pd-rtable-cell td");
        builder.OpenElement(92, "img");
        // Uses the first cover image path from OnParametersSet. A null path renders the img
        // without a usable source.
        builder.AddAttribute(93, "src", activity.LoadPath);
        builder.AddAttribute(94, "alt");
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(95, "\n                        ");
        builder.OpenElement(96, "div");
        builder.AddAttribute(97, "class", "pd-rtable-cell td name");
        builder.OpenElement(98, "a");
        builder.AddAttribute(99, "href");
        builder.AddContent(100, activity.ActivityName);
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(101, "\n                    ");
        builder.OpenElement(102, "div");
        builder.AddAttribute(103, "class", "pd-rtable-cell td time");
        builder.AddMarkupContent(104, "<span>時段:</span>");
        builder.AddContent(105, activitySetting.ActivitySettingName);
        builder.CloseElement();
        builder.AddMarkupContent(106, "\n                    ");
        builder.AddMarkupContent(107, "<div class=\"pd-rtable-cell td\"><span>數量:</span></div>\n                    <div class=\"pd-rtable-cell td\"></div>\n                    <div class=\"pd-rtable-cell td\"></div>\n                    ");
        builder.OpenElement(108, "div");
        builder.AddAttribute(109, "class", "pd-rtable-cell td");
        builder.AddMarkupContent(110, "<span>活動費用:</span>");
        // Uses F0, which has no thousands separator, while the per-charge cells use N0. For
        // example, 1300 shows as "$1300" here and 1,300 in N0 form.
        builder.AddContent(111, "$" + Total.ToString("F0"));
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(112, "\n\n                \n                ");
        builder.OpenElement(113, "li");
        builder.AddAttribute(114, "class", "tr mixProducts show");
        // Emits one mixContent block per charge, including charges whose Count is 0. Sequence
        // numbers 115–143 repeat on each iteration.
        foreach (var charge in activityCharges)
        {
            builder.OpenElement(115, "div");
            builder.AddAttribute(116, "class", "mixContent");
            builder.OpenElement(117, "div");
            builder.AddAttribute(118, "class", "list");
            builder.OpenElement(119, "div");
            builder.AddAttribute(120, "class", "pd-rtable-cell td name mix colspan");
            builder.OpenElement(121, "p");
            builder.AddAttribute(122, "class", "mixTitle");
            builder.AddContent(123, charge.ActivityChargeName);
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(124, "\n\n                            \n                            ");
            builder.OpenElement(125, "div");
            builder.AddAttribute(126, "class", "pd-rtable-cell td");
            builder.AddMarkupContent(127, "<span>數量:</span>");
            builder.AddContent(128, charge.Count);
            builder.CloseElement();
            builder.AddMarkupContent(129, "\n                            ");
            builder.OpenElement(130, "div");
            builder.AddAttribute(131, "class", "pd-rtable-cell td");
            builder.AddMarkupContent(132, "<span>單價:</span>");
            builder.AddContent(133, "$" + charge.ActivityChargeAmount.ToString("N0"));
            builder.CloseElement();
            builder.AddMarkupContent(134, "\n                            ");
            builder.OpenElement(135, "div");
            builder.AddAttribute(136, "class", "pd-rtable-cell td");
            builder.AddMarkupContent(137, "<span>優惠價:</span>");
            // Displays the same ActivityChargeAmount as the unit price cell.
            builder.AddContent(138, "$" + charge.ActivityChargeAmount.ToString("N0"));
            builder.CloseElement();
            builder.AddMarkupContent(139, "\n                            ");
            builder.OpenElement(140, "div");
            builder.AddAttribute(141, "class", "pd-rtable-cell td");
            builder.AddMarkupContent(142, "<span>小計:</span>");
            // Subtotal is amount × Count, e.g. 500 × 2 renders "$1,000".
            builder.AddContent(143, "$" + (charge.ActivityChargeAmount * (decimal)charge.Count).ToString("N0"));
            builder.CloseElement();
            builder.CloseElement();
        }
        builder.OpenElement(144, "div");
        builder.AddAttribute(145, "class", "applicant");
        builder.OpenElement(146, "div");
        builder.AddAttribute(147, "class", "accordion accordion-rounded");
        // Unlike the outer detail block, these accordion ids are fixed strings and are not derived
        // from the sign-up key.
        builder.AddAttribute(148, "id", "accordion-1");
        builder.OpenElement(149, "div");
        builder.AddAttribute(150, "class", "card card-box card-sm");
        builder.AddMarkupContent(151, "<div class=\"card-header\" id=\"heading-1\"><h2 class=\"card-title\"><a class role=\"button\" data-toggle=\"collapse\" href=\"#collapse-1\" aria-expanded=\"false\" aria-controls=\"collapse-1\">\n                                            報名資訊\n                                        </a></h2></div>\n                                ");
        builder.OpenElement(152, "div");
        builder.AddAttribute(153, "id", "collapse-1");
        builder.AddAttribute(154, "class", "collapse show");
        builder.AddAttribute(155, "aria-labelledby", "heading-1");
        builder.AddAttribute(156, "data-parent", "#accordion-1");
        builder.OpenElement(157, "div");
        builder.AddAttribute(158, "class", "card-body");
        // Pairs each registrant with its index so headings are numbered from 1. The second row
        // gets 2, followed by its ChargeTypeName in parentheses.
        foreach (var g in signDetails.Select((Value, Index) => new { Value, Index }))
        {
            builder.OpenElement(159, "h4");
            builder.AddMarkupContent(160, "報名者");
            builder.AddContent(161, g.Index + 1);
            builder.AddContent(162, "(");
            builder.AddContent(163, g.Value.ChargeTypeName);
            builder.AddContent(164, ")");
            builder.CloseElement();
            builder.AddMarkupContent(165, "\n                                            ");
            builder.OpenElement(166, "div");
            builder.AddAttribute(167, "class", "row alt");
            builder.OpenElement(168, "div");
            builder.AddAttribute(169, "class", "col-lg-4 alt-form");
            builder.AddMarkupContent(170, "<span>姓名</span>");
            builder.OpenElement(171, "span");
            builder.AddContent(172, g.Value.SignUpName);
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(173, "\n                                                ");
            builder.OpenElement(174, "div");
            builder.AddAttribute(175, "class", "col-lg-4 alt-form");
            builder.AddMarkupContent(176, "<span>生日</span>");
            builder.OpenElement(177, "span");
            // A missing birthday renders as an empty string instead of a date.
            builder.AddContent(178, g.Value.BirthDay?.ToString("yyyy/MM/dd") ?? "");
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(179, "\n                                                ");
            builder.OpenElement(180, "div");
            builder.AddAttribute(181, "class", "col-lg-4 alt-form");
            builder.AddMarkupContent(182, "<span>身分證</span>");
            builder.OpenElement(183, "span");
            builder.AddContent(184, g.Value.SignUpPid);
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
        }
        // Ten closes unwind, innermost first: the card body, collapse panel, card, accordion,
        // applicant div, mixProducts li, info ul, breakdown div, collapsible detail div and
        // finally the outer item div opened at the start.
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
    }
}
