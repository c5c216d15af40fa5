/*
 * Renders a product's description tabs: a tab link for each description type whose content is
 * non-empty, and a content pane for every type. OnInitialized gets the type list (key to label)
 * from the option service and fills ProductTabInfo with the product's first description of each
 * type, or "" when it has none. BuildRenderTree links each tab to its pane through the shared key
 * in the href and id. After the first render a JS function is asked to show the first tab of the
 * list with id mytab.
 */
using BrabeTia.Models.Products;
using BootstrapBlazor.Components;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.JSInterop;

namespace BrabeTia.Public.PublicApp.Products.Product
{
    public class ProductTab : PublicBase
    {
        /// <summary>
        /// Only ProductDescs is read, and only during OnInitialized, so a later change to this
        /// parameter does not rebuild the tabs.
        /// </summary>
        [Parameter]
        public Models.Products.Product data { get; set; } = new();

        /// <summary>
        /// Maps each description type key to its tab label, as returned by GetProductDescType.
        /// </summary>
        protected Dictionary<int, string> ProductTabDict = new Dictionary<int, string>();

        /// <summary>
        /// Maps the same keys to HTML content, holding "" for types this product lacks.
        /// </summary>
        protected Dictionary<int, string> ProductTabInfo = new Dictionary<int, string>();

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "product-details-tab");

            builder.OpenElement(2, "ul");
            builder.AddAttribute(3, "class", "nav nav-pills justify-content-center");
            builder.AddAttribute(4, "role", "tablist");
            builder.AddAttribute(5, "id", "mytab");
            foreach (var tab in ProductTabDict)
            {
                // Types with empty content get no tab link, but their pane below is still emitted.
                if (ProductTabInfo.TryGetValue(tab.Key, out var info) && !string.IsNullOrEmpty(info))
                {
                    builder.OpenElement(6, "li");
                    builder.AddAttribute(7, "class", "nav-item");
                    builder.OpenElement(8, "a");
                    builder.AddAttribute(9, "class", "nav-link");
                    builder.AddAttribute(10, "id", "product-desc-link");
                    builder.AddAttribute(11, "data-toggle", "tab");
                    // The link target matches the pane id built from the same key; for example,
                    // key 3 gives #product-desc-tab3.
                    builder.AddAttribute(12, "href", $"#product-desc-tab{tab.Key}");
                    builder.AddAttribute(13, "role", "tab");
                    builder.AddAttribute(14, "aria-controls", "product-desc-tab");
                    builder.AddAttribute(15, "aria-selected", "true");
                    builder.AddContent(16, tab.Value);
                    builder.CloseElement();
                    builder.CloseElement();
                }
            }
            builder.CloseElement();
            builder.AddMarkupContent(17, "\n    ");

            builder.OpenElement(18, "div");
            builder.AddAttribute(19, "class", "tab-content");
            foreach (var pane in ProductTabInfo)
            {
                builder.OpenElement(20, "div");
                builder.AddAttribute(21, "class", "tab-pane fade");
                builder.AddAttribute(22, "id", $"product-desc-tab{pane.Key}");
                builder.AddAttribute(23, "role", "tabpanel");
                builder.AddAttribute(24, "aria-labelledby", "product-desc-link");
                builder.OpenElement(25, "div");
                builder.AddAttribute(26, "class", "product-desc-content info");
                // The content is cast to MarkupString, so the stored description is rendered as
                // HTML, not escaped text.
                builder.AddContent(27, (MarkupString)pane.Value);
                builder.CloseElement();
                builder.CloseElement();
            }
            builder.CloseElement();

            builder.CloseElement();
        }

        protected override void OnInitialized()
        {
            ProductTabDict = _optionService.GetProductDescType();

            foreach (var item in ProductTabDict)
            {
                // If several descriptions share a type, only the first one's content is kept. A
                // missing type yields "".
                var value = data.ProductDescs.Where(e => e.DescType == item.Key).Select(e => e.DescContent).FirstOrDefault() ?? "";
                ProductTabInfo.Add(item.Key, value);
            }

            base.OnInitialized();
        }

        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            if (firstRender)
            { 
                // Runs once after the first render, when the mytab list exists in the DOM.
                await _jSRuntime.InvokeVoidAsync("showFirstTab", "mytab");
            }
        }
    }
}
