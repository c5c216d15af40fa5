/*
 * Renders the admin-only editor page for one topic record, picked by a route type number and GUID,
 * as six MudBlazor tabs: basic settings, HTML body, images, keywords, related products and SEO.
 * The whole tree is built by hand with RenderTreeBuilder. BuildRenderTree wraps the tabs in a
 * header and a container, each Render method fills one panel, and small helpers emit repeated
 * pieces such as grid items, fields, buttons and table cells. Field edits write straight into data
 * and other fields through ValueChanged callbacks. Saving, deleting, loading table pages and
 * dialogs are only wired here, to handler methods. Most helpers open their own render region, so
 * the sequence numbers inside them can restart at zero without clashing with the caller's.
 */
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Threading.Tasks;

using BrabeTia.Models.Products;
using BrabeTia.Models.WebSites;
using BrabeTia.Shares.Shared;

using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

using MudBlazor;

namespace BrabeTia.Public.Apps.Webmanagernet.Datas;

/// <summary>
/// Only users in the Admin role reach this page. All five routes require DataType and Id, then add
/// CurrentPage, SoryType and SortLabel in that order, so a later segment can only be given with
/// every earlier one. For example, /topic/data/3/{guid}/2/1 sets CurrentPage 2 and SoryType 1 and
/// leaves SortLabel out. The back button rebuilds the list URL from these same values.
/// </summary>
[Authorize(Roles = "Admin")]
[Layout(typeof(BrabeTia.Shares.Shared.MainLayout))]
[Route("/topic/data/{DataType:int}/{Id:guid}")]
[Route("/topic/data/{DataType:int}/{Id:guid}/{CurrentPage:int}")]
[Route("/topic/data/{DataType:int}/{Id:guid}/{CurrentPage:int}/{SoryType:int}")]
[Route("/topic/data/{DataType:int}/{Id:guid}/{CurrentPage:int}/{SoryType:int}/{SortLabel}")]
public class TopicData : TopicDataBase
{
    /// <summary>
    /// Emits the page header from items, then a full-width container (MaxWidth.False) holding one
    /// paper whose content is the tab strip from RenderTabs. The literal sequence numbers rise in
    /// source order, which lets the renderer match this fixed structure between re-renders.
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
        builder.AddAttribute(6, "ChildContent", (RenderFragment)(container =>
        {
            container.OpenComponent<MudPaper>(7);
            container.AddAttribute(8, "ChildContent", (RenderFragment)RenderTabs);
            container.CloseComponent();
        }));
        builder.CloseComponent();
    }

    /// <summary>
    /// Panels are added in a fixed order, so the index that ActivePanelIndexChanged hands to
    /// TabChange is 0 for basic settings, 1 for the HTML body, 2 for images, 3 for keywords, 4 for
    /// related products and 5 for SEO. Reordering or inserting a panel shifts these indexes. The
    /// three form-style tabs get a save button and a back button. The three list tabs get only a
    /// back button, because their changes go through add buttons and row actions inside the panel.
    /// </summary>
    private void RenderTabs(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudTabs>(9);
        builder.AddAttribute(10, "Outlined", true);
        builder.AddAttribute(11, "Position", Position);
        builder.AddAttribute(12, "Rounded", true);
        builder.AddAttribute(13, "Border", true);
        builder.AddAttribute(14, "ApplyEffectsToContainer", true);
        builder.AddAttribute(15, "Class", "mt-8");
        builder.AddAttribute(16, "PanelClass", "pa-6");
        builder.AddAttribute(17, "MaxHeight", (int?)1080);
        builder.AddAttribute(18, "Style", "height:100% ;");
        builder.AddAttribute(19, "ActivePanelIndexChanged", EventCallback.Factory.Create<int>(this, TabChange));
        builder.AddAttribute(20, "ChildContent", (RenderFragment)(tabs =>
        {
            // The widely spaced sequence numbers only need to increase. AddTabPanel opens a region
            // per panel, so the numbers inside a panel never compete with these.
            AddTabPanel(tabs, 21, "基本設定", RenderBasicSettings, actions =>
            {
                AddSaveButton(actions, 0, "儲存", OnSend);
                AddBackButton(actions, 1);
            });
            AddTabPanel(tabs, 167, "主題內容", RenderHtmlContent, actions =>
            {
                AddSaveButton(actions, 0, "儲存", OnSendContent);
                AddBackButton(actions, 1);
            });
            AddTabPanel(tabs, 202, "文章圖片上傳", RenderImages, actions => AddBackButton(actions, 0));
            AddTabPanel(tabs, 388, "關鍵字", RenderKeywords, actions => AddBackButton(actions, 0));
            AddTabPanel(tabs, 475, "相關商品", RenderRelatedProducts, actions => AddBackButton(actions, 0));
            AddTabPanel(tabs, 595, "SEO設定", RenderSeoSettings, actions =>
            {
                AddSaveButton(actions, 0, "儲存", OnSendSeo);
                AddBackButton(actions, 1);
            });
        }));
        builder.CloseComponent();
    }

    /// <summary>
    /// Lays out the basic-settings form as grid items 12 columns wide, except the two date pickers
    /// at 6 columns each, which puts start and end on one row. Every input writes its value back
    /// into data on change, so the edited values wait in data until the OnSend button runs.
    /// </summary>
    private void RenderBasicSettings(RenderTreeBuilder builder)
    {
        AddForm(builder, 29, grid =>
        {
            AddGridItem(grid, 37, 12, item => AddSwitch(item, 0, "啟用", data.IsActive, value => data.IsActive = value));
            // The title is bound through Text and TextChanged and routed to OnNewsTitleChange, not
            // assigned in a lambda like the other fields. Any change to how a title edit is
            // handled belongs in that method.
            AddGridItem(grid, 48, 12, item =>
            {
                item.OpenComponent<MudTextField<string>>(0);
                item.AddAttribute(1, "Label", "標題");
                item.AddAttribute(2, "Text", data.NewsTitle);
                item.AddAttribute(3, "TextChanged", EventCallback.Factory.Create<string>(this, OnNewsTitleChange));
                item.AddAttribute(4, "Variant", Variant.Outlined);
                item.CloseComponent();
            });
            AddTextFieldItem(grid, 59, "網址用標題(不得有任何符號)", data.UrlTitle, value => data.UrlTitle = value, Variant.Outlined);
            AddTextFieldItem(grid, 70, "標題延伸內容1", data.NewsTitleExt1, value => data.NewsTitleExt1 = value, Variant.Outlined);
            AddTextFieldItem(grid, 81, "標題延伸內容2", data.NewsTitleExt2, value => data.NewsTitleExt2 = value, Variant.Outlined);
            // Passing 5 makes the summary a five-line text area. The other calls leave lines at 0,
            // which omits the Lines attribute.
            AddTextFieldItem(grid, 92, "簡介2", data.ShortContentString, value => data.ShortContentString = value, Variant.Outlined, 5);
            // The category picker is a BootstrapBlazor Cascader placed in plain Bootstrap row and
            // column markup rather than a MudBlazor field. The red asterisk is part of the static
            // label markup.
            AddGridItem(grid, 104, 12, item =>
            {
                item.OpenElement(0, "div");
                item.AddAttribute(1, "class", "row");
                item.AddMarkupContent(2, "<div class=\"col-auto col-form-label\"><p>選擇分類<span style=\"color:red;\">*</span>：</p></div>");
                item.OpenElement(3, "div");
                item.AddAttribute(4, "class", "col-6");
                item.OpenComponent<BootstrapBlazor.Components.Cascader<int>>(5);
                item.AddAttribute(6, "PlaceHolder", "選擇分類*");
                item.AddAttribute(7, "Items", (IEnumerable<BootstrapBlazor.Components.CascaderItem>)NewsTagOptions);
                item.AddAttribute(8, "style", "width:300px");
                item.AddAttribute(9, "Value", data.NewsTagKey);
                item.AddAttribute(10, "ValueChanged", EventCallback.Factory.Create<int>(this, value => data.NewsTagKey = value));
                // ValueExpression hands the Cascader the bound member data.NewsTagKey, which
                // Blazor input components use to identify the field. Value and ValueChanged alone
                // carry only the value.
                item.AddAttribute(11, "ValueExpression", (Expression<Func<int>>)(() => data.NewsTagKey));
                item.CloseComponent();
                item.CloseElement();
                item.CloseElement();
            });
            AddGridItem(grid, 122, 6, item => AddDatePicker(item, 0, "起始時間", data.UploadStart, value => data.UploadStart = value));
            AddGridItem(grid, 132, 6, item => AddDatePicker(item, 0, "結束時間", data.UploadEnd, value => data.UploadEnd = value));
            // This switch is added to the grid directly, without AddGridItem, so it gets no
            // MudItem and no column size of its own.
            AddSwitch(grid, 142, "是否置頂", data.IsTop, value => data.IsTop = value);
        });
    }

    private void RenderHtmlContent(RenderTreeBuilder builder)
    {
        builder.OpenElement(175, "div");
        builder.AddAttribute(176, "class", "d-flex");
        builder.OpenElement(177, "textarea");
        builder.AddAttribute(178, "id", "HtmlContent");
        builder.AddAttribute(179, "name", "HtmlContent");
        builder.AddAttribute(180, "class", "mceEditor");
        builder.AddAttribute(181, "value", BindConverter.FormatValue(data.HtmlContent));
        builder.AddAttribute(182, "onchange", EventCallback.Factory.CreateBinder(this, value => data.HtmlContent = value, data.HtmlContent));
        // This tells the renderer that the onchange handler updates the value attribute. The diff
        // then treats the browser's current value as already applied instead of writing the old
        // value back over the user's text.
        builder.SetUpdatesAttributeName("value");
        builder.CloseElement();
        builder.CloseElement();
    }

    /// <summary>
    /// Builds the images tab: a toolbar row with a two-column image-type select and a two-column
    /// add-photo button, a line break, then the image table. The select holds no state of its own;
    /// it shows ImageType and sends each change through ImageTypeChanged.
    /// </summary>
    private void RenderImages(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudGrid>(210);
        builder.AddAttribute(211, "ChildContent", (RenderFragment)(grid => AddGridItem(grid, 212, 12, item =>
        {
            item.OpenComponent<MudGrid>(0);
            item.AddAttribute(1, "ChildContent", (RenderFragment)(toolbar =>
            {
                toolbar.OpenComponent<MudItem>(0);
                toolbar.AddAttribute(1, "xs", 2);
                toolbar.AddAttribute(2, "ChildContent", (RenderFragment)(cell =>
                {
                    cell.OpenComponent<MudSelect<int>>(0);
                    cell.AddAttribute(1, "Label", "圖片類型");
                    cell.AddAttribute(2, "Value", ImageType);
                    cell.AddAttribute(3, "ValueChanged", EventCallback.Factory.Create<int>(this, (int value) => ImageTypeChanged(value)));
                    cell.AddAttribute(4, "ChildContent", (RenderFragment)(options =>
                    {
                        // Option values are 0 for list image, 1 for display image and 2 for other,
                        // and these integers are what ImageTypeChanged receives.
                        AddSelectItem(options, 0, 0, "列表圖片");
                        AddSelectItem(options, 1, 1, "展示圖");
                        AddSelectItem(options, 2, 2, "其他");
                    }));
                    cell.CloseComponent();
                }));
                toolbar.CloseComponent();
                toolbar.OpenComponent<MudItem>(3);
                toolbar.AddAttribute(4, "xs", 2);
                toolbar.AddAttribute(5, "ChildContent", (RenderFragment)(cell =>
                {
                    cell.OpenComponent<MudButton>(0);
                    cell.AddAttribute(1, "Variant", Variant.Filled);
                    cell.AddAttribute(2, "Color", Color.Primary);
                    cell.AddAttribute(3, "StartIcon", Icons.Material.Filled.AddAPhoto);
                    // The add button only calls OpenImageDiag.
                    cell.AddAttribute(4, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OpenImageDiag));
                    cell.AddAttribute(5, "ChildContent", (RenderFragment)(text => text.AddMarkupContent(0, "加入圖片")));
                    cell.CloseComponent();
                }));
                toolbar.CloseComponent();
            }));
            item.CloseComponent();
            item.AddMarkupContent(2, "<br>");
            AddImageTable(item, 3);
        })));
        builder.CloseComponent();
    }

    /// <summary>
    /// Builds the server-paged image table. MudTable calls ServerData whenever it needs rows and
    /// passes a TableState with the page and sort details; the lambda forwards only that state to
    /// ServerReload. Selecting a row stores it in selectedData2. Committing an inline edit calls
    /// SaveOne2, by which time the editing template has already written the new sort order, main
    /// flag, title and alt into that same NewsImage object.
    /// </summary>
    private void AddImageTable(RenderTreeBuilder builder, int sequence)
    {
        builder.OpenRegion(sequence);
        builder.OpenComponent<MudTable<NewsImage>>(0);
        builder.AddAttribute(1, "ServerData", new Func<TableState, CancellationToken, Task<TableData<NewsImage>>>((state, token) => ServerReload(state)));
        builder.AddAttribute(2, "Dense", false);
        builder.AddAttribute(3, "Hover", true);
        builder.AddAttribute(4, "Height", "400px");
        builder.AddAttribute(5, "OnCommitEditClick", EventCallback.Factory.Create<MouseEventArgs>(this, SaveOne2));
        builder.AddAttribute(6, "SelectedItem", selectedData2);
        builder.AddAttribute(7, "SelectedItemChanged", EventCallback.Factory.Create<NewsImage>(this, value => selectedData2 = value));
        // There are six columns. The thumbnail gets 20% and the four data columns 15% each,
        // leaving the action column the remaining 20% (100 − 20 − 4 × 15).
        builder.AddAttribute(8, "ColGroup", (RenderFragment)(cols => cols.AddMarkupContent(0,
            "<col style=\"width: 20%\"><col style=\"width: 15%\"><col style=\"width: 15%\"><col style=\"width: 15%\"><col style=\"width: 15%\"><col>")));
        builder.AddAttribute(9, "HeaderContent", (RenderFragment)(header => AddHeaders(header, "縮圖", "排序", "主要", "Title", "Alt", "動作")));
        // Each row's delete lambda captures its own image, so the button calls Delete2 for the row
        // it sits in.
        builder.AddAttribute(10, "RowTemplate", (RenderFragment<NewsImage>)(image => row =>
        {
            AddCell(row, 0, "縮圖", null, cell => AddThumbnail(cell, image));
            AddCell(row, 1, "排序", null, cell => cell.AddContent(0, image.SortBy));
            AddCell(row, 2, "主要", null, cell => cell.AddContent(0, image.IsMain ? "是" : "否"));
            AddCell(row, 3, "Title", null, cell => cell.AddContent(0, image.Title));
            AddCell(row, 4, "Alt", null, cell => cell.AddContent(0, image.Alt));
            AddDeleteCell(row, 5, () => Delete2(image));
        }));
        // The editing row has five cells and no delete cell.
        builder.AddAttribute(11, "RowEditingTemplate", (RenderFragment<NewsImage>)(image => row =>
        {
            AddCell(row, 0, "縮圖", "text-align:center", cell => AddThumbnail(cell, image));
            // Sort order is edited as a number field and the main flag as an unlabelled switch,
            // because a null label skips the Label attribute. Title and Alt use text fields.
            AddCell(row, 1, "排序", "text-align:center", cell => AddCenteredTextField(cell, InputType.Number, image.SortBy, value => image.SortBy = value));
            AddCell(row, 2, "主要", "text-align:center", cell => AddSwitch(cell, 0, null, image.IsMain, value => image.IsMain = value));
            AddCell(row, 3, "Title", "text-align:center", cell => AddCenteredTextField(cell, InputType.Text, image.Title, value => image.Title = value));
            AddCell(row, 4, "Alt", "text-align:center", cell => AddCenteredTextField(cell, InputType.Text, image.Alt, value => image.Alt = value));
        }));
        builder.AddAttribute(12, "PagerContent", (RenderFragment)AddPager);
        // Keeps the rendered table in table2 so other members can reach this table instance.
        builder.AddComponentReferenceCapture(13, component => table2 = (MudTable<NewsImage>)component);
        builder.CloseComponent();
        builder.CloseRegion();
    }

    /// <summary>
    /// Builds the keyword tab: a two-column autocomplete and a ten-column add button share one
    /// 12-column row, and the keyword table sits on the next full row. The autocomplete asks
    /// Search1 for suggestions on each query and keeps the chosen or typed value in value1, which
    /// the AddKeyWord button works from.
    /// </summary>
    private void RenderKeywords(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudGrid>(396);
        builder.AddAttribute(397, "ChildContent", (RenderFragment)(grid =>
        {
            AddGridItem(grid, 398, 2, item =>
            {
                item.OpenComponent<MudAutocomplete<string>>(0);
                item.AddAttribute(1, "Label", "關鍵字");
                item.AddAttribute(2, "SearchFunc", new Func<string, CancellationToken, Task<IEnumerable<string>>>((value, token) => Search1(value)));
                // These three flags set how the autocomplete treats free text: whether clearing
                // the text clears the value, whether the text snaps to the selected value, and
                // whether typed text becomes the value without a matching suggestion.
                item.AddAttribute(3, "ResetValueOnEmptyText", resetValueOnEmptyText);
                item.AddAttribute(4, "CoerceText", coerceText);
                item.AddAttribute(5, "CoerceValue", coerceValue);
                item.AddAttribute(6, "Value", value1);
                item.AddAttribute(7, "ValueChanged", EventCallback.Factory.Create<string>(this, value => value1 = value));
                item.CloseComponent();
            });
            AddGridItem(grid, 412, 10, item => AddSaveButton(item, 0, "加入", AddKeyWord));
            AddGridItem(grid, 425, 12, item => AddKeywordTable(item, 0));
        }));
        builder.CloseComponent();
    }

    /// <summary>
    /// Server-paged keyword table whose rows come from ServerReload2. It is read-only apart from
    /// the per-row delete, which calls Delete3 with that row's tag. The keyword column gets 80% of
    /// the width and the action column the rest, and the table instance is stored in table3.
    /// </summary>
    private void AddKeywordTable(RenderTreeBuilder builder, int sequence)
    {
        builder.OpenRegion(sequence);
        builder.OpenComponent<MudTable<NewsDataTag>>(0);
        builder.AddAttribute(1, "ServerData", new Func<TableState, CancellationToken, Task<TableData<NewsDataTag>>>((state, token) => ServerReload2(state)));
        builder.AddAttribute(2, "Dense", false);
        builder.AddAttribute(3, "Hover", true);
        builder.AddAttribute(4, "Height", "400px");
        builder.AddAttribute(5, "ColGroup", (RenderFragment)(cols => cols.AddMarkupContent(0, "<col style=\"width: 80%\"><col>")));
        builder.AddAttribute(6, "HeaderContent", (RenderFragment)(header => AddHeaders(header, "關鍵字", "動作")));
        builder.AddAttribute(7, "RowTemplate", (RenderFragment<NewsDataTag>)(tag => row =>
        {
            AddCell(row, 0, "關鍵字", null, cell => cell.AddContent(0, tag.NewsDataTagName));
            AddDeleteCell(row, 1, () => Delete3(tag));
        }));
        builder.AddAttribute(8, "PagerContent", (RenderFragment)AddPager);
        builder.AddComponentReferenceCapture(9, component => table3 = (MudTable<NewsDataTag>)component);
        builder.CloseComponent();
        builder.CloseRegion();
    }

    /// <summary>
    /// Builds the related-products tab: a four-column multi-select of product classes, an
    /// eight-column add button, and the related table below them. The chosen class ids go into
    /// RelatedClass, and GetMultiSelectionText builds the text the closed select shows for the
    /// chosen labels.
    /// </summary>
    private void RenderRelatedProducts(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudGrid>(483);
        builder.AddAttribute(484, "ChildContent", (RenderFragment)(grid =>
        {
            AddGridItem(grid, 485, 4, item =>
            {
                item.OpenComponent<MudSelect<Guid>>(0);
                item.AddAttribute(1, "MultiSelectionTextFunc", new Func<List<string>, string>(GetMultiSelectionText));
                item.AddAttribute(2, "Label", "產品類別");
                item.AddAttribute(3, "MultiSelection", true);
                item.AddAttribute(4, "SelectedValues", RelatedClass);
                item.AddAttribute(5, "SelectedValuesChanged", EventCallback.Factory.Create<IEnumerable<Guid>>(this, values => RelatedClass = values));
                item.AddAttribute(6, "ChildContent", (RenderFragment)(options =>
                {
                    // Adds one option per entry in productClass, valued by ProductClassId and
                    // labelled by name. AddSelectItem opens a region on each call, so every option
                    // can use sequence 0 inside the loop.
                    foreach (ProductClass productClassItem in productClass)
                    {
                        AddSelectItem(options, 0, productClassItem.ProductClassId, productClassItem.ProductClassName);
                    }
                }));
                item.CloseComponent();
            });
            AddGridItem(grid, 502, 8, item => AddSaveButton(item, 0, "加入", AddRelated));
            AddGridItem(grid, 515, 12, item => AddRelatedTable(item, 0));
        }));
        builder.CloseComponent();
    }

    /// <summary>
    /// Server-paged table of related products, loaded through NewsRelatedReload. Unlike the other
    /// two tables, it takes its page size from the settings service and lets the user cancel an
    /// edit. Only the sort order can be edited, and SaveRelated runs on commit after the edit field
    /// has already written into the NewsRelated row.
    /// </summary>
    private void AddRelatedTable(RenderTreeBuilder builder, int sequence)
    {
        builder.OpenRegion(sequence);
        builder.OpenComponent<MudTable<NewsRelated>>(0);
        builder.AddAttribute(1, "ServerData", new Func<TableState, CancellationToken, Task<TableData<NewsRelated>>>((state, token) => NewsRelatedReload(state)));
        builder.AddAttribute(2, "Dense", false);
        builder.AddAttribute(3, "Hover", true);
        builder.AddAttribute(4, "Height", "400px");
        builder.AddAttribute(5, "RowsPerPage", _settingService.GetSetting().RowsPerPage);
        builder.AddAttribute(6, "OnCommitEditClick", EventCallback.Factory.Create<MouseEventArgs>(this, SaveRelated));
        builder.AddAttribute(7, "CanCancelEdit", true);
        builder.AddAttribute(8, "SelectedItem", selectedRelated);
        builder.AddAttribute(9, "SelectedItemChanged", EventCallback.Factory.Create<NewsRelated>(this, value => selectedRelated = value));
        // The product name gets 80% of the width, and the sort and action columns share the
        // remaining 20%.
        builder.AddAttribute(10, "ColGroup", (RenderFragment)(cols => cols.AddMarkupContent(0, "<col style=\"width: 80%\"><col><col>")));
        builder.AddAttribute(11, "HeaderContent", (RenderFragment)(header => AddHeaders(header, "產品名稱", "排序", "動作")));
        builder.AddAttribute(12, "RowTemplate", (RenderFragment<NewsRelated>)(related => row =>
        {
            AddCell(row, 0, "產品名稱", null, cell => cell.AddContent(0, related.RelationName));
            AddCell(row, 1, "排序", null, cell => cell.AddContent(0, related.SortBy));
            AddDeleteCell(row, 2, () => DeleteRelated(related));
        }));
        builder.AddAttribute(13, "RowEditingTemplate", (RenderFragment<NewsRelated>)(related => row =>
        {
            AddCell(row, 0, "產品名稱", null, cell => cell.AddContent(0, related.RelationName));
            AddCell(row, 1, "排序", null, cell =>
            {
                // The sort order is an int field with a text input type. Immediate pushes each
                // keystroke into related.SortBy instead of waiting for blur, so a commit sees the
                // latest digits.
                cell.OpenComponent<MudTextField<int>>(0);
                cell.AddAttribute(1, "Variant", Variant.Text);
                cell.AddAttribute(2, "Style", "text-align:center");
                cell.AddAttribute(3, "InputType", InputType.Text);
                cell.AddAttribute(4, "Immediate", true);
                cell.AddAttribute(5, "Value", related.SortBy);
                cell.AddAttribute(6, "ValueChanged", EventCallback.Factory.Create<int>(this, value => related.SortBy = value));
                cell.CloseComponent();
            });
        }));
        builder.AddAttribute(14, "PagerContent", (RenderFragment)AddPager);
        // NewsRelatedTable keeps this table instance for other members.
        builder.AddComponentReferenceCapture(15, component => NewsRelatedTable = (MudTable<NewsRelated>)component);
        builder.CloseComponent();
        builder.CloseRegion();
    }

    /// <summary>
    /// Builds the SEO tab as a second form with eight full-width text fields bound to the meta and
    /// social fields of data. No variant is passed, so they use the component default. The length
    /// hints in the labels are text only; nothing here limits the input.
    /// </summary>
    private void RenderSeoSettings(RenderTreeBuilder builder)
    {
        AddForm(builder, 603, grid =>
        {
            AddTextFieldItem(grid, 611, "SEO標題(建議27個中文字 或是 54個英文字)", data.NewsMetaTitle, value => data.NewsMetaTitle = value);
            AddTextFieldItem(grid, 621, "SEO關鍵字", data.NewsMetaKeyWord, value => data.NewsMetaKeyWord = value);
            AddTextFieldItem(grid, 631, "SEO描述(建議75個中文字 或是 150個英文字)", data.NewsMetaDesc, value => data.NewsMetaDesc = value);
            AddTextFieldItem(grid, 641, "社群標題(建議27個中文字 或是 54個英文字)", data.NewsMetaOGTitle, value => data.NewsMetaOGTitle = value);
            AddTextFieldItem(grid, 651, "社群圖樣", data.NewsMetaOGimage, value => data.NewsMetaOGimage = value);
            AddTextFieldItem(grid, 661, "社群描述(建議75個中文字 或是 150個英文字)", data.NewsMetaOGDesc, value => data.NewsMetaOGDesc = value);
            AddTextFieldItem(grid, 671, "FB類型", data.NewsMetaOGType, value => data.NewsMetaOGType = value);
            AddTextFieldItem(grid, 681, "FB網址", data.NewsMetaOGUrl, value => data.NewsMetaOGUrl = value);
        });
    }

    /// <summary>
    /// Wraps one tab as a panel holding a full-width card, with content in the card body and
    /// actions in the card footer. The region keeps the inner numbering local, so every panel
    /// reuses the same small numbers without clashing with its siblings.
    /// </summary>
    private static void AddTabPanel(RenderTreeBuilder builder, int sequence, string title, RenderFragment content, RenderFragment actions)
    {
        builder.OpenRegion(sequence);
        builder.OpenComponent<MudTabPanel>(0);
        builder.AddAttribute(1, "Text", title);
        builder.AddAttribute(2, "ChildContent", (RenderFragment)(panel =>
        {
            panel.OpenComponent<MudCard>(0);
            panel.AddAttribute(1, "Style", "width:100%");
            panel.AddAttribute(2, "ChildContent", (RenderFragment)(card =>
            {
                card.OpenComponent<MudCardContent>(0);
                card.AddAttribute(1, "ChildContent", content);
                card.CloseComponent();
                card.OpenComponent<MudCardActions>(2);
                card.AddAttribute(3, "ChildContent", actions);
                card.CloseComponent();
            }));
            panel.CloseComponent();
        }));
        builder.CloseComponent();
        builder.CloseRegion();
    }

    /// <summary>
    /// Wraps grid content in a MudForm whose validity and error list are two-way bound to the
    /// shared success and errors fields. The basic-settings and SEO tabs both use this helper, and
    /// both captures write to the same form field, so form refers to whichever of the two rendered
    /// last.
    /// </summary>
    private void AddForm(RenderTreeBuilder builder, int sequence, RenderFragment gridContent)
    {
        builder.OpenRegion(sequence);
        builder.OpenComponent<MudForm>(0);
        builder.AddAttribute(1, "IsValid", success);
        builder.AddAttribute(2, "IsValidChanged", EventCallback.Factory.Create<bool>(this, value => success = value));
        builder.AddAttribute(3, "Errors", errors);
        builder.AddAttribute(4, "ErrorsChanged", EventCallback.Factory.Create<string[]>(this, value => errors = value));
        builder.AddAttribute(5, "ChildContent", (RenderFragment)(formContent =>
        {
            formContent.OpenComponent<MudGrid>(0);
            formContent.AddAttribute(1, "ChildContent", gridContent);
            formContent.CloseComponent();
        }));
        builder.AddComponentReferenceCapture(6, component => form = (MudForm)component);
        builder.CloseComponent();
        builder.CloseRegion();
    }

    /// <summary>
    /// Puts content in a MudItem with the same width out of 12 at the xs, sm and xl breakpoints.
    /// For example, size 6 gives half the row, so two such items sit side by side.
    /// </summary>
    private static void AddGridItem(RenderTreeBuilder builder, int sequence, int size, RenderFragment content)
    {
        builder.OpenRegion(sequence);
        builder.OpenComponent<MudItem>(0);
        builder.AddAttribute(1, "xs", size);
        builder.AddAttribute(2, "sm", size);
        builder.AddAttribute(3, "xl", size);
        builder.AddAttribute(4, "ChildContent", content);
        builder.CloseComponent();
        builder.CloseRegion();
    }

    /// <summary>
    /// Full-width text field in its own grid item. Optional attributes are added only when given: a
    /// null variant leaves the component default, and lines of 0 or less keeps the field
    /// single-line. Sequence numbers 2 and 3 are then just skipped, which is allowed because the
    /// numbers still increase.
    /// </summary>
    private void AddTextFieldItem(RenderTreeBuilder builder, int sequence, string label, string value, Action<string> setValue, Variant? variant = null, int lines = 0)
    {
        AddGridItem(builder, sequence, 12, field =>
        {
            field.OpenComponent<MudTextField<string>>(0);
            field.AddAttribute(1, "Label", label);
            if (variant.HasValue)
            {
                field.AddAttribute(2, "Variant", variant.Value);
            }
            if (lines > 0)
            {
                field.AddAttribute(3, "Lines", lines);
            }
            field.AddAttribute(4, "Value", value);
            field.AddAttribute(5, "ValueChanged", EventCallback.Factory.Create<string>(this, setValue));
            field.CloseComponent();
        });
    }

    /// <summary>
    /// A null label omits the Label attribute, which lets the image editing row show a bare switch.
    /// </summary>
    private void AddSwitch(RenderTreeBuilder builder, int sequence, string label, bool value, Action<bool> setValue)
    {
        builder.OpenRegion(sequence);
        builder.OpenComponent<MudSwitch<bool>>(0);
        if (label != null)
        {
            builder.AddAttribute(1, "Label", label);
        }
        builder.AddAttribute(2, "Color", Color.Primary);
        builder.AddAttribute(3, "Value", value);
        builder.AddAttribute(4, "ValueChanged", EventCallback.Factory.Create<bool>(this, setValue));
        builder.CloseComponent();
        builder.CloseRegion();
    }

    /// <summary>
    /// Binds through Date and DateChanged with DateTime?, so the setter can receive null as well as
    /// a date.
    /// </summary>
    private void AddDatePicker(RenderTreeBuilder builder, int sequence, string label, DateTime? value, Action<DateTime?> setValue)
    {
        builder.OpenRegion(sequence);
        builder.OpenComponent<MudDatePicker>(0);
        builder.AddAttribute(1, "Label", label);
        builder.AddAttribute(2, "Date", value);
        builder.AddAttribute(3, "DateChanged", EventCallback.Factory.Create<DateTime?>(this, setValue));
        builder.CloseComponent();
        builder.CloseRegion();
    }

    /// <summary>
    /// Generic, so one helper serves the int image-type options and the Guid product-class options.
    /// </summary>
    private static void AddSelectItem<T>(RenderTreeBuilder builder, int sequence, T value, string text)
    {
        builder.OpenRegion(sequence);
        builder.OpenComponent<MudSelectItem<T>>(0);
        builder.AddAttribute(1, "Value", value);
        builder.AddAttribute(2, "ChildContent", (RenderFragment)(option => option.AddContent(0, text)));
        builder.CloseComponent();
        builder.CloseRegion();
    }

    /// <summary>
    /// Opens no region, because each caller uses it as the only content of a cell fragment, and a
    /// fragment has its own sequence scope.
    /// </summary>
    private void AddCenteredTextField<T>(RenderTreeBuilder builder, InputType inputType, T value, Action<T> setValue)
    {
        builder.OpenComponent<MudTextField<T>>(0);
        builder.AddAttribute(1, "InputType", inputType);
        builder.AddAttribute(2, "Style", "text-align:center");
        builder.AddAttribute(3, "Value", value);
        builder.AddAttribute(4, "ValueChanged", EventCallback.Factory.Create<T>(this, setValue));
        builder.CloseComponent();
    }

    /// <summary>
    /// Filled button with a save icon whose click awaits onClick. The text is inserted with
    /// AddMarkupContent, so it is rendered as markup rather than encoded text.
    /// </summary>
    private void AddSaveButton(RenderTreeBuilder builder, int sequence, string text, Func<Task> onClick)
    {
        builder.OpenRegion(sequence);
        builder.OpenComponent<MudButton>(0);
        builder.AddAttribute(1, "Variant", Variant.Filled);
        builder.AddAttribute(2, "StartIcon", Icons.Material.Filled.Save);
        builder.AddAttribute(3, "IconColor", Color.Secondary);
        builder.AddAttribute(4, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, onClick));
        builder.AddAttribute(5, "ChildContent", (RenderFragment)(label => label.AddMarkupContent(0, text)));
        builder.CloseComponent();
        builder.CloseRegion();
    }

    /// <summary>
    /// Goes back to the topic list by rebuilding its URL from the route values. For example,
    /// DataType 3, CurrentPage 2, SoryType 1 and SortLabel Title give /topic/3/2/1/Title, so the
    /// list receives the page and sort values this page was opened with.
    /// </summary>
    private void AddBackButton(RenderTreeBuilder builder, int sequence)
    {
        builder.OpenRegion(sequence);
        builder.OpenComponent<MudButton>(0);
        builder.AddAttribute(1, "Variant", Variant.Filled);
        builder.AddAttribute(2, "Color", Color.Secondary);
        builder.AddAttribute(3, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this,
            () => _navigation.NavigateTo($"/topic/{DataType}/{CurrentPage}/{SoryType}/{SortLabel}")));
        builder.AddAttribute(4, "Class", "mx-2");
        builder.AddAttribute(5, "ChildContent", (RenderFragment)(label => label.AddMarkupContent(0, "返回")));
        builder.CloseComponent();
        builder.CloseRegion();
    }

    /// <summary>
    /// Adds one MudTh per title, in the given order, and that order must match the cell order in
    /// the row templates. A constant sequence inside the loop is the usual Blazor pattern for
    /// repeated content.
    /// </summary>
    private static void AddHeaders(RenderTreeBuilder builder, params string[] titles)
    {
        foreach (string title in titles)
        {
            builder.OpenComponent<MudTh>(0);
            builder.AddAttribute(1, "ChildContent", (RenderFragment)(header => header.AddContent(0, title)));
            builder.CloseComponent();
        }
    }

    /// <summary>
    /// DataLabel gives the cell its caption when MudTable stacks rows on narrow screens. Style is
    /// set only when it is not null, which the editing templates use to center their inputs.
    /// </summary>
    private static void AddCell(RenderTreeBuilder builder, int sequence, string label, string style, RenderFragment content)
    {
        builder.OpenRegion(sequence);
        builder.OpenComponent<MudTd>(0);
        builder.AddAttribute(1, "DataLabel", label);
        if (style != null)
        {
            builder.AddAttribute(2, "Style", style);
        }
        builder.AddAttribute(3, "ChildContent", content);
        builder.CloseComponent();
        builder.CloseRegion();
    }

    /// <summary>
    /// Builds the image address from path, file name, "_1." and extension. For example, /img/, abc
    /// and jpg give /img/abc_1.jpg, shown at a fixed 100 by 100 size.
    /// </summary>
    private static void AddThumbnail(RenderTreeBuilder builder, NewsImage image)
    {
        builder.OpenElement(0, "img");
        builder.AddAttribute(1, "src", image.PureLoadPath + image.PureFileName + "_1." + image.Extenstion);
        builder.AddAttribute(2, "width", "100");
        builder.AddAttribute(3, "height", "100");
        builder.CloseElement();
    }

    /// <summary>
    /// Action cell with a delete icon inside a tooltip. onDelete is the per-row closure built in
    /// the row template, so the click reaches that row's delete handler.
    /// </summary>
    private void AddDeleteCell(RenderTreeBuilder builder, int sequence, Action onDelete)
    {
        AddCell(builder, sequence, "操作", null, cell =>
        {
            cell.OpenComponent<MudTooltip>(0);
            cell.AddAttribute(1, "Text", "Delete");
            cell.AddAttribute(2, "ChildContent", (RenderFragment)(tooltip =>
            {
                tooltip.OpenComponent<MudIconButton>(0);
                tooltip.AddAttribute(1, "Icon", Icons.Material.Filled.Delete);
                tooltip.AddAttribute(2, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, onDelete));
                tooltip.CloseComponent();
            }));
            cell.CloseComponent();
        });
    }

    /// <summary>
    /// All three tables share this pager, and it reads its page-size choices from
    /// _optionsService.GetPageCount() each time it renders.
    /// </summary>
    private void AddPager(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudTablePager>(0);
        builder.AddAttribute(1, "PageSizeOptions", _optionsService.GetPageCount());
        builder.CloseComponent();
    }
}
