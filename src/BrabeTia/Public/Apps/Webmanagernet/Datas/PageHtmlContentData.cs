/*
 * Renders the admin editing page for one HTML content section of a page, addressed by two GUIDs in
 * the route, without any Razor markup. BuildRenderTree lays out a header, a card holding the form
 * and a paper strip holding the save and back buttons. BuildFormFields then picks which extra
 * controls to show from data.SectionTag and data.SortType. Every input writes straight back into
 * the shared data object, or into fields of the base class, through ValueChanged callbacks, so
 * each change re-renders the form and may swap the visible branch. The small Add* helpers each
 * open their own region, so their internal sequence numbers can start at 0 without clashing with
 * the caller's.
 */
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Threading.Tasks;
using BrabeTia.Models.WebSites;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;

namespace BrabeTia.Public.Apps.Webmanagernet.Datas;

/// <summary>
/// Only users in the Admin role reach this page. Id and PId must both parse as GUIDs or the route
/// does not match, and PId is reused by the back button to build its target path.
/// </summary>
[Authorize(Roles = "Admin")]
[Route("/pagehtmlcontent/data/{Id:guid}/{PId:guid}")]
[Layout(typeof(BrabeTia.Shares.Shared.MainLayout))]
public class PageHtmlContentData : PageHtmlContentDataBase
{
    /// <summary>
    /// Sequence numbers restart at 0 inside each ChildContent lambda because each RenderFragment is
    /// rendered into its own builder frame. So the container's children and the card's children can
    /// use overlapping numbers safely.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<BrabeTia.Shares.Shared.PageHeader>(0);
        builder.AddAttribute(1, "items", items);
        builder.CloseComponent();
        builder.OpenComponent<MudContainer>(2);
        builder.AddAttribute(3, "MaxWidth", MaxWidth.False);
        builder.AddAttribute(4, "Class", "mt-4");
        builder.AddAttribute(5, "ChildContent", (RenderFragment)(container =>
        {
            container.OpenComponent<MudCard>(0);
            container.AddAttribute(1, "ChildContent", (RenderFragment)(card =>
            {
                card.OpenComponent<MudCardContent>(0);
                card.AddAttribute(1, "ChildContent", (RenderFragment)BuildForm);
                card.CloseComponent();
            }));
            container.CloseComponent();
            container.OpenComponent<MudPaper>(2);
            container.AddAttribute(3, "Class", "pa-4 justify-center my-4 mud-text-align-center");
            container.AddAttribute(4, "ChildContent", (RenderFragment)BuildButtons);
            container.CloseComponent();
        }));
        builder.CloseComponent();
    }

    /// <summary>
    /// The form's validity and error list flow two-way into success and errors. The MudForm
    /// instance is stored in form, which is only set once this fragment has actually been rendered.
    /// </summary>
    private void BuildForm(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudForm>(0);
        builder.AddAttribute(1, "Style", "width:99%");
        builder.AddAttribute(2, "IsValid", success);
        builder.AddAttribute(3, "IsValidChanged", EventCallback.Factory.Create<bool>(this, value => success = value));
        builder.AddAttribute(4, "Errors", errors);
        builder.AddAttribute(5, "ErrorsChanged", EventCallback.Factory.Create<string[]>(this, value => errors = value));
        builder.AddAttribute(6, "ChildContent", (RenderFragment)BuildFormFields);
        builder.AddComponentReferenceCapture(7, value => form = (MudForm)value);
        builder.CloseComponent();
    }

    /// <summary>
    /// Field order is fixed: description, sort number, section type, the title editor (shown or
    /// hidden), then one type-specific block, then the content editor. Each branch below uses its
    /// own distinct sequence numbers (17 to 36). When the type changes, the diff therefore sees
    /// different frames and discards the old controls rather than reusing one branch's component
    /// for another's.
    /// </summary>
    private void BuildFormFields(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudTextField<string>>(0);
        builder.AddAttribute(1, "Label", "說明");
        builder.AddAttribute(2, "Value", data.SectionDesc);
        builder.AddAttribute(3, "ValueChanged", EventCallback.Factory.Create<string>(this, value => data.SectionDesc = value));
        builder.CloseComponent();
        AddIntField(builder, 4, "排序", data.SortBy, value => data.SortBy = value);
        builder.OpenComponent<MudSelect<string>>(5);
        builder.AddAttribute(6, "Label", "類型");
        builder.AddAttribute(7, "Value", data.SectionTag);
        // The type select goes through OnSectionTagChange rather than a plain setter, so whatever
        // that handler updates is in place before the next render picks a branch.
        builder.AddAttribute(8, "ValueChanged", EventCallback.Factory.Create<string>(this, OnSectionTagChange));
        builder.AddAttribute(9, "ChildContent", (RenderFragment)(b =>
        {
            // Every option here is emitted at sequence 0. AddSelectItem wraps each in its own
            // region, which is how repeated siblings are emitted from a loop.
            foreach (var item in _optionsService.GetSectionTags())
            {
                AddSelectItem(b, 0, item.Key, item.Value);
            }
        }));
        builder.CloseComponent();

        // The title editor is always rendered and only hidden with CSS display. Its textarea
        // therefore stays in the DOM with its id whatever isShowTitleTextString holds.
        builder.OpenElement(10, "div");
        builder.AddAttribute(11, "style", "display:" + isShowTitleTextString + ";");
        builder.AddMarkupContent(12, "<br>\n<label>標題文字</label>\n");
        builder.OpenElement(13, "div");
        builder.AddAttribute(14, "class", "d-flex");
        AddEditor(builder, 15, "TitleTextString", data.TitleText, value => data.TitleText = value);
        builder.CloseElement();
        builder.AddMarkupContent(16, "\n<br>");
        builder.CloseElement();

        // SectionTag "Data" shows only the width fields, and "Banner" shows a banner picker.
        // "Product", "News" and "Topic" show list layout, sort type and their dependent controls.
        // Any other tag shows none of these and goes straight to the content editor.
        if (data.SectionTag == "Data")
        {
            AddContainerClassFields(builder, 17);
        }
        else if (data.SectionTag == "Banner")
        {
            builder.OpenComponent<MudSelect<string>>(18);
            builder.AddAttribute(19, "Label", "Banner");
            builder.AddAttribute(20, "Value", StrBannerID);
            builder.AddAttribute(21, "ValueChanged", EventCallback.Factory.Create<string>(this, value => StrBannerID = value));
            builder.AddAttribute(22, "ChildContent", (RenderFragment)(b =>
            {
                foreach (var banner in _optionsService.GetBanners())
                {
                    // Each option's value is the banner id as lower-case text. The select only
                    // shows a match when StrBannerID holds that same lower-case form.
                    AddSelectItem(b, 0, banner.BannerId.ToString().ToLower(), banner.BannerName);
                }
            }));
            builder.CloseComponent();
        }
        else if (data.SectionTag == "Product")
        {
            AddListLayoutFields(builder, 23);
            // Product sort codes are 0 newest, 1 best-selling, 2 chosen items and 3 chosen
            // category. Picking 3 shows the category cascader bound to ProductClassKey, and
            // picking 2 shows the model-number box and the product table. Codes 0 and 1 show
            // neither.
            AddSortTypeSelect(builder, 24, (0, "最新"), (1, "熱賣"), (2, "指定品項"), (3, "指定分類"));
            if (data.SortType == 3)
            {
                AddClassCascader(builder, 25, data.ProductClassKey, value => data.ProductClassKey = value, () => data.ProductClassKey);
            }
            AddContainerClassFields(builder, 26);
            if (data.SortType == 2)
            {
                builder.OpenComponent<MudTextField<string>>(27);
                builder.AddAttribute(28, "Label", "輸入型號");
                // Each committed value of the model-number box is handed to AddProduct. The box
                // displays SearchProductNo, so what it shows after the callback depends on how
                // AddProduct leaves that field.
                builder.AddAttribute(29, "ValueChanged", EventCallback.Factory.Create<string>(this, AddProduct));
                builder.AddAttribute(30, "Value", SearchProductNo);
                builder.CloseComponent();
                AddProductTable(builder, 31);
            }
        }
        else if (data.SectionTag == "News" || data.SectionTag == "Topic")
        {
            AddListLayoutFields(builder, 32);
            // News and Topic map the same SortType field differently: 2 newest, 0 chosen category,
            // 1 chosen news items. A stored SortType of 2 means chosen items for a product section
            // but newest for a news section. Switching SectionTag keeps the number while its
            // meaning changes.
            AddSortTypeSelect(builder, 33, (2, "最新"), (0, "指定分類"), (1, "指定消息"));
            if (data.SortType == 0)
            {
                AddClassCascader(builder, 34, data.NewsTagKey, value => data.NewsTagKey = value, () => data.NewsTagKey);
            }
            AddContainerClassFields(builder, 35);
            if (data.SortType == 1)
            {
                AddNewsTable(builder, 36);
            }
        }

        // The main content editor always comes last, after whichever type-specific block was
        // shown.
        builder.AddMarkupContent(37, "<br>\n<label>內容</label>\n");
        builder.OpenElement(38, "div");
        builder.AddAttribute(39, "class", "d-flex");
        AddEditor(builder, 40, "PageContentString", data.PageContentString, value => data.PageContentString = value);
        builder.CloseElement();
    }

    /// <summary>
    /// Save calls OnSend. Back navigates directly to the page-management path for PId, without
    /// calling OnSend first.
    /// </summary>
    private void BuildButtons(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudButton>(0);
        builder.AddAttribute(1, "Variant", Variant.Filled);
        builder.AddAttribute(2, "Color", Color.Primary);
        builder.AddAttribute(3, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OnSend));
        builder.AddAttribute(4, "ChildContent", (RenderFragment)(b => b.AddContent(0, "儲存")));
        builder.CloseComponent();
        builder.OpenComponent<MudButton>(5);
        builder.AddAttribute(6, "Variant", Variant.Filled);
        builder.AddAttribute(7, "Color", Color.Secondary);
        builder.AddAttribute(8, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => _navigation.NavigateTo("/pagemanagement/data/" + PId)));
        builder.AddAttribute(9, "Class", "mx-2");
        builder.AddAttribute(10, "ChildContent", (RenderFragment)(b => b.AddContent(0, "返回")));
        builder.CloseComponent();
    }

    /// <summary>
    /// Emits a textarea with class mceEditor whose id and name both equal id. Pairing the value
    /// attribute with an onchange binder and SetUpdatesAttributeName("value") tells the renderer
    /// that the browser changes value itself. The diff then accounts for what the user typed, and
    /// the new text reaches onChanged only when the textarea fires change.
    /// </summary>
    private void AddEditor(RenderTreeBuilder builder, int sequence, string id, string value, Action<string> onChanged)
    {
        builder.OpenRegion(sequence);
        builder.OpenElement(0, "textarea");
        builder.AddAttribute(1, "id", id);
        builder.AddAttribute(2, "name", id);
        builder.AddAttribute(3, "class", "mceEditor");
        builder.AddAttribute(4, "value", BindConverter.FormatValue(value));
        builder.AddAttribute(5, "onchange", EventCallback.Factory.CreateBinder(this, onChanged, value));
        builder.SetUpdatesAttributeName("value");
        builder.CloseElement();
        builder.CloseRegion();
    }

    /// <summary>
    /// Integer text field. The region lets callers place several of these at consecutive sequence
    /// numbers while each reuses 0 to 3 inside.
    /// </summary>
    private void AddIntField(RenderTreeBuilder builder, int sequence, string label, int value, Action<int> onChanged)
    {
        builder.OpenRegion(sequence);
        builder.OpenComponent<MudTextField<int>>(0);
        builder.AddAttribute(1, "Label", label);
        builder.AddAttribute(2, "Value", value);
        builder.AddAttribute(3, "ValueChanged", EventCallback.Factory.Create(this, onChanged));
        builder.CloseComponent();
        builder.CloseRegion();
    }

    /// <summary>
    /// Static and generic, so string keys and int codes share one helper. The text is captured by
    /// the ChildContent lambda and shown as the option label.
    /// </summary>
    private static void AddSelectItem<TValue>(RenderTreeBuilder builder, int sequence, TValue value, string text)
    {
        builder.OpenRegion(sequence);
        builder.OpenComponent<MudSelectItem<TValue>>(0);
        builder.AddAttribute(1, "Value", value);
        builder.AddAttribute(2, "ChildContent", (RenderFragment)(b => b.AddContent(0, text)));
        builder.CloseComponent();
        builder.CloseRegion();
    }

    /// <summary>
    /// Both the select and the text field bind data.ContainerClass. Choosing a preset fills the
    /// text box, and typing in the box overrides the preset. A typed value that is not among
    /// GetContainerClasses leaves the select showing no match.
    /// </summary>
    private void AddContainerClassFields(RenderTreeBuilder builder, int sequence)
    {
        builder.OpenRegion(sequence);
        builder.OpenComponent<MudSelect<string>>(0);
        builder.AddAttribute(1, "Label", "版面寬度");
        builder.AddAttribute(2, "Value", data.ContainerClass);
        builder.AddAttribute(3, "ValueChanged", EventCallback.Factory.Create<string>(this, value => data.ContainerClass = value));
        builder.AddAttribute(4, "ChildContent", (RenderFragment)(b =>
        {
            foreach (var item in _optionsService.GetContainerClasses())
            {
                AddSelectItem(b, 0, item.Key, item.Value);
            }
        }));
        builder.CloseComponent();
        builder.OpenComponent<MudTextField<string>>(5);
        builder.AddAttribute(6, "Label", "寬度文字");
        builder.AddAttribute(7, "Value", data.ContainerClass);
        builder.AddAttribute(8, "ValueChanged", EventCallback.Factory.Create<string>(this, value => data.ContainerClass = value));
        builder.CloseComponent();
        builder.CloseRegion();
    }

    /// <summary>
    /// With ShowType 1 (carousel), only the count field appears after the select. With ShowType 0,
    /// the two per-row fields for large and small screens appear before it. Changing ShowType
    /// re-renders and adds or removes those two fields.
    /// </summary>
    private void AddListLayoutFields(RenderTreeBuilder builder, int sequence)
    {
        builder.OpenRegion(sequence);
        builder.AddMarkupContent(0, "<hr>\n<br>\n");
        builder.OpenComponent<MudSelect<int>>(1);
        builder.AddAttribute(2, "Label", "顯示方式");
        builder.AddAttribute(3, "Value", data.ShowType);
        builder.AddAttribute(4, "ValueChanged", EventCallback.Factory.Create<int>(this, value => data.ShowType = value));
        builder.AddAttribute(5, "ChildContent", (RenderFragment)(b =>
        {
            AddSelectItem(b, 0, 0, "預設");
            AddSelectItem(b, 1, 1, "輪播");
        }));
        builder.CloseComponent();
        if (data.ShowType != 1)
        {
            AddIntField(builder, 6, "大螢幕每行", data.RowCount1, value => data.RowCount1 = value);
            AddIntField(builder, 7, "小螢幕每行", data.RowCount2, value => data.RowCount2 = value);
        }
        AddIntField(builder, 8, "筆數", data.MaxCount, value => data.MaxCount = value);
        builder.CloseRegion();
    }

    /// <summary>
    /// Options come as (value, text) pairs in display order, and each item's sequence is its index
    /// i. A SortType value not in the list leaves the select with no matching item.
    /// </summary>
    private void AddSortTypeSelect(RenderTreeBuilder builder, int sequence, params (int Value, string Text)[] options)
    {
        builder.OpenRegion(sequence);
        builder.OpenComponent<MudSelect<int>>(0);
        builder.AddAttribute(1, "Label", "排序方式");
        builder.AddAttribute(2, "Value", data.SortType);
        builder.AddAttribute(3, "ValueChanged", EventCallback.Factory.Create<int>(this, value => data.SortType = value));
        builder.AddAttribute(4, "ChildContent", (RenderFragment)(b =>
        {
            for (var i = 0; i < options.Length; i++)
            {
                AddSelectItem(b, i, options[i].Value, options[i].Text);
            }
        }));
        builder.CloseComponent();
        builder.CloseRegion();
    }

    /// <summary>
    /// Picks a category id from ModuleOptions with a BootstrapBlazor cascader. Value and
    /// ValueChanged carry the int, and ValueExpression identifies the bound property for the
    /// component. Callers pass the matching key, setter and expression for product or news.
    /// </summary>
    private void AddClassCascader(RenderTreeBuilder builder, int sequence, int value, Action<int> onChanged, Expression<Func<int>> valueExpression)
    {
        builder.OpenRegion(sequence);
        builder.OpenComponent<BootstrapBlazor.Components.Cascader<int>>(0);
        builder.AddAttribute(1, "PlaceHolder", "分類");
        builder.AddAttribute(2, "Items", (IEnumerable<BootstrapBlazor.Components.CascaderItem>)ModuleOptions);
        builder.AddAttribute(3, "DisplayText", "分類");
        builder.AddAttribute(4, "ShowLabel", (bool?)true);
        builder.AddAttribute(5, "Value", value);
        builder.AddAttribute(6, "ValueChanged", EventCallback.Factory.Create(this, onChanged));
        builder.AddAttribute(7, "ValueExpression", valueExpression);
        builder.CloseComponent();
        builder.CloseRegion();
    }

    private void AddProductTable(RenderTreeBuilder builder, int sequence)
    {
        builder.OpenRegion(sequence);
        builder.OpenComponent<MudTable<PageHtmlContentProtucts>>(0);
        // Rows are fetched through ServerReload with the table state, such as page and page size.
        // The cancellation token from the table is never passed on.
        builder.AddAttribute(1, "ServerData", new Func<TableState, CancellationToken, Task<TableData<PageHtmlContentProtucts>>>((state, token) => ServerReload(state)));
        builder.AddAttribute(2, "Dense", false);
        builder.AddAttribute(3, "Hover", true);
        // Row edits write straight into the row object through the editing template's setters. The
        // commit button then calls SaveProduct, and the current row is tracked in
        // pageHtmlContentProtuct through SelectedItem.
        builder.AddAttribute(4, "OnCommitEditClick", EventCallback.Factory.Create<MouseEventArgs>(this, SaveProduct));
        builder.AddAttribute(5, "SelectedItem", pageHtmlContentProtuct);
        builder.AddAttribute(6, "SelectedItemChanged", EventCallback.Factory.Create<PageHtmlContentProtucts>(this, value => pageHtmlContentProtuct = value));
        builder.AddAttribute(7, "ColGroup", (RenderFragment)AddColGroup);
        builder.AddAttribute(8, "HeaderContent", (RenderFragment)(b => AddHeaderCells(b, "產品名稱")));
        // Each row's delete callback is built by a lambda that captures that row's context, so
        // DelProduct receives the exact item whose button was clicked.
        builder.AddAttribute(9, "RowTemplate", (RenderFragment<PageHtmlContentProtucts>)(context => b =>
            AddRowCells(b, "產品名稱", context.ProductName, context.SortBy,
                EventCallback.Factory.Create<MouseEventArgs>(this, () => DelProduct(context)))));
        builder.AddAttribute(10, "RowEditingTemplate", (RenderFragment<PageHtmlContentProtucts>)(context => b =>
            AddEditingCells(b, "產品名稱", context.ProductName, value => context.ProductName = value,
                context.SortBy, value => context.SortBy = value)));
        builder.AddAttribute(11, "PagerContent", (RenderFragment)AddPager);
        // The table instance is kept in table so other members can reach it once it has rendered.
        builder.AddComponentReferenceCapture(12, value => table = (MudTable<PageHtmlContentProtucts>)value);
        builder.CloseComponent();
        builder.CloseRegion();
    }

    /// <summary>
    /// Same layout as the product table, plus a toolbar whose add button calls AddNews. News rows
    /// are added from this toolbar, whereas products come from the model-number box above the
    /// product table.
    /// </summary>
    private void AddNewsTable(RenderTreeBuilder builder, int sequence)
    {
        builder.OpenRegion(sequence);
        builder.OpenComponent<MudTable<PageHtmlContentNews>>(0);
        builder.AddAttribute(1, "ServerData", new Func<TableState, CancellationToken, Task<TableData<PageHtmlContentNews>>>((state, token) => NewsServerReload(state)));
        builder.AddAttribute(2, "Dense", false);
        builder.AddAttribute(3, "Hover", true);
        builder.AddAttribute(4, "OnCommitEditClick", EventCallback.Factory.Create<MouseEventArgs>(this, SaveNews));
        builder.AddAttribute(5, "SelectedItem", pageHtmlContentNews);
        builder.AddAttribute(6, "SelectedItemChanged", EventCallback.Factory.Create<PageHtmlContentNews>(this, value => pageHtmlContentNews = value));
        builder.AddAttribute(7, "ToolBarContent", (RenderFragment)(b =>
        {
            b.OpenComponent<MudIconButton>(0);
            b.AddAttribute(1, "Icon", Icons.Material.Outlined.Add);
            b.AddAttribute(2, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, AddNews));
            b.CloseComponent();
            b.OpenComponent<MudSpacer>(3);
            b.CloseComponent();
        }));
        builder.AddAttribute(8, "ColGroup", (RenderFragment)AddColGroup);
        builder.AddAttribute(9, "HeaderContent", (RenderFragment)(b => AddHeaderCells(b, "標題")));
        builder.AddAttribute(10, "RowTemplate", (RenderFragment<PageHtmlContentNews>)(context => b =>
            AddRowCells(b, "標題", context.NewsTitle, context.SortBy,
                EventCallback.Factory.Create<MouseEventArgs>(this, () => DelNews(context)))));
        builder.AddAttribute(11, "RowEditingTemplate", (RenderFragment<PageHtmlContentNews>)(context => b =>
            AddEditingCells(b, "標題", context.NewsTitle, value => context.NewsTitle = value,
                context.SortBy, value => context.SortBy = value)));
        builder.AddAttribute(12, "PagerContent", (RenderFragment)AddPager);
        builder.AddComponentReferenceCapture(13, value => Newstable = (MudTable<PageHtmlContentNews>)value);
        builder.CloseComponent();
        builder.CloseRegion();
    }

    /// <summary>
    /// Three columns match the three header and row cells: the title takes the remaining width, and
    /// sort and action take 20% each.
    /// </summary>
    private static void AddColGroup(RenderTreeBuilder builder)
    {
        builder.AddMarkupContent(0, "<col>\n<col style=\"width: 20%\">\n<col style=\"width: 20%\">");
    }

    private static void AddHeaderCells(RenderTreeBuilder builder, string titleLabel)
    {
        AddHeaderCell(builder, 0, titleLabel);
        AddHeaderCell(builder, 1, "排序");
        AddHeaderCell(builder, 2, "動作");
    }

    private static void AddHeaderCell(RenderTreeBuilder builder, int sequence, string text)
    {
        builder.OpenRegion(sequence);
        builder.OpenComponent<MudTh>(0);
        builder.AddAttribute(1, "ChildContent", (RenderFragment)(b => b.AddContent(0, text)));
        builder.CloseComponent();
        builder.CloseRegion();
    }

    /// <summary>
    /// Style is optional. When it is null, the attribute at sequence 2 is skipped, which the diff
    /// tolerates because sequence numbers only need to increase.
    /// </summary>
    private static void AddCell(RenderTreeBuilder builder, int sequence, string dataLabel, RenderFragment content, string style = null)
    {
        builder.OpenRegion(sequence);
        builder.OpenComponent<MudTd>(0);
        builder.AddAttribute(1, "DataLabel", dataLabel);
        if (style != null)
        {
            builder.AddAttribute(2, "Style", style);
        }
        builder.AddAttribute(3, "ChildContent", content);
        builder.CloseComponent();
        builder.CloseRegion();
    }

    /// <summary>
    /// Read-only row view with title, sort number and a delete button, in the same order as
    /// AddHeaderCells.
    /// </summary>
    private static void AddRowCells(RenderTreeBuilder builder, string titleLabel, string title, int sortBy, EventCallback<MouseEventArgs> onDelete)
    {
        AddCell(builder, 0, titleLabel, b => b.AddContent(0, title));
        AddCell(builder, 1, "排序", b => b.AddContent(0, sortBy));
        AddCell(builder, 2, "操作", b => AddDeleteButton(b, onDelete));
    }

    private static void AddDeleteButton(RenderTreeBuilder builder, EventCallback<MouseEventArgs> onClick)
    {
        builder.OpenComponent<MudTooltip>(0);
        builder.AddAttribute(1, "Text", "Delete");
        builder.AddAttribute(2, "ChildContent", (RenderFragment)(b =>
        {
            b.OpenComponent<MudIconButton>(0);
            b.AddAttribute(1, "Icon", Icons.Material.Filled.Delete);
            b.AddAttribute(2, "OnClick", onClick);
            b.CloseComponent();
        }));
        builder.CloseComponent();
    }

    /// <summary>
    /// The editing view has only two cells, title and sort, and the title field is read-only. So
    /// only SortBy can be changed before the commit button saves the row.
    /// </summary>
    private void AddEditingCells(RenderTreeBuilder builder, string titleLabel, string title, Action<string> onTitleChanged, int sortBy, Action<int> onSortByChanged)
    {
        AddCell(builder, 0, titleLabel, b =>
        {
            b.OpenComponent<MudTextField<string>>(0);
            b.AddAttribute(1, "Variant", Variant.Outlined);
            b.AddAttribute(2, "Style", "text-align:center");
            b.AddAttribute(3, "ReadOnly", true);
            b.AddAttribute(4, "Value", title);
            b.AddAttribute(5, "ValueChanged", EventCallback.Factory.Create(this, onTitleChanged));
            b.CloseComponent();
        }, "text-align:center");
        AddCell(builder, 1, "排序", b =>
        {
            b.OpenComponent<MudTextField<int>>(0);
            b.AddAttribute(1, "InputType", InputType.Number);
            b.AddAttribute(2, "Style", "text-align:center");
            b.AddAttribute(3, "Value", sortBy);
            b.AddAttribute(4, "ValueChanged", EventCallback.Factory.Create(this, onSortByChanged));
            b.CloseComponent();
        }, "text-align:center");
    }

    /// <summary>
    /// Page-size choices come from GetPageCount and are shared by both tables.
    /// </summary>
    private void AddPager(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudTablePager>(0);
        builder.AddAttribute(1, "PageSizeOptions", _optionsService.GetPageCount());
        builder.CloseComponent();
    }
}
