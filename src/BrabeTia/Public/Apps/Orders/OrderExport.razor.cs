/*
 * Renders an admin-only page where orders are filtered and then exported. It shows a header, then
 * a card holding a MudGrid of filter controls (date range, product multi-select, payment, status
 * and pickup selects) and an export button. Each control is bound two-way by hand: the current
 * value comes from an inherited member, and the control's change callback writes back into that
 * member. The callbacks are created with this component as receiver, so each change re-renders the
 * page. That re-render is what shows or hides the store select when PickType changes. The button
 * hands control to the inherited Export method.
 */
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.EntityFrameworkCore;
using Microsoft.JSInterop;
using BootstrapBlazor.Components;
using MudBlazor;
using BrabeTia.Models;
using BrabeTia.Shares.Shared;
using BrabeTia.Utils;

namespace BrabeTia.Public.Apps.Orders
{
    /// <summary>
    /// The page is served at /orderexport, wrapped in MainLayout and open only to users in the
    /// Admin role.
    /// </summary>
    [Layout(typeof(MainLayout))]
    [Route("/orderexport")]
    [Authorize(Roles = "Admin")]
    public class OrderExport : OrderExportBase
    {
        /// <summary>
        /// The render tree is built by hand. Sequence numbers 0 to 114 each mark one fixed source
        /// position, which lets Blazor's diff match frames between renders. Nested RenderFragment
        /// lambdas get their own builders but share this numbering.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // The markup is emitted raw and unchanged, so this style rule applies page-wide, not
            // just within this component.
            builder.AddMarkupContent(0, "<style>\n    .mud-table-container {\n        overflow-y: unset;\n    }\n</style>\n");
            builder.OpenComponent<PageHeader>(1);
            builder.AddAttribute(2, "items", items);
            builder.CloseComponent();
            builder.AddMarkupContent(3, "\n\n");
            builder.OpenComponent<MudContainer>(4);
            builder.AddAttribute(5, "MaxWidth", MudBlazor.MaxWidth.False);
            builder.AddAttribute(6, "Class", "mt-4");
            builder.AddAttribute(7, "ChildContent", (RenderFragment)(container =>
            {
                container.OpenComponent<MudCard>(8);
                container.AddAttribute(9, "ChildContent", (RenderFragment)(card =>
                {
                    card.OpenComponent<MudCardContent>(10);
                    card.AddAttribute(11, "ChildContent", (RenderFragment)(content =>
                    {
                        content.OpenComponent<MudGrid>(12);
                        // Filter cells are produced by BuildFilters, which writes straight into
                        // the grid's child builder.
                        content.AddAttribute(13, "ChildContent", (RenderFragment)(grid => BuildFilters(grid)));
                        content.CloseComponent();
                    }));
                    card.CloseComponent();
                }));
                container.CloseComponent();
                // The number 114 is above every number used in BuildFilters, so sequence numbers
                // keep rising in source order.
                container.AddMarkupContent(114, "\n    <br>");
            }));
            builder.CloseComponent();
        }

        /// <summary>
        /// Each MudItem is one grid cell sized in twelfths of the row. The two date cells (3 each)
        /// and the product cell (6) add up to 12, so they fill the first row. The 2-wide selects
        /// and the button follow after them.
        /// </summary>
        private void BuildFilters(RenderTreeBuilder grid)
        {
            grid.OpenComponent<MudItem>(14);
            grid.AddAttribute(15, "xs", 3);
            grid.AddAttribute(16, "ChildContent", (RenderFragment)(cell =>
            {
                cell.OpenComponent<MudDatePicker>(17);
                cell.AddAttribute(18, "Label", "開始日期");
                cell.AddAttribute(19, "DateFormat", "yyyy-MM-dd");
                cell.AddAttribute(20, "Date", sDate);
                // Date supplies the shown value and DateChanged stores the picked one. A cleared
                // picker passes null, and sDate stays null.
                cell.AddAttribute(21, "DateChanged", EventCallback.Factory.Create<DateTime?>(this, value => { sDate = value; }));
                cell.CloseComponent();
            }));
            grid.CloseComponent();
            grid.AddMarkupContent(22, "\n                ");

            grid.OpenComponent<MudItem>(23);
            grid.AddAttribute(24, "xs", 3);
            grid.AddAttribute(25, "ChildContent", (RenderFragment)(cell =>
            {
                cell.OpenComponent<MudDatePicker>(26);
                cell.AddAttribute(27, "Label", "結束日期");
                cell.AddAttribute(28, "DateFormat", "yyyy-MM-dd");
                cell.AddAttribute(29, "Date", eDate);
                // The end date is bound to eDate the same way as the start date, and nothing here
                // checks that it falls after sDate.
                cell.AddAttribute(30, "DateChanged", EventCallback.Factory.Create<DateTime?>(this, value => { eDate = value; }));
                cell.CloseComponent();
            }));
            grid.CloseComponent();
            grid.AddMarkupContent(31, "\n                ");

            grid.OpenComponent<MudItem>(32);
            grid.AddAttribute(33, "xs", 6);
            grid.AddAttribute(34, "Style", "align-self:flex-end");
            grid.AddAttribute(35, "ChildContent", (RenderFragment)(cell =>
            {
                // ValueExpression tells the BootstrapBlazor input which field it is bound to. It
                // is built as a lambda over SelectedItems so that it names the same member the
                // Value and ValueChanged pair uses.
                Expression<Func<string>> selectedItemsExpression = () => SelectedItems;
                cell.OpenComponent<MultiSelect<string>>(36);
                cell.AddAttribute(37, "PlaceHolder", "所有產品品項");
                cell.AddAttribute(38, "Items", ProductItems);
                cell.AddAttribute(39, "ShowSearch", true);
                // Typing in the search box calls OnSelectSearch with the text, and the items it
                // returns become the list shown.
                cell.AddAttribute(40, "OnSearchTextChanged", new Func<string, IEnumerable<SelectedItem>>(OnSelectSearch));
                cell.AddAttribute(41, "Value", SelectedItems);
                // The whole selection arrives as one string and is stored in SelectedItems
                // unchanged.
                cell.AddAttribute(42, "ValueChanged", EventCallback.Factory.Create<string>(this, value => { SelectedItems = value; }));
                cell.AddAttribute(43, "ValueExpression", selectedItemsExpression);
                cell.CloseComponent();
            }));
            grid.CloseComponent();
            grid.AddMarkupContent(44, "\n                ");

            grid.OpenComponent<MudItem>(45);
            grid.AddAttribute(46, "sm", 2);
            grid.AddAttribute(47, "ChildContent", (RenderFragment)(cell =>
            {
                cell.OpenComponent<MudSelect<int>>(48);
                cell.AddAttribute(49, "Label", "付款方式");
                cell.AddAttribute(50, "Value", PayType);
                cell.AddAttribute(51, "ValueChanged", EventCallback.Factory.Create<int>(this, value => { PayType = value; }));
                cell.AddAttribute(52, "ChildContent", (RenderFragment)(options =>
                {
                    // The options are re-read from _optionsService each time this child content
                    // renders. Each key becomes the option value and each value becomes its text.
                    foreach (var item in _optionsService.GetPayType())
                    {
                        // Every loop pass reuses sequence 53 because it is the same source
                        // position, and Blazor matches these repeated frames by their order.
                        options.OpenComponent<MudSelectItem<int>>(53);
                        options.AddAttribute(54, "Value", item.Key);
                        // In C# foreach, each pass declares a new item, so each option's lambda
                        // shows its own text rather than the last one.
                        options.AddAttribute(55, "ChildContent", (RenderFragment)(text => text.AddContent(56, item.Value)));
                        options.CloseComponent();
                    }
                }));
                cell.CloseComponent();
            }));
            grid.CloseComponent();
            grid.AddMarkupContent(57, "\n                ");

            grid.OpenComponent<MudItem>(58);
            grid.AddAttribute(59, "xs", 2);
            grid.AddAttribute(60, "ChildContent", (RenderFragment)(cell =>
            {
                cell.OpenComponent<MudSelect<int>>(61);
                cell.AddAttribute(62, "Label", "訂單狀態");
                cell.AddAttribute(63, "Value", StatusCode);
                cell.AddAttribute(64, "ValueChanged", EventCallback.Factory.Create<int>(this, value => { StatusCode = value; }));
                cell.AddAttribute(65, "ChildContent", (RenderFragment)(options =>
                {
                    options.OpenComponent<MudSelectItem<int>>(66);
                    // Two fixed options, -99 and -2, come before the statuses from the service.
                    // StatusCode can therefore hold either of them as well as any service key.
                    options.AddAttribute(67, "Value", -99);
                    options.AddAttribute(68, "ChildContent", (RenderFragment)(text => text.AddMarkupContent(69, "不拘")));
                    options.CloseComponent();
                    options.AddMarkupContent(70, "\n                        ");
                    options.OpenComponent<MudSelectItem<int>>(71);
                    options.AddAttribute(72, "Value", -2);
                    options.AddAttribute(73, "ChildContent", (RenderFragment)(text => text.AddMarkupContent(74, "未出貨")));
                    options.CloseComponent();
                    foreach (var item in _optionsService.GetOrderStatus())
                    {
                        options.OpenComponent<MudSelectItem<int>>(75);
                        options.AddAttribute(76, "Value", item.Key);
                        options.AddAttribute(77, "ChildContent", (RenderFragment)(text => text.AddContent(78, item.Value)));
                        options.CloseComponent();
                    }
                }));
                cell.CloseComponent();
            }));
            grid.CloseComponent();
            grid.AddMarkupContent(79, "\n                ");

            grid.OpenComponent<MudItem>(80);
            grid.AddAttribute(81, "xs", 2);
            grid.AddAttribute(82, "ChildContent", (RenderFragment)(cell =>
            {
                cell.OpenComponent<MudSelect<int>>(83);
                cell.AddAttribute(84, "Label", "取貨方式");
                cell.AddAttribute(85, "Value", PickType);
                // Changing PickType re-renders this component, and that re-render re-evaluates the
                // check below.
                cell.AddAttribute(86, "ValueChanged", EventCallback.Factory.Create<int>(this, value => { PickType = value; }));
                cell.AddAttribute(87, "ChildContent", (RenderFragment)(options =>
                {
                    foreach (var item in _optionsService.GetPickType())
                    {
                        options.OpenComponent<MudSelectItem<int>>(88);
                        options.AddAttribute(89, "Value", item.Key);
                        options.AddAttribute(90, "ChildContent", (RenderFragment)(text => text.AddContent(91, item.Value)));
                        options.CloseComponent();
                    }
                }));
                cell.CloseComponent();
            }));
            grid.CloseComponent();

            // The store select is rendered only while PickType equals 1. Choosing another pickup
            // type removes the cell but does not clear ShipName, which keeps its last value.
            if (PickType == 1)
            {
                grid.OpenComponent<MudItem>(92);
                grid.AddAttribute(93, "xs", 2);
                grid.AddAttribute(94, "ChildContent", (RenderFragment)(cell =>
                {
                    cell.OpenComponent<MudSelect<string>>(95);
                    cell.AddAttribute(96, "Label", "取貨超商");
                    cell.AddAttribute(97, "Value", ShipName);
                    cell.AddAttribute(98, "ValueChanged", EventCallback.Factory.Create<string>(this, value => { ShipName = value; }));
                    cell.AddAttribute(99, "ChildContent", (RenderFragment)(options =>
                    {
                        // GetC2CSelect yields string keys, so this select is typed
                        // MudSelect<string>, unlike the int selects above.
                        foreach (var item in _optionsService.GetC2CSelect())
                        {
                            options.OpenComponent<MudSelectItem<string>>(100);
                            options.AddAttribute(101, "Value", item.Key);
                            options.AddAttribute(102, "ChildContent", (RenderFragment)(text => text.AddContent(103, item.Value)));
                            options.CloseComponent();
                        }
                    }));
                    cell.CloseComponent();
                }));
                grid.CloseComponent();
            }

            grid.OpenComponent<MudItem>(104);
            grid.AddAttribute(105, "xs", 2);
            grid.AddAttribute(106, "Style", "align-self:end;");
            grid.AddAttribute(107, "ChildContent", (RenderFragment)(cell =>
            {
                cell.OpenComponent<MudButton>(108);
                cell.AddAttribute(109, "Variant", MudBlazor.Variant.Filled);
                cell.AddAttribute(110, "Color", MudBlazor.Color.Primary);
                // Clicking calls Export. Because the callback's receiver is this component, the
                // page re-renders once Export finishes.
                cell.AddAttribute(111, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, Export));
                cell.AddAttribute(112, "ChildContent", (RenderFragment)(text => text.AddMarkupContent(113, "匯出")));
                cell.CloseComponent();
            }));
            grid.CloseComponent();
        }
    }
}
