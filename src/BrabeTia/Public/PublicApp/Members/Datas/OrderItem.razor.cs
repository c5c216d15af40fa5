/*
 * Renders one order as a row of a collapsible table. It writes a fixed header row, then one cell
 * per order field, and an action cell whose content depends on the order's status code and dates.
 * After the table it embeds an OrderMasterData component fed the same order. The cancel and return
 * buttons do not act themselves: they pass the order's key to callbacks supplied by the parent.
 */
using System;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using BrabeTia.Models.Orders;

namespace BrabeTia.Public.PublicApp.Members.Datas
{
    public class OrderItem : ComponentBase
    {
        /// <summary>
        /// The header columns must stay in the same order as the data cells built in
        /// BuildRenderTree, or labels and values will not line up.
        /// </summary>
        private const string HeaderRow = "<li class=\"tr\"><div class=\"pd-rtable-cell th name\">訂單日期</div>\n                <div class=\"pd-rtable-cell th num\">訂單編號</div>\n                <div class=\"pd-rtable-cell th\">總金額</div>\n                <div class=\"pd-rtable-cell th\">付款方式</div>\n                <div class=\"pd-rtable-cell th\">處理狀況</div>\n                <div class=\"pd-rtable-cell th\">建議說明</div>\n                <div class=\"pd-rtable-cell th\">取消/退貨</div></li>\n            ";
        /// <summary>
        /// Whitespace placed between the cells.
        /// </summary>
        private const string CellGap = "\n                ";

        [Parameter]
        public OrderMaster data { get; set; }
        [Parameter]
        public EventCallback<int> OnCancelClick { get; set; }
        [Parameter]
        public EventCallback<int> OnBackClick { get; set; }

        /// <summary>
        /// Sequence numbers are fixed literals that Blazor uses to diff renders. RenderActions owns
        /// numbers 42–50 and this method resumes at 56, so any new frame needs a number that
        /// neither method already uses.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "item");

            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", "pd-rtable pd-rtable--collapse");
            builder.OpenElement(4, "ul");
            builder.AddMarkupContent(5, HeaderRow);

            builder.OpenElement(6, "li");
            builder.AddAttribute(7, "class", "tr");

            // order date
            builder.OpenElement(8, "div");
            builder.AddAttribute(9, "class", "pd-rtable-cell td name");
            // With no creation time the date cell is still emitted, just empty, so the columns
            // stay aligned.
            if (data.CreatedTime.HasValue)
            {
                builder.AddMarkupContent(10, "<span>訂單日期:</span>");
                builder.AddContent(11, data.CreatedTime.Value.ToString("yyyy/MM/dd"));
            }
            builder.CloseElement();
            builder.AddMarkupContent(12, CellGap);

            // order number, toggles the detail panel
            builder.OpenElement(13, "div");
            builder.AddAttribute(14, "class", "pd-rtable-cell td num");
            builder.AddMarkupContent(15, "<span>訂單編號:</span>\n                    ");
            builder.OpenElement(16, "a");
            // The link's target is the element whose id is "e" followed by the order number,
            // toggled through the collapse data attribute.
            builder.AddAttribute(17, "href", "#e" + data.OrderNo);
            builder.AddAttribute(18, "data-toggle", "collapse");
            builder.AddAttribute(19, "aria-expanded", "false");
            builder.AddAttribute(20, "title", "查看明細");
            builder.AddContent(21, data.OrderNo);
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(22, CellGap);

            // total
            builder.OpenElement(23, "div");
            builder.AddAttribute(24, "class", "pd-rtable-cell td");
            builder.AddMarkupContent(25, "<span>總金額:</span>$");
            // "N0" uses the current culture and drops decimals with rounding. For example, 12345.6
            // shows as "$12,346" under an English culture.
            builder.AddContent(26, data.FTotal.ToString("N0"));
            builder.CloseElement();
            builder.AddMarkupContent(27, CellGap);

            // payment type
            builder.OpenElement(28, "div");
            builder.AddAttribute(29, "class", "pd-rtable-cell td");
            builder.AddMarkupContent(30, "<span>付款方式:</span>");
            builder.AddContent(31, data.PayTypeName);
            builder.CloseElement();
            builder.AddMarkupContent(32, CellGap);

            // status
            builder.OpenElement(33, "div");
            builder.AddAttribute(34, "class", "pd-rtable-cell td track");
            builder.AddMarkupContent(35, "<span>處理狀況:</span>");
            builder.AddContent(36, data.StatusCodeName);
            builder.CloseElement();
            builder.AddMarkupContent(37, CellGap);

            // This cell is the same for every order: a link that opens the FAQ page in a new tab.
            builder.AddMarkupContent(38, "<div class=\"pd-rtable-cell td\"><span>建議說明:</span><a href=\"/public/faq\" title=\"連結至常見問答\" target=\"_blank\">查看</a></div>\n\n\n                ");

            // cancel / return
            builder.OpenElement(39, "div");
            builder.AddAttribute(40, "class", "pd-rtable-cell td");
            builder.AddMarkupContent(41, "<span>取消/退貨:</span>");
            RenderActions(builder);
            builder.CloseElement();

            // These close the row li, the ul and the table div, in that order.
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();

            builder.AddMarkupContent(56, "\n\n\n    ");
            builder.OpenComponent<OrderMasterData>(57);
            builder.AddAttribute(58, "data", data);
            builder.CloseComponent();

            builder.CloseElement();
        }

        /// <summary>
        /// Status 0 or 1 gets a cancel button. Status 3 or 4 gets either a return button or an
        /// expiry message. Any other status, and a status of 3 or 4 with neither date set, leaves
        /// the cell empty.
        /// </summary>
        private void RenderActions(RenderTreeBuilder builder)
        {
            if (data.StatusCode >= 0 && data.StatusCode <= 1)
            {
                builder.OpenElement(42, "button");
                builder.AddAttribute(43, "class", "cancel");
                builder.AddAttribute(44, "onclick", ForOrder(OnCancelClick));
                builder.AddMarkupContent(45, "取消");
                builder.CloseElement();
                return;
            }

            // Status 2, negative values and anything 5 or above render nothing.
            if (data.StatusCode < 3 || data.StatusCode >= 5)
                return;

            // returns are allowed for a few days after shipping (or after the shipping paper was made)
            DateTime? since = null;
            double allowedDays = 0;
            // The ship date takes precedence with a 7-day window. Only when it is missing does the
            // shipping-paper date apply, with 9 days.
            if (data.ShipToDate.HasValue)
            {
                since = data.ShipToDate.Value;
                allowedDays = 7d;
            }
            else if (data.CreateShipPaperDate.HasValue)
            {
                since = data.CreateShipPaperDate.Value;
                allowedDays = 9d;
            }

            if (!since.HasValue)
                return;

            // TotalDays is fractional and Abs ignores direction, so dates in the future also
            // count. For example, shipped 5 days ago gives 5 ≤ 7 and shows the button, while 7.5
            // days ago exceeds 7 and shows the expiry text.
            if (Math.Abs((since.Value - DateTime.Now).TotalDays) <= allowedDays)
            {
                builder.OpenElement(46, "button");
                builder.AddAttribute(47, "class", "cancel");
                builder.AddAttribute(48, "onclick", ForOrder(OnBackClick));
                builder.AddMarkupContent(49, "申請退貨");
                builder.CloseElement();
            }
            else
            {
                builder.AddMarkupContent(50, "<p>已過退貨期限</p>");
            }
        }

        /// <summary>
        /// This wraps an int callback as a click handler. The lambda reads OrderMasterKey when the
        /// click happens, not at render time. Passing this as the receiver lets this component
        /// re-render once the handler finishes.
        /// </summary>
        private EventCallback<MouseEventArgs> ForOrder(EventCallback<int> target)
        {
            return EventCallback.Factory.Create<MouseEventArgs>(this, () => target.InvokeAsync(data.OrderMasterKey));
        }
    }
}
