/*
 * Builds an admin-only promotion list page by hand-writing a Blazor render tree instead of markup:
 * a page header, a search card, and a server-paged MudTable of Promotion rows. Data and behaviour
 * come from inherited members: ServerReload feeds the table, StartSearch handles the search bar,
 * Add and Delete back the buttons, and items, searchBar, _navigation and _optionsService supply
 * state and services. Route segments fill CurrentPage, SoryType and SortLabel. The view button
 * writes them back into the detail URL, so the paging and sort position travel with the
 * navigation.
 */
using System;
using System.Threading.Tasks;
using BrabeTia.Models.Orders;
using BrabeTia.Models.ViewModel;
using BrabeTia.Shares.Shared;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;

namespace BrabeTia.Public.Apps.Orders
{
    /// <summary>
    /// Four routes let the page open with no state, or with page, sort type and sort label supplied
    /// in that order; a later segment can only appear after the earlier ones.
    /// </summary>
    [Authorize(Roles = "Admin")]
    [Layout(typeof(MainLayout))]
    [Route("/promotionlist")]
    [Route("/promotionlist/{CurrentPage:int}")]
    [Route("/promotionlist/{CurrentPage:int}/{SoryType:int}")]
    [Route("/promotionlist/{CurrentPage:int}/{SoryType:int}/{SortLabel}")]
    public class PromotionList : PromotionListBase
    {
        /// <summary>
        /// Top-level tree: the header takes the inherited items, and everything else is nested
        /// inside a full-width MudContainer whose body is rendered by BuildContainerContent.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<PageHeader>(0);
            builder.AddAttribute(1, "items", items);
            builder.CloseComponent();
            builder.AddMarkupContent(2, "\n\n");

            builder.OpenComponent<MudContainer>(3);
            builder.AddAttribute(4, "MaxWidth", MaxWidth.False);
            builder.AddAttribute(5, "Class", "mt-4");
            builder.AddAttribute(6, "ChildContent", (RenderFragment)BuildContainerContent);
            builder.CloseComponent();
        }

        /// <summary>
        /// Lays out the search card, a spacer, then the table; each table slot (toolbar, header,
        /// rows, pager) is delegated to its own builder method below.
        /// </summary>
        private void BuildContainerContent(RenderTreeBuilder builder)
        {
            builder.OpenComponent<MudCard>(7);
            builder.AddAttribute(8, "ChildContent", (RenderFragment)(card =>
            {
                card.OpenComponent<MudCardContent>(9);
                card.AddAttribute(10, "ChildContent", (RenderFragment)BuildSearchBar);
                card.CloseComponent();
            }));
            builder.CloseComponent();
            builder.AddMarkupContent(14, "\n    <br>\n    ");

            builder.OpenComponent<MudTable<Promotion>>(15);
            builder.AddAttribute(16, "CurrentPage", CurrentPage);
            // The table asks the inherited ServerReload for each page, passing only the TableState
            // (page, size, sort); the cancellation token MudBlazor supplies is not forwarded.
            builder.AddAttribute(17, "ServerData", new Func<TableState, CancellationToken, Task<TableData<Promotion>>>((state, token) => ServerReload(state)));
            builder.AddAttribute(18, "MultiSelection", false);
            builder.AddAttribute(19, "Hover", true);
            builder.AddAttribute(20, "ToolBarContent", (RenderFragment)BuildToolBar);
            // Four col elements: the first three columns are fixed at 20% width each and the
            // fourth takes the remainder.
            builder.AddAttribute(24, "ColGroup", (RenderFragment)(cols =>
                cols.AddMarkupContent(25, "<col style=\"width: 20%\">\n            <col style=\"width: 20%\">\n            <col style=\"width: 20%\">\n          \n            <col>")));
            builder.AddAttribute(26, "HeaderContent", (RenderFragment)BuildHeader);
            // RowTemplate is a RenderFragment<Promotion>, so each data item yields a fragment that
            // delegates to BuildRow with that row's Promotion.
            builder.AddAttribute(72, "RowTemplate", (RenderFragment<Promotion>)(context => row => BuildRow(row, context)));
            builder.AddAttribute(119, "PagerContent", (RenderFragment)BuildPager);
            // The table field is set only when this component is rendered, so it stays null until
            // the first render completes.
            builder.AddComponentReferenceCapture(122, component => table = (MudTable<Promotion>)component);
            builder.CloseComponent();
        }

        /// <summary>
        /// Passes the inherited searchBar state in; when the SearchBar raises DoSearch, its
        /// ViewSearchBar value goes to StartSearch.
        /// </summary>
        private void BuildSearchBar(RenderTreeBuilder builder)
        {
            builder.OpenComponent<SearchBar>(11);
            builder.AddAttribute(12, "ViewSearchBar", searchBar);
            builder.AddAttribute(13, "DoSearch", EventCallback.Factory.Create<ViewSearchBar>(this, new Action<ViewSearchBar>(StartSearch)));
            builder.CloseComponent();
        }

        /// <summary>
        /// A single add icon in the toolbar; its click runs the inherited async Add.
        /// </summary>
        private void BuildToolBar(RenderTreeBuilder builder)
        {
            builder.OpenComponent<MudIconButton>(21);
            builder.AddAttribute(22, "Icon", Icons.Material.Outlined.Add);
            builder.AddAttribute(23, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, new Func<Task>(Add)));
            builder.CloseComponent();
        }

        /// <summary>
        /// Six sortable headers whose SortLabel strings name Promotion properties, followed by a
        /// plain, non-sortable actions header.
        /// </summary>
        private void BuildHeader(RenderTreeBuilder builder)
        {
            AddSortHeader(builder, "PromotionName", "活動名稱");
            AddSortHeader(builder, "SDate", "開始日期");
            AddSortHeader(builder, "EDate", "結束日期");
            AddSortHeader(builder, "CouponType", "優惠類型");
            AddSortHeader(builder, "ExcuteSeq", "優惠順序");
            AddSortHeader(builder, "IsCoupon", "是否啟用優惠卷");

            builder.OpenComponent<MudTh>(69);
            builder.AddAttribute(70, "ChildContent", (RenderFragment)(th => th.AddMarkupContent(71, "動作")));
            builder.CloseComponent();
        }

        /// <summary>
        /// Shared helper for one sortable column: wraps a MudTableSortLabel carrying sortLabel
        /// inside a MudTh, with title as its visible text.
        /// </summary>
        private static void AddSortHeader(RenderTreeBuilder builder, string sortLabel, string title)
        {
            builder.OpenComponent<MudTh>(0);
            builder.AddAttribute(1, "ChildContent", (RenderFragment)(th =>
            {
                th.OpenComponent<MudTableSortLabel<Promotion>>(2);
                th.AddAttribute(3, "SortLabel", sortLabel);
                th.AddAttribute(4, "ChildContent", (RenderFragment)(label => label.AddMarkupContent(5, title)));
                th.CloseComponent();
            }));
            builder.CloseComponent();
        }

        /// <summary>
        /// Cell order must match BuildHeader's column order. A missing start or end date renders as
        /// an empty string instead of throwing. ExcuteSeq uses "N0", so 1234 shows as "1,234" under
        /// a culture with comma grouping.
        /// </summary>
        private void BuildRow(RenderTreeBuilder builder, Promotion context)
        {
            AddTextCell(builder, "活動名稱", context.PromotionName);
            AddTextCell(builder, "開始日期", !context.SDate.HasValue ? "" : context.SDate.Value.ToString("yyyy/MM/dd"));
            AddTextCell(builder, "結束日期", !context.EDate.HasValue ? "" : context.EDate.Value.ToString("yyyy/MM/dd"));
            AddTextCell(builder, "優惠類型", context.CouponTypeName);
            AddTextCell(builder, "優惠順序", context.ExcuteSeq.ToString("N0"));

            builder.OpenComponent<MudTd>(98);
            builder.AddAttribute(99, "DataLabel", "是否啟用優惠卷");
            builder.AddAttribute(100, "ChildContent", (RenderFragment)(cell =>
            {
                // Only Value is passed, so the switch shows IsCoupon for this row; no change
                // handler is attached here.
                cell.OpenComponent<MudSwitch<bool>>(101);
                cell.AddAttribute(102, "Value", context.IsCoupon);
                cell.AddAttribute(103, "Color", Color.Primary);
                cell.CloseComponent();
            }));
            builder.CloseComponent();

            builder.OpenComponent<MudTd>(105);
            builder.AddAttribute(106, "DataLabel", "操作");
            builder.AddAttribute(107, "ChildContent", (RenderFragment)(cell => BuildActions(cell, context)));
            builder.CloseComponent();
        }

        /// <summary>
        /// Shared helper for a plain text cell; DataLabel gives the column name used when MudTable
        /// lays rows out in its small-screen form.
        /// </summary>
        private static void AddTextCell(RenderTreeBuilder builder, string label, string text)
        {
            builder.OpenComponent<MudTd>(0);
            builder.AddAttribute(1, "DataLabel", label);
            builder.AddAttribute(2, "ChildContent", (RenderFragment)(cell => cell.AddContent(3, text)));
            builder.CloseComponent();
        }

        /// <summary>
        /// The view button navigates to the detail route, appending the current page, sort type and
        /// sort label after the PromotionId. The delete button hands this row's Promotion to the
        /// inherited async Delete.
        /// </summary>
        private void BuildActions(RenderTreeBuilder builder, Promotion context)
        {
            builder.OpenComponent<MudButton>(108);
            builder.AddAttribute(109, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, new Action(() =>
            {
                _navigation.NavigateTo($"/promotionlist/data/{context.PromotionId}/{CurrentPage}/{SoryType}/{SortLabel}", false, false);
            })));
            builder.AddAttribute(110, "ChildContent", (RenderFragment)(button => button.AddMarkupContent(111, "檢視")));
            builder.CloseComponent();
            builder.AddMarkupContent(112, "\n                ");

            builder.OpenComponent<MudTooltip>(113);
            builder.AddAttribute(114, "Text", "Delete");
            builder.AddAttribute(115, "ChildContent", (RenderFragment)(tooltip =>
            {
                tooltip.OpenComponent<MudIconButton>(116);
                tooltip.AddAttribute(117, "Icon", Icons.Material.Filled.Delete);
                tooltip.AddAttribute(118, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, new Func<Task>(() => Delete(context))));
                tooltip.CloseComponent();
            }));
            builder.CloseComponent();
        }

        private void BuildPager(RenderTreeBuilder builder)
        {
            // Page-size choices come from _optionsService.GetPageCount and are read each time the
            // pager renders.
            builder.OpenComponent<MudTablePager>(120);
            builder.AddAttribute(121, "PageSizeOptions", _optionsService.GetPageCount());
            builder.CloseComponent();
        }
    }

}
