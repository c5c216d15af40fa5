/*
 * Lets an admin edit the opening and closing HTML fragments of two single-row list templates, one
 * for products and one for news, each tied to a fixed Guid from Constants. OnInitialized loads
 * both rows through the inherited _context, or makes unsaved in-memory defaults when a row is
 * absent. The hand-built render tree binds four text fields straight to those two objects, so
 * typing changes them in memory only. OnSend then writes them through a fresh context: it inserts
 * any missing row first, then runs a batch update of HtmlStart and HtmlEnd, and shows a completion
 * or failure dialog.
 */
#pragma warning disable 1591

namespace BrabeTia.Public.Apps.Advance
{
    using BrabeTia.Context;
    using BrabeTia.Models.WebSites;
    using Microsoft.AspNetCore.Authorization;
    using Microsoft.AspNetCore.Components;
    using Microsoft.AspNetCore.Components.Rendering;
    using Microsoft.AspNetCore.Components.Web;
    using Microsoft.EntityFrameworkCore;
    using MudBlazor;
    using Z.EntityFramework.Plus;
    using BrabeTia.Shares.Shared;
    using BrabeTia.Common;

    /// <summary>
    /// Only users in the Admin role can reach this route, and it renders inside MainLayout.
    /// </summary>
    [Authorize(Roles = "Admin")]
    [Layout(typeof(MainLayout))]
    [Route("/indexListTemplate")]
    public class IndexListTemplate : BaseComponent
    {
        /// <summary>
        /// Holds the product template being edited; OnInitialized replaces this placeholder with
        /// the stored row or a new one carrying ProductTemplateId.
        /// </summary>
        protected ProductListTemplate ProductListTemplate { get; set; } = new();

        protected NewsListTemplate NewsListTemplate { get; set; } = new();

        /// <summary>
        /// Fixed key of the single product template row; OnInitialized and OnSend both filter on
        /// it, so changing it points the page at a different row.
        /// </summary>
        public Guid ProductTemplateId = Constants.產品工具樣板;

        public Guid NewsTemplateId = Constants.消息工具樣板;

        /// <summary>
        /// Breadcrumb trail handed to PageHeader; it is filled in OnInitialized before the first
        /// render.
        /// </summary>
        private List<BreadcrumbItem> items = new();

        /// <summary>
        /// Both forms capture their reference into this one field, so after rendering it holds
        /// whichever form was captured last.
        /// </summary>
        private MudForm form;

        /// <summary>
        /// Both forms share this flag and the errors array through their two-way bindings, so a
        /// change raised by either form overwrites the other's state.
        /// </summary>
        private bool success;

        private string[] errors = { };

        /// <summary>
        /// Render tree written by hand. Sequence numbers must stay unique and fixed for each
        /// position, because the diff matches frames by them; renumbering or reusing one can make
        /// fields lose their state between renders.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<PageHeader>(0);
            builder.AddAttribute(1, "items", items);
            builder.CloseComponent();
            builder.AddMarkupContent(2, "\n");
            builder.OpenComponent<MudContainer>(3);
            builder.AddAttribute(4, "MaxWidth", MaxWidth.False);
            builder.AddAttribute(5, "Class", "mt-4");
            // The container holds the product card, the news card and a paper holding the save
            // button, in that order.
            builder.AddAttribute(6, "ChildContent", (RenderFragment)(container =>
            {
                container.OpenComponent<MudCard>(7);
                container.AddAttribute(8, "ChildContent", (RenderFragment)(card =>
                {
                    card.OpenComponent<MudCardHeader>(9);
                    card.AddAttribute(10, "CardHeaderContent", (RenderFragment)(header =>
                    {
                        header.OpenComponent<MudText>(11);
                        header.AddAttribute(12, "Typo", Typo.h6);
                        header.AddAttribute(13, "ChildContent", (RenderFragment)(text => text.AddMarkupContent(14, "首頁產品列表")));
                        header.CloseComponent();
                    }));
                    card.CloseComponent();
                    card.AddMarkupContent(15, "\n        ");
                    card.OpenComponent<MudCardContent>(16);
                    card.AddAttribute(17, "ChildContent", (RenderFragment)(content =>
                    {
                        content.OpenComponent<MudForm>(18);
                        content.AddAttribute(19, "Style", "width:99%");
                        content.AddAttribute(20, "IsValid", success);
                        content.AddAttribute(21, "IsValidChanged", EventCallback.Factory.Create<bool>(this, value => success = value));
                        content.AddAttribute(22, "Errors", errors);
                        content.AddAttribute(23, "ErrorsChanged", EventCallback.Factory.Create<string[]>(this, value => errors = value));
                        content.AddAttribute(24, "ChildContent", (RenderFragment)(fields =>
                        {
                            fields.OpenComponent<MudTextField<string>>(25);
                            fields.AddAttribute(26, "Label", "外部開始");
                            fields.AddAttribute(27, "Lines", 5);
                            // Each field pushes every edited value into ProductListTemplate;
                            // nothing is stored until OnSend runs.
                            fields.AddAttribute(28, "Value", ProductListTemplate.HtmlStart);
                            fields.AddAttribute(29, "ValueChanged", EventCallback.Factory.Create<string>(this, value => ProductListTemplate.HtmlStart = value));
                            fields.CloseComponent();
                            fields.AddMarkupContent(30, "\n                ");
                            fields.OpenComponent<MudTextField<string>>(31);
                            fields.AddAttribute(32, "Label", "外部結束");
                            fields.AddAttribute(33, "Lines", 5);
                            fields.AddAttribute(34, "Value", ProductListTemplate.HtmlEnd);
                            fields.AddAttribute(35, "ValueChanged", EventCallback.Factory.Create<string>(this, value => ProductListTemplate.HtmlEnd = value));
                            fields.CloseComponent();
                        }));
                        content.AddComponentReferenceCapture(36, value => form = (MudForm)value);
                        content.CloseComponent();
                    }));
                    card.CloseComponent();
                }));
                container.CloseComponent();
                container.AddMarkupContent(37, "\n    <br>\n    ");
                container.OpenComponent<MudCard>(38);
                container.AddAttribute(39, "ChildContent", (RenderFragment)(card =>
                {
                    card.OpenComponent<MudCardHeader>(40);
                    card.AddAttribute(41, "CardHeaderContent", (RenderFragment)(header =>
                    {
                        header.OpenComponent<MudText>(42);
                        header.AddAttribute(43, "Typo", Typo.h6);
                        header.AddAttribute(44, "ChildContent", (RenderFragment)(text => text.AddMarkupContent(45, "首頁最新消息列表")));
                        header.CloseComponent();
                    }));
                    card.CloseComponent();
                    card.AddMarkupContent(46, "\n        ");
                    card.OpenComponent<MudCardContent>(47);
                    card.AddAttribute(48, "ChildContent", (RenderFragment)(content =>
                    {
                        // Same layout as the product form, but its fields bind to NewsListTemplate
                        // and its sequence numbers come after the product card's.
                        content.OpenComponent<MudForm>(49);
                        content.AddAttribute(50, "Style", "width:99%");
                        content.AddAttribute(51, "IsValid", success);
                        content.AddAttribute(52, "IsValidChanged", EventCallback.Factory.Create<bool>(this, value => success = value));
                        content.AddAttribute(53, "Errors", errors);
                        content.AddAttribute(54, "ErrorsChanged", EventCallback.Factory.Create<string[]>(this, value => errors = value));
                        content.AddAttribute(55, "ChildContent", (RenderFragment)(fields =>
                        {
                            fields.OpenComponent<MudTextField<string>>(56);
                            fields.AddAttribute(57, "Label", "外部開始");
                            fields.AddAttribute(58, "Lines", 5);
                            fields.AddAttribute(59, "Value", NewsListTemplate.HtmlStart);
                            fields.AddAttribute(60, "ValueChanged", EventCallback.Factory.Create<string>(this, value => NewsListTemplate.HtmlStart = value));
                            fields.CloseComponent();
                            fields.AddMarkupContent(61, "\n                ");
                            fields.OpenComponent<MudTextField<string>>(62);
                            fields.AddAttribute(63, "Label", "外部結束");
                            fields.AddAttribute(64, "Lines", 5);
                            fields.AddAttribute(65, "Value", NewsListTemplate.HtmlEnd);
                            fields.AddAttribute(66, "ValueChanged", EventCallback.Factory.Create<string>(this, value => NewsListTemplate.HtmlEnd = value));
                            fields.CloseComponent();
                        }));
                        content.AddComponentReferenceCapture(67, value => form = (MudForm)value);
                        content.CloseComponent();
                    }));
                    card.CloseComponent();
                }));
                container.CloseComponent();
                container.AddMarkupContent(68, "\n    ");
                container.OpenComponent<MudPaper>(69);
                container.AddAttribute(70, "Class", "pa-4 justify-center my-4 mud-text-align-center");
                container.AddAttribute(71, "ChildContent", (RenderFragment)(paper =>
                {
                    paper.OpenComponent<MudButton>(72);
                    paper.AddAttribute(73, "Variant", Variant.Filled);
                    paper.AddAttribute(74, "Color", Color.Primary);
                    // Clicking calls OnSend, which saves both templates in one pass.
                    paper.AddAttribute(75, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OnSend));
                    paper.AddAttribute(76, "ChildContent", (RenderFragment)(label => label.AddMarkupContent(77, "儲存")));
                    paper.CloseComponent();
                }));
                container.CloseComponent();
            }));
            builder.CloseComponent();
        }

        /// <summary>
        /// Runs once, before the first render, and synchronously queries the database through the
        /// inherited _context.
        /// </summary>
        protected override void OnInitialized()
        {
            // Passes 84 to the common service and shows the breadcrumb items it returns.
            items = _commonService.GetBreadcrumbItem(84);

            // FirstOrDefault gives null when no row has this Guid, which the next check handles.
            ProductListTemplate = _context.ProductListTemplate.Where(e => e.ProductListTemplateId == ProductTemplateId).FirstOrDefault();

            // With no stored row, the page edits an unsaved object whose key is already set;
            // OnSend later inserts a row with that key.
            if (ProductListTemplate == null)
            {
                ProductListTemplate = new()
                {
                    ProductListTemplateId = ProductTemplateId
                };
            }

            NewsListTemplate = _context.NewsListTemplate.Where(e => e.NewsListTemplateId == NewsTemplateId).FirstOrDefault();
            if (NewsListTemplate == null)
            {
                NewsListTemplate = new()
                {
                    NewsListTemplateId = NewsTemplateId
                };
            }

            base.OnInitialized();
        }

        /// <summary>
        /// Uses its own short-lived context, created from _dbOptions, instead of _context, and
        /// disposes it when the method returns.
        /// </summary>
        private async Task OnSend()
        {
            using BrabeTiaContext context = new(_dbOptions);

            // Any exception in either save is logged and reported with a failure box. Each step
            // commits on its own, so a failure in the news part leaves the product changes already
            // stored.
            try
            {
                // The batch Update below only changes rows that already exist, so a missing row is
                // added here first with an empty body.
                if (context.ProductListTemplate.Where(e => e.ProductListTemplateId == ProductTemplateId).FirstOrDefault() == null)
                {
                    context.ProductListTemplate.Add(new ProductListTemplate() { ProductListTemplateId = ProductTemplateId });
                }
                // Commits the insert now, because the batch Update runs SQL directly against the
                // database and would find no row to change if the insert were still pending.
                context.SaveChanges();

                // Z.EntityFramework.Plus Update sends a single UPDATE statement that sets only
                // HtmlStart and HtmlEnd, without loading or tracking the entity. For example, text
                // typed into the first product field lands in the HtmlStart column of the row
                // keyed by ProductTemplateId.
                context.ProductListTemplate.Where(e => e.ProductListTemplateId == ProductTemplateId)
                    .Update(e => new ProductListTemplate()
                    {
                        HtmlEnd = ProductListTemplate.HtmlEnd,
                        HtmlStart = ProductListTemplate.HtmlStart,
                    });

                // The batch Update has already run, so this call only commits changes still being
                // tracked, if any.
                await context.SaveChangesAsync();

                // Same insert-then-update order as for the product row, now for the news row keyed
                // by NewsTemplateId.
                if (context.NewsListTemplate.Where(e => e.NewsListTemplateId == NewsTemplateId).FirstOrDefault() == null)
                {
                    context.NewsListTemplate.Add(new NewsListTemplate() { NewsListTemplateId = NewsTemplateId });
                }
                context.SaveChanges();

                context.NewsListTemplate.Where(e => e.NewsListTemplateId == NewsTemplateId)
                    .Update(e => new NewsListTemplate()
                    {
                        HtmlEnd = NewsListTemplate.HtmlEnd,
                        HtmlStart = NewsListTemplate.HtmlStart,
                    });

                // The success dialog below is shown only after both templates have been written.
                await context.SaveChangesAsync();
                await _dialogService.ShowMessageBox("", "完成", "OK");
            }
            catch (Exception ex)
            {
                // Logs the exception through the static Serilog logger with an empty message
                // template before telling the user it failed.
                Serilog.Log.Error(ex, "");
                await _dialogService.ShowMessageBox("", "失敗", "OK");
            }
        }
    }
}
