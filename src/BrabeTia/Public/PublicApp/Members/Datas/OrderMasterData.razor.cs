/*
 * Renders one member order's detail panel as a Blazor component built by hand with
 * RenderTreeBuilder. The panel has three parts: a summary table (recipient, payment, delivery,
 * note), a table of the ordered lines, and a block of amounts that ends in a computed total.
 * OnParametersSet reads the order's lines through a short-lived context from the injected factory
 * and fills OrderDetails and GroupOrderDetails, which BuildRenderTree then walks without touching
 * the database. OnAfterRenderAsync calls the page script hideMixProducts once after the first
 * render, and each bundle row's button passes productExpand the id of its own parts row.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using BrabeTia.Context;
using BrabeTia.Models.Orders;
using BrabeTia.Service.Core;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.EntityFrameworkCore;
using Microsoft.JSInterop;

namespace BrabeTia.Public.PublicApp.Members.Datas
{
    /// <summary>
    /// Expects the data parameter to be set before the first render, because OnParametersSet and
    /// BuildRenderTree both read it without a null check.
    /// </summary>
    public class OrderMasterData : ComponentBase
    {
        /// <summary>
        /// The order header: its OrderMasterId selects the lines, and its fields fill the summary
        /// and the amounts. Each time parameters are set, both line lists are rebuilt from scratch.
        /// </summary>
        [Parameter]
        public OrderMaster data { get; set; }

        [Inject] IJSRuntime _jSRuntime { get; set; }
        [Inject] private NavigationManager _navigation { get; set; }
        /// <summary>
        /// Each load creates and disposes its own context from this factory, so the lines are read
        /// in one unit of work separate from the injected scoped context.
        /// </summary>
        [Inject] IDbContextFactory<BrabeTiaContext> _dbContextFactory { get; set; }
        [Inject] BrabeTiaContext _context { get; set; }
        [Inject] UserService _userService { get; set; }
        /// <summary>
        /// Holds the loose lines as loaded, followed by one synthetic row per bundle. Both the
        /// product table and the total iterate this list, so bundle parts count only through their
        /// synthetic row.
        /// </summary>
        protected List<OrderDetail> OrderDetails { get; set; } = new List<OrderDetail>();
        /// <summary>
        /// Holds the individual parts of every bundle, each with ShopCarGroupId set. It is read
        /// only when drawing the parts row under a bundle row.
        /// </summary>
        protected List<OrderDetail> GroupOrderDetails { get; set; } = new List<OrderDetail>();
        /// <summary>
        /// Loads the order's lines: a loose product as it was ordered, with the product's image and
        /// clean name; a bundle as one row of its ProductGroup carrying the bundle's price, whose
        /// parts go to GroupOrderDetails.
        /// </summary>
        protected override void OnParametersSet()
        {
            // The using declaration disposes the context when the method ends. Everything needed
            // later is materialized with ToList or FirstOrDefault before then.
            using var context = _dbContextFactory.CreateDbContext();
            // With no tracking, the LoadPath, Alt and CleanProductName set below change only these
            // in-memory objects and are never saved. Ordering by OrderDetailKey fixes the display
            // order of loose lines and decides which part counts as first in each bundle.
            var details = context.OrderDetail.AsNoTracking().Where(e => e.OrderMasterId == data.OrderMasterId).OrderBy(e => e.OrderDetailKey).ToList();
            foreach (var item in details)
            {
                // Runs one image query and one name query per line. The image chosen is the one
                // with the lowest ProductImageKey; a product with no images leaves LoadPath and
                // Alt null.
                var image = context.ProductImage.Where(e => e.ProductKey == item.ProductKey).OrderBy(e => e.ProductImageKey).FirstOrDefault();
                item.LoadPath = image?.LoadPath;
                item.Alt = image?.Alt;
                item.CleanProductName = context.Product.Where(e => e.ProductKey == item.ProductKey).Select(e => e.CleanProductName).FirstOrDefault();
            }
            // Splits on ShopCarGroupId: a null id is a loose product, and any value marks a bundle
            // part. An order with no lines leaves both lists empty and the product table shows
            // only its header.
            OrderDetails = details.Where(e => !e.ShopCarGroupId.HasValue).ToList();
            GroupOrderDetails = details.Where(e => e.ShopCarGroupId.HasValue).ToList();
            // Grouping by ShopCarGroupId yields one entry per bundle. The synthetic rows are
            // appended after all loose lines, so bundles always list last.
            foreach (var group in GroupOrderDetails.GroupBy(e => e.ShopCarGroupId))
            {
                // The first part by OrderDetailKey supplies the row's key, ids, quantity and
                // standard price. Only UnitPrice and Discount are summed across the parts.
                var first = group.First();
                var productGroup = context.ProductGroup.Where(e => e.ProductGroupId == first.ProductGroupId).FirstOrDefault();
                // For example, parts with UnitPrice 200 and 150 and Discount 30 and 20 give one
                // row with UnitPrice 350 and Discount 50, using the first part's Qty. A missing
                // ProductGroup leaves ProductKey 0 and a null name. The image is the group's image
                // flagged IsMain, joined to its file for the path; without one, LoadPath stays
                // null.
                OrderDetails.Add(new OrderDetail
                {
                    OrderDetailKey = first.OrderDetailKey,
                    ShopCarGroupId = first.ShopCarGroupId,
                    ProductGroupId = first.ProductGroupId,
                    ProductKey = productGroup?.ProductGroupKey ?? 0,
                    ProductName = productGroup?.ProductGroupName,
                    Qty = first.Qty,
                    StandardPrice = first.StandardPrice,
                    UnitPrice = group.Sum(e => e.UnitPrice),
                    Discount = group.Sum(e => e.Discount),
                    LoadPath = context.ProductGroupImage.Join(context.ResourceImagesFiles, a => a.ResourceImagesFilesId, b => b.ResourceImagesFilesId, (a, b) => new { a, b })
                        .Where(h => h.a.ProductGroupId == first.ProductGroupId && h.a.IsMain).Select(h => h.b.LoadPath).FirstOrDefault(),
                });
            }
        }
        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            await base.OnAfterRenderAsync(firstRender);
            // Calls the script only on the first render, after the parts rows exist in the DOM.
            // Later re-renders, including those after a parameter change, do not call it again.
            if (firstRender)
            {
                await _jSRuntime.InvokeVoidAsync("hideMixProducts");
            }
        }

        /// <summary>
        /// Sequence numbers are fixed literals tied to source positions, as Blazor's diffing
        /// expects. Rows inside the loops reuse the same literals on every pass, so a new element
        /// needs its own unused literal rather than a renumbering.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // PickupType 1 and 3 both render as convenience-store pickup, and 2 as home delivery.
            // Any other value shows neither label nor address in the delivery cell.
            bool isStorePickup = data.PickupType == 1 || data.PickupType == 3;
            bool isHomeDelivery = data.PickupType == 2;

            // order summary
            builder.OpenElement(0, "div");
            // The id is "e" followed by the order number, e.g. order 1001 gives e1001, so panels
            // for different order numbers get different ids.
            builder.AddAttribute(1, "id", "e" + data.OrderNo);
            builder.AddAttribute(2, "class", "collapse detail");
            builder.OpenElement(3, "table");
            builder.AddAttribute(4, "width", "100%");
            builder.OpenElement(5, "tbody");

            builder.OpenElement(6, "tr");
            builder.AddMarkupContent(7, "<th width=\"80\">收件人:</th>\n");
            builder.OpenElement(8, "td");
            builder.OpenElement(9, "span");
            builder.AddContent(10, data.Contactor);
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(11, "\n");

            builder.OpenElement(12, "tr");
            builder.AddMarkupContent(13, "<th>付款方式:</th>\n");
            builder.OpenElement(14, "td");
            builder.AddContent(15, data.PayTypeName);
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(16, "\n");

            builder.OpenElement(17, "tr");
            builder.AddMarkupContent(18, "<th>運送方式:</th>\n");
            builder.OpenElement(19, "td");
            if (isStorePickup)
            {
                builder.AddMarkupContent(20, "<span>超商取貨 &nbsp;</span>");
            }
            if (isHomeDelivery)
            {
                builder.AddMarkupContent(21, "<span>宅配 &nbsp;</span>");
            }
            if (isStorePickup)
            {
                builder.OpenElement(22, "span");
                builder.OpenElement(23, "a");
                // The store name links to an external parcel-tracking search page; the link
                // carries no order or shipment number.
                builder.AddAttribute(24, "href", "https://eservice.7-11.com.tw/e-tracking/search.aspx");
                builder.AddContent(25, data.CtoCName);
                builder.AddContent(26, " -");
                builder.AddContent(27, data.CVSStoreName);
                builder.CloseElement();
                builder.CloseElement();
                builder.AddMarkupContent(28, "\n");
                builder.OpenElement(29, "p");
                builder.AddContent(30, data.CVSAddress);
                builder.CloseElement();
            }
            if (isHomeDelivery)
            {
                builder.OpenElement(31, "p");
                builder.AddContent(32, data.Address);
                builder.CloseElement();
            }
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(33, "\n");

            builder.OpenElement(34, "tr");
            builder.AddMarkupContent(35, "<th class=\"note\">備註:</th>\n");
            builder.OpenElement(36, "td");
            builder.AddAttribute(37, "class", "note");
            // The note, like every value passed to AddContent here, is written as escaped text.
            builder.AddContent(38, data.Note);
            builder.CloseElement();
            builder.CloseElement();

            // Closes only the tbody and the table. The outer panel div stays open, so the product
            // list and the amounts also sit inside it until the final close.
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(39, "\n\n");

            // product details
            builder.OpenElement(40, "div");
            builder.AddAttribute(41, "class", "pd-rtable pd-rtable--collapse");
            builder.AddMarkupContent(42, "<div class=\"title\"><span>商品明細</span>\n<span>Detail</span></div>\n");
            builder.OpenElement(43, "ul");
            builder.AddAttribute(44, "class", "info");
            // The header lists nine columns. Every loose, bundle and part row below emits nine
            // cells to match, counting the image and name cells inside each list div.
            builder.AddMarkupContent(45, "<li class=\"tr\"><div class=\"pd-rtable-cell th\">產品圖片</div>\n<div class=\"pd-rtable-cell th name\">產品名稱</div>\n<div class=\"pd-rtable-cell th\">顏色</div>\n<div class=\"pd-rtable-cell th\">尺寸</div>\n<div class=\"pd-rtable-cell th\">數量</div>\n<div class=\"pd-rtable-cell th\">單價</div>\n<div class=\"pd-rtable-cell th\">優惠價</div>\n<div class=\"pd-rtable-cell th\">小計</div>\n<div class=\"pd-rtable-cell th\">其他</div></li>");

            // Loose lines take the first branch. Synthetic bundle rows, the only entries in this
            // list with ShopCarGroupId set, take the second.
            foreach (var item in OrderDetails)
            {
                if (!item.ShopCarGroupId.HasValue)
                {
                    builder.OpenElement(46, "li");
                    builder.AddAttribute(47, "class", "tr");

                    builder.OpenElement(48, "div");
                    builder.AddAttribute(49, "class", "list");
                    builder.OpenElement(50, "div");
                    builder.AddAttribute(51, "class", "pd-rtable-cell td");
                    builder.OpenElement(52, "img");
                    builder.AddAttribute(53, "src", item.LoadPath);
                    builder.AddAttribute(54, "alt", item.Alt);
                    builder.CloseElement();
                    builder.CloseElement();
                    builder.AddMarkupContent(55, "\n");
                    builder.OpenElement(56, "div");
                    builder.AddAttribute(57, "class", "pd-rtable-cell td name");
                    builder.OpenElement(58, "a");
                    // The link uses the product key plus the CleanProductName looked up at load
                    // time. If the product row no longer exists, that name is null and the last
                    // path segment is empty.
                    builder.AddAttribute(59, "href", $"/public/product/{item.ProductKey}/{item.CleanProductName}");
                    builder.AddContent(60, item.ProductName);
                    builder.CloseElement();
                    builder.CloseElement();
                    builder.CloseElement();
                    builder.AddMarkupContent(61, "\n");

                    builder.OpenElement(62, "div");
                    builder.AddAttribute(63, "class", "pd-rtable-cell td");
                    builder.AddMarkupContent(64, "<span>顏色:</span>");
                    builder.OpenElement(65, "i");
                    builder.AddAttribute(66, "href", "#");
                    builder.AddAttribute(67, "style", $"background: {item.CSSColor};");
                    builder.AddAttribute(68, "title", item.ColorDesc);
                    builder.CloseElement();
                    builder.AddContent(69, item.ColorDesc);
                    builder.CloseElement();
                    builder.AddMarkupContent(70, "\n");

                    builder.OpenElement(71, "div");
                    builder.AddAttribute(72, "class", "pd-rtable-cell td");
                    builder.AddMarkupContent(73, "<span>尺寸:</span>");
                    builder.AddContent(74, item.Size);
                    builder.CloseElement();
                    builder.AddMarkupContent(75, "\n");

                    builder.OpenElement(76, "div");
                    builder.AddAttribute(77, "class", "pd-rtable-cell td");
                    builder.AddMarkupContent(78, "<span>數量:</span>");
                    // N0 formats the quantity with group separators and no decimals, e.g. 1200
                    // becomes 1,200 under an English culture.
                    builder.AddContent(79, item.Qty.ToString("N0"));
                    builder.CloseElement();
                    builder.AddMarkupContent(80, "\n");

                    builder.OpenElement(81, "div");
                    builder.AddAttribute(82, "class", "pd-rtable-cell td");
                    builder.AddMarkupContent(83, "<span>單價:</span>$");
                    // F0 shows prices as whole numbers by rounding, e.g. 299.6 appears as 300.
                    builder.AddContent(84, item.StandardPrice.ToString("F0"));
                    builder.CloseElement();
                    builder.AddMarkupContent(85, "\n");

                    builder.OpenElement(86, "div");
                    builder.AddAttribute(87, "class", "pd-rtable-cell td");
                    builder.AddMarkupContent(88, "<span>優惠價:</span>$");
                    builder.AddContent(89, item.UnitPrice.ToString("F0"));
                    builder.CloseElement();
                    builder.AddMarkupContent(90, "\n");

                    builder.OpenElement(91, "div");
                    builder.AddAttribute(92, "class", "pd-rtable-cell td");
                    builder.AddMarkupContent(93, "<span>小計:</span>$");
                    builder.AddContent(94, item.Total2.ToString("F0"));
                    builder.CloseElement();
                    builder.AddMarkupContent(95, "\n");

                    builder.OpenElement(96, "div");
                    builder.AddAttribute(97, "class", "pd-rtable-cell td");
                    builder.AddMarkupContent(98, "<span>其他:</span>");
                    builder.AddContent(99, item.DetailContent);
                    builder.CloseElement();

                    builder.CloseElement();
                }
                else
                {
                    // bundled set row
                    builder.OpenElement(100, "li");
                    // The mixCart class marks a bundle's summary row. Its image is the group's
                    // main image, and its link uses the ProductGroupKey and group name followed by
                    // the fixed /0/1 segments.
                    builder.AddAttribute(101, "class", "tr mixCart");

                    builder.OpenElement(102, "div");
                    builder.AddAttribute(103, "class", "list");
                    builder.OpenElement(104, "div");
                    builder.AddAttribute(105, "class", "pd-rtable-cell td");
                    builder.OpenElement(106, "a");
                    builder.AddAttribute(107, "href", "#");
                    builder.OpenElement(108, "img");
                    builder.AddAttribute(109, "src", item.LoadPath);
                    builder.AddAttribute(110, "alt");
                    builder.CloseElement();
                    builder.CloseElement();
                    builder.CloseElement();
                    builder.AddMarkupContent(111, "\n");
                    builder.OpenElement(112, "div");
                    builder.AddAttribute(113, "class", "pd-rtable-cell td name");
                    builder.OpenElement(114, "a");
                    builder.AddAttribute(115, "href", $"/public/product/{item.ProductKey}/{item.ProductName}/0/1");
                    builder.AddContent(116, item.ProductName);
                    builder.AddContent(117, " ");
                    // OnParametersSet assigns no IsGift value to synthetic rows, so this label
                    // depends on OrderDetail's default.
                    builder.AddContent(118, item.IsGift ? "贈品" : "");
                    builder.CloseElement();
                    builder.AddMarkupContent(119, "\n");
                    builder.OpenElement(120, "button");
                    builder.AddAttribute(121, "class", "mixExpand");
                    // The inline call names the id given to the parts row below: mixProducts plus
                    // the bundle's first OrderDetailKey, e.g. mixProducts57. The two strings must
                    // stay identical.
                    builder.AddAttribute(122, "onclick", $"productExpand('mixProducts{item.OrderDetailKey}')");
                    builder.AddMarkupContent(123, "<i class=\"icon-info-circle\"></i>展開組合");
                    builder.CloseElement();
                    builder.CloseElement();
                    builder.CloseElement();
                    builder.AddMarkupContent(124, "\n");

                    // The colour and size cells are left empty for a bundle, since those values
                    // belong to its parts.
                    builder.AddMarkupContent(125, "<div class=\"pd-rtable-cell td\"><span>顏色:</span></div>\n");
                    builder.AddMarkupContent(126, "<div class=\"pd-rtable-cell td\"><span>尺寸:</span></div>\n");

                    builder.OpenElement(127, "div");
                    builder.AddAttribute(128, "class", "pd-rtable-cell td");
                    builder.AddMarkupContent(129, "<span>數量:</span>");
                    builder.AddContent(130, item.Qty.ToString("N0"));
                    builder.CloseElement();
                    builder.AddMarkupContent(131, "\n");

                    builder.OpenElement(132, "div");
                    builder.AddAttribute(133, "class", "pd-rtable-cell td");
                    builder.AddMarkupContent(134, "<span>單價:</span>$");
                    builder.AddContent(135, item.StandardPrice.ToString("F0"));
                    builder.CloseElement();
                    builder.AddMarkupContent(136, "\n");

                    builder.OpenElement(137, "div");
                    builder.AddAttribute(138, "class", "pd-rtable-cell td");
                    builder.AddMarkupContent(139, "<span>優惠價:</span>$");
                    builder.AddContent(140, item.UnitPrice.ToString("F0"));
                    builder.CloseElement();
                    builder.AddMarkupContent(141, "\n");

                    builder.OpenElement(142, "div");
                    builder.AddAttribute(143, "class", "pd-rtable-cell td");
                    builder.AddMarkupContent(144, "<span>小計:</span>$");
                    builder.AddContent(145, item.Total2.ToString("F0"));
                    builder.CloseElement();
                    builder.AddMarkupContent(146, "\n");

                    builder.OpenElement(147, "div");
                    builder.AddAttribute(148, "class", "pd-rtable-cell td");
                    builder.AddMarkupContent(149, "<span>其他:</span>");
                    builder.AddContent(150, item.DetailContent);
                    builder.CloseElement();

                    builder.CloseElement();
                    builder.AddMarkupContent(151, "\n");

                    // parts of the bundled set
                    builder.OpenElement(152, "li");
                    builder.AddAttribute(153, "class", "tr mixProducts");
                    builder.AddAttribute(154, "id", $"mixProducts{item.OrderDetailKey}");
                    // Parts are matched by ShopCarGroupId and keep the OrderDetailKey order from
                    // the load.
                    var subitems = GroupOrderDetails.Where(e => e.ShopCarGroupId == item.ShopCarGroupId).ToList();
                    foreach (var subitem in subitems)
                    {
                        builder.OpenElement(155, "div");
                        builder.AddAttribute(156, "class", "mixContent");

                        builder.OpenElement(157, "div");
                        builder.AddAttribute(158, "class", "list");
                        builder.OpenElement(159, "div");
                        builder.AddAttribute(160, "class", "pd-rtable-cell td");
                        builder.OpenElement(161, "a");
                        builder.AddAttribute(162, "href", "#");
                        builder.OpenElement(163, "img");
                        builder.AddAttribute(164, "src", subitem.LoadPath);
                        builder.AddAttribute(165, "alt");
                        builder.CloseElement();
                        builder.CloseElement();
                        builder.CloseElement();
                        builder.AddMarkupContent(166, "\n");
                        builder.OpenElement(167, "div");
                        builder.AddAttribute(168, "class", "pd-rtable-cell td name mix");
                        builder.OpenElement(169, "a");
                        // The callback captures this iteration's subitem, so each title opens its
                        // own product. NavigateTo with forceLoad true performs a full page load
                        // instead of in-app routing.
                        builder.AddAttribute(170, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this,
                            () => _navigation.NavigateTo($"/public/product/{subitem.ProductKey}/{subitem.CleanProductName}", true)));
                        builder.AddAttribute(171, "target", "_blank");
                        builder.OpenElement(172, "p");
                        builder.AddAttribute(173, "class", "mixTitle");
                        builder.AddContent(174, subitem.ProductName);
                        builder.CloseElement();
                        builder.CloseElement();
                        builder.CloseElement();
                        builder.CloseElement();
                        builder.AddMarkupContent(175, "\n");

                        builder.OpenElement(176, "div");
                        builder.AddAttribute(177, "class", "pd-rtable-cell td");
                        builder.AddMarkupContent(178, "<span>顏色:</span>");
                        builder.OpenElement(179, "i");
                        builder.AddAttribute(180, "href", "#");
                        builder.AddAttribute(181, "style", $"background: {subitem.CSSColor};");
                        builder.AddAttribute(182, "title", subitem.ColorDesc);
                        builder.CloseElement();
                        builder.AddContent(183, subitem.ColorDesc);
                        builder.CloseElement();
                        builder.AddMarkupContent(184, "\n");

                        builder.OpenElement(185, "div");
                        builder.AddAttribute(186, "class", "pd-rtable-cell td");
                        builder.AddMarkupContent(187, "<span>尺寸:</span>");
                        builder.AddContent(188, subitem.Size);
                        builder.CloseElement();
                        builder.AddMarkupContent(189, "\n");

                        builder.OpenElement(190, "div");
                        builder.AddAttribute(191, "class", "pd-rtable-cell td");
                        builder.AddMarkupContent(192, "<span>數量:</span>");
                        builder.AddContent(193, subitem.Qty.ToString("N0"));
                        builder.CloseElement();
                        // Four empty cells fill the price, offer price, subtotal and other
                        // columns, keeping each part row at the header's nine cells.
                        builder.AddMarkupContent(194, "\n<div class=\"pd-rtable-cell td\"></div>\n<div class=\"pd-rtable-cell td\"></div>\n<div class=\"pd-rtable-cell td\"></div>\n<div class=\"pd-rtable-cell td remove\"></div>");

                        builder.CloseElement();
                    }
                    // Closes the parts row. It is emitted even when a bundle has no matching
                    // parts, leaving an empty row with the id the button targets.
                    builder.CloseElement();
                }
            }

            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(195, "\n\n");

            // amounts
            builder.OpenElement(196, "div");
            builder.AddAttribute(197, "class", "detail-info text-right");
            builder.OpenElement(198, "ul");

            builder.OpenElement(199, "li");
            builder.AddMarkupContent(200, "<span>運費</span>\n");
            builder.OpenElement(201, "p");
            builder.AddContent(202, "$");
            // The shipping amount shown is ShipPay minus ShipPayDiscount, e.g. 100 - 100 shows $0,
            // followed by the pickup type name.
            builder.AddContent(203, (data.ShipPay - data.ShipPayDiscount).ToString("F0"));
            builder.OpenElement(204, "span");
            builder.AddContent(205, data.PickupTypeName);
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(206, "\n");

            // Casting to MarkupString inserts PromotionString as unescaped HTML directly inside
            // the amounts list.
            builder.AddContent(207, (MarkupString)data.PromotionString);

            // The store-credit line appears only for a positive GiftVoucher. Zero or negative
            // values show nothing here but still enter the total below.
            if (data.GiftVoucher > 0)
            {
                builder.OpenElement(208, "li");
                builder.AddAttribute(209, "class", "discount giftvoucher");
                builder.AddAttribute(210, "style", "display: flex; justify-content: flex-end;");
                builder.AddMarkupContent(211, "<span>購物金折抵</span>\n");
                builder.OpenElement(212, "p");
                builder.AddAttribute(213, "style", "display: inline-block; width: 100px; text-align: right; font-weight: bold;");
                builder.AddContent(214, "-$");
                builder.AddContent(215, data.GiftVoucher.ToString("F0"));
                builder.CloseElement();
                builder.CloseElement();
            }

            // The total is recomputed from the loaded rows, not read from the order. For example,
            // a loose line at 300 x 2 with no discount gives 600, and a bundle row at 350 x 1 with
            // discount 50 gives 300. Adding shipping 60 and taking off an order discount of 100
            // and a voucher of 50 gives 600 + 300 + 60 - 100 - 50 = 810. Parts in
            // GroupOrderDetails are not summed again.
            decimal total = OrderDetails.Sum(e => e.UnitPrice * e.Qty - e.Discount)
                + data.ShipPay - data.ShipPayDiscount - data.Discount - data.GiftVoucher;
            builder.OpenElement(216, "li");
            builder.AddAttribute(217, "class", "total");
            builder.AddMarkupContent(218, "<span>總金額</span>\n");
            builder.OpenElement(219, "p");
            builder.AddContent(220, "$");
            builder.AddContent(221, total.ToString("F0"));
            builder.CloseElement();
            builder.CloseElement();

            builder.CloseElement();
            builder.CloseElement();
            // Closes the outer panel div opened at the start of the summary, so all three sections
            // sit inside it.
            builder.CloseElement();
        }
    }
}
