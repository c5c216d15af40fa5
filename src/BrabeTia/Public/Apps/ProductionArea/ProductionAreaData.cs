/*
 * Builds the edit page for one production area as six MudBlazor tabs, writing the render tree by
 * hand through RenderTreeBuilder instead of markup. Inputs bind two-way to fields such as data,
 * HtmlContent, value1, selectedData2 and selectedData3, and buttons and table events hand control
 * to handlers like SaveBasic, OnSave1, SaveOne2, SaveProduct, AddProduct and AddKeyWord. The three
 * tables fetch their own rows through ServerReload, ServerReload3 and ServerReload5. The tables,
 * the form, the first panel and the tab strip are captured into fields after rendering so the
 * handlers can reach them. Every Back button navigates to a production area list route built from
 * the paging and sort fields.
 */
using BrabeTia.Models;
using BrabeTia.Models.ProductionArea;
using BrabeTia.Public.Apps.ProductionArea.Tabs;
using BrabeTia.Shares.Shared;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using MudBlazor;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq.Expressions;
using System.Threading.Tasks;
using static MudBlazor.CategoryTypes;
using static MudBlazor.Colors;

namespace BrabeTia.Public.Apps.ProductionArea
{
    public partial class ProductionAreaData : BaseComponent
    {
        /// <summary>
        /// Blazor calls this on each render and rebuilds the whole tree from the current field
        /// values, then diffs it against the previous output. The integer passed to each Open and
        /// Add call is a sequence number. It must stay a fixed literal so the diff can pair frames
        /// across renders. Here each literal from 0 to 478 appears once across all the nested
        /// fragments. A new element needs an unused number; the existing ones should not be
        /// renumbered.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // PageHeader takes the items field as its items parameter, and it is read at render
            // time. Whatever items holds when this method runs is what the header receives.
            builder.OpenComponent<PageHeader>(0);
            builder.AddAttribute(1, "items", items);
            builder.CloseComponent();
            // The newline strings passed to AddMarkupContent here and below only add whitespace
            // text nodes between sibling elements. They affect spacing in the DOM, not behavior.
            builder.AddMarkupContent(2, "\n");
            builder.OpenComponent<MudContainer>(3);
            // MaxWidth.False lets the container span the full available width rather than capping
            // it at a breakpoint. The mt-4 class spaces it below the header.
            builder.AddAttribute(4, "MaxWidth", MaxWidth.False);
            builder.AddAttribute(5, "Class", "mt-4");
            // Each ChildContent lambda gets its own builder (b2 through b11 as the nesting
            // deepens) and runs when the child component renders its content, not while this
            // method runs. Fields read inside a fragment are therefore read at the child's render
            // time.
            builder.AddAttribute(6, "ChildContent", (RenderFragment)(b2 =>
            {
                b2.OpenComponent<MudTabs>(7);
                // TabChange receives the zero-based index of the newly active panel. Panels are
                // added in this order: basic data 0, introduction 1, photo album 2, related
                // products 3, related articles 4, keywords 5. Inserting or reordering a
                // MudTabPanel shifts the indexes TabChange sees; for example, moving keywords
                // ahead of related articles turns 5 into 4.
                b2.AddAttribute(8, "ActivePanelIndexChanged", EventCallback.Factory.Create<int>(this, TabChange));
                b2.AddAttribute(9, "ChildContent", (RenderFragment)(b3 =>
                {
                    // Basic data
                    b3.OpenComponent<MudTabPanel>(10);
                    b3.AddAttribute(11, "Text", "基本資料");
                    b3.AddAttribute(12, "ChildContent", (RenderFragment)(b4 =>
                    {
                        b4.OpenComponent<MudCard>(13);
                        b4.AddAttribute(14, "ChildContent", (RenderFragment)(b5 =>
                        {
                            b5.OpenComponent<MudCardContent>(15);
                            b5.AddAttribute(16, "ChildContent", (RenderFragment)(b6 =>
                            {
                                b6.OpenElement(17, "div");
                                b6.AddAttribute(18, "class", "row");
                                b6.OpenElement(19, "div");
                                b6.AddAttribute(20, "class", "col-12");
                                // Only the five basic-data inputs sit inside this MudForm, so
                                // success and errors reflect those fields alone. The other tabs'
                                // inputs and tables are outside any form.
                                b6.OpenComponent<MudForm>(21);
                                b6.AddAttribute(22, "Style", "width:100%");
                                // IsValid with IsValidChanged, and Errors with ErrorsChanged, form
                                // two-way bindings. MudForm reports its state through the
                                // callbacks, the lambdas store it in success and errors, and the
                                // next render passes the same values back, so the form and the
                                // fields agree.
                                b6.AddAttribute(23, "IsValid", success);
                                b6.AddAttribute(24, "IsValidChanged", EventCallback.Factory.Create<bool>(this, value => success = value));
                                b6.AddAttribute(25, "Errors", errors);
                                b6.AddAttribute(26, "ErrorsChanged", EventCallback.Factory.Create<string[]>(this, value => errors = value));
                                b6.AddAttribute(27, "ChildContent", (RenderFragment)(b7 =>
                                {
                                    // Each basic field pairs Value with a ValueChanged lambda that
                                    // writes straight into a property of data. Edits land on data
                                    // as soon as the field reports a change, whether or not Save
                                    // is clicked afterwards.
                                    b7.OpenComponent<MudTextField<string>>(28);
                                    b7.AddAttribute(29, "Label", "產區名稱");
                                    b7.AddAttribute(30, "Variant", Variant.Outlined);
                                    b7.AddAttribute(31, "Value", data.ProductionAreaName);
                                    b7.AddAttribute(32, "ValueChanged", EventCallback.Factory.Create<string>(this, value => data.ProductionAreaName = value));
                                    b7.CloseComponent();
                                    b7.AddMarkupContent(33, "\n                                ");
                                    // The int type argument makes the field convert the typed text
                                    // to a number before ValueChanged hands it to data.SortBy. The
                                    // same pattern is used for the sort fields inside the table
                                    // editing rows.
                                    b7.OpenComponent<MudTextField<int>>(34);
                                    b7.AddAttribute(35, "Label", "排序");
                                    b7.AddAttribute(36, "Variant", Variant.Outlined);
                                    b7.AddAttribute(37, "Value", data.SortBy);
                                    b7.AddAttribute(38, "ValueChanged", EventCallback.Factory.Create<int>(this, value => data.SortBy = value));
                                    b7.CloseComponent();
                                    b7.AddMarkupContent(39, "\n                                ");
                                    // The class select lists a fixed placeholder followed by one
                                    // option per production area class, and its chosen key is
                                    // written to data.ProductionAreaClassKey.
                                    b7.OpenComponent<MudSelect<int>>(40);
                                    b7.AddAttribute(41, "Label", "產區分類");
                                    b7.AddAttribute(42, "value", data.ProductionAreaClassKey);
                                    b7.AddAttribute(43, "valueChanged", EventCallback.Factory.Create<int>(this, value => data.ProductionAreaClassKey = value));
                                    b7.AddAttribute(44, "ChildContent", (RenderFragment)(b8 =>
                                    {
                                        b8.OpenComponent<MudSelectItem<int>>(45);
                                        // Value 0 is the placeholder option and is rendered before
                                        // the real classes. A ProductionAreaClassKey still at 0
                                        // therefore shows this entry, meaning no class has been
                                        // picked.
                                        b8.AddAttribute(46, "Value", 0);
                                        b8.AddAttribute(47, "ChildContent", (RenderFragment)(b9 => b9.AddMarkupContent(48, "請選擇")));
                                        b8.CloseComponent();
                                        // The class list is fetched from _optionsService inside
                                        // the fragment, so the call runs every time this panel
                                        // renders. It passes a null Guid and the current culture's
                                        // LCID, so a different culture between renders changes
                                        // that argument. Sequence numbers 49 to 52 repeat for each
                                        // item. Blazor allows this inside loops and matches the
                                        // repeated frames by position.
                                        foreach (var item in _optionsService.GetProductionAreaClasses((Guid?)null, CultureInfo.CurrentCulture.LCID))
                                        {
                                            b8.OpenComponent<MudSelectItem<int>>(49);
                                            b8.AddAttribute(50, "Value", item.ProductionAreaClassKey);
                                            // The lambda captures the loop variable item. C# gives
                                            // each foreach iteration its own variable, so every
                                            // option renders its own class name even though the
                                            // fragment runs after the loop has moved on.
                                            b8.AddAttribute(51, "ChildContent", (RenderFragment)(b9 => b9.AddContent(52, item.ProductionAreaClassName)));
                                            b8.CloseComponent();
                                        }
                                    }));
                                    b7.CloseComponent();
                                    b7.AddMarkupContent(53, "\n                                ");
                                    b7.OpenComponent<MudTextField<string>>(54);
                                    b7.AddAttribute(55, "Label", "地點描述");
                                    b7.AddAttribute(56, "Variant", Variant.Outlined);
                                    b7.AddAttribute(57, "Value", data.ProductionAreaLocationDescription);
                                    b7.AddAttribute(58, "ValueChanged", EventCallback.Factory.Create<string>(this, value => data.ProductionAreaLocationDescription = value));
                                    b7.CloseComponent();
                                    b7.AddMarkupContent(59, "\n                                ");
                                    b7.OpenComponent<MudTextField<string>>(60);
                                    b7.AddAttribute(61, "Label", "產區簡介");
                                    b7.AddAttribute(62, "Variant", Variant.Outlined);
                                    b7.AddAttribute(63, "Value", data.ProductionAreaDescription);
                                    b7.AddAttribute(64, "ValueChanged", EventCallback.Factory.Create<string>(this, value => data.ProductionAreaDescription = value));
                                    b7.CloseComponent();
                                }));
                                // A reference capture must be added after the component's
                                // attributes and before CloseComponent. The renderer assigns form
                                // only once the MudForm instance exists, so form is null until the
                                // first render completes, and code must not rely on it earlier.
                                b6.AddComponentReferenceCapture(65, r => form = (MudForm)r);
                                b6.CloseComponent();
                                b6.CloseElement();
                                b6.CloseElement();
                                b6.AddMarkupContent(66, "\n                    ");
                                b6.OpenElement(67, "div");
                                b6.AddAttribute(68, "class", "row");
                                b6.OpenElement(69, "div");
                                b6.AddAttribute(70, "class", "col-12 pa-4 justify-center my-4 mud-text-align-center");
                                b6.OpenComponent<MudButton>(71);
                                b6.AddAttribute(72, "Variant", Variant.Filled);
                                b6.AddAttribute(73, "Color", Color.Primary);
                                // The Save button hands the click to SaveBasic. By then the basic
                                // values are already on data through the bindings above, and the
                                // form's latest validity is held in success.
                                b6.AddAttribute(74, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, SaveBasic));
                                b6.AddAttribute(75, "ChildContent", (RenderFragment)(b7 => b7.AddMarkupContent(76, "儲存")));
                                b6.CloseComponent();
                                b6.AddMarkupContent(77, "\n                            ");
                                b6.OpenComponent<MudButton>(78);
                                b6.AddAttribute(79, "Variant", Variant.Filled);
                                b6.AddAttribute(80, "Color", Color.Secondary);
                                // Back builds the list route from CurrentPage, SoryType and
                                // SortLabel at click time. For example, 2, asc and Name give
                                // /productionarea/2/asc/Name. The first two tabs stop at these
                                // three segments, while the later tabs also append searchString
                                // and ClassId.
                                b6.AddAttribute(81, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => _navigation.NavigateTo($"/productionarea/{CurrentPage}/{SoryType}/{SortLabel}")));
                                b6.AddAttribute(82, "Class", "mx-2");
                                b6.AddAttribute(83, "ChildContent", (RenderFragment)(b7 => b7.AddMarkupContent(84, "返回")));
                                b6.CloseComponent();
                                b6.CloseElement();
                                b6.CloseElement();
                            }));
                            b5.CloseComponent();
                        }));
                        b4.CloseComponent();
                    }));
                    // BasicPanel receives the first MudTabPanel instance after render, so other
                    // members of the class can reach that panel. It stays null before the first
                    // render, like every captured reference in this method.
                    b3.AddComponentReferenceCapture(85, r => BasicPanel = (MudTabPanel)r);
                    b3.CloseComponent();
                    b3.AddMarkupContent(86, "\n        ");

                    // Introduction
                    b3.OpenComponent<MudTabPanel>(87);
                    b3.AddAttribute(88, "Text", "產區介紹");
                    b3.AddAttribute(89, "ChildContent", (RenderFragment)(b4 =>
                    {
                        b4.OpenComponent<MudCard>(90);
                        b4.AddAttribute(91, "ChildContent", (RenderFragment)(b5 =>
                        {
                            b5.OpenComponent<MudCardContent>(92);
                            b5.AddAttribute(93, "ChildContent", (RenderFragment)(b6 =>
                            {
                                b6.OpenElement(94, "div");
                                b6.AddAttribute(95, "class", "row");
                                b6.OpenElement(96, "div");
                                b6.AddAttribute(97, "class", "d-flex");
                                // The introduction tab uses a plain HTML textarea instead of a
                                // MudBlazor input. It carries the id and name
                                // ProductionAreaDescription and the mceEditor class. Its content
                                // binds to HtmlContent, not to data.ProductionAreaDescription,
                                // which the basic tab edits through its own text field.
                                b6.OpenElement(98, "textarea");
                                b6.AddAttribute(99, "id", "ProductionAreaDescription");
                                b6.AddAttribute(100, "name", "ProductionAreaDescription");
                                b6.AddAttribute(101, "class", "mceEditor");
                                // Together, value and onchange form a two-way binding. FormatValue
                                // renders HtmlContent as the textarea value, and the binder writes
                                // the DOM value back into HtmlContent when the browser raises
                                // change, which fires when the textarea loses focus, not on each
                                // keystroke.
                                b6.AddAttribute(102, "value", BindConverter.FormatValue(HtmlContent));
                                b6.AddAttribute(103, "onchange", EventCallback.Factory.CreateBinder(this, value => HtmlContent = value, HtmlContent));
                                // SetUpdatesAttributeName marks value as the attribute that
                                // onchange updates. The renderer then records what the user typed
                                // as the current value, so the next diff does not overwrite the
                                // textarea with stale text.
                                b6.SetUpdatesAttributeName("value");
                                b6.CloseElement();
                                b6.CloseElement();
                                b6.CloseElement();
                                b6.AddMarkupContent(104, "\n                    ");
                                b6.OpenElement(105, "div");
                                b6.AddAttribute(106, "class", "row");
                                b6.OpenElement(107, "div");
                                b6.AddAttribute(108, "class", "col-12 pa-4 justify-center my-4 mud-text-align-center");
                                b6.OpenComponent<MudButton>(109);
                                b6.AddAttribute(110, "Variant", Variant.Filled);
                                b6.AddAttribute(111, "Color", Color.Primary);
                                // Save on the introduction tab calls OnSave1. HtmlContent holds
                                // whatever the textarea last reported through its change event, so
                                // text still being typed when the button is clicked is only
                                // included if focus left the textarea first.
                                b6.AddAttribute(112, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OnSave1));
                                b6.AddAttribute(113, "ChildContent", (RenderFragment)(b7 => b7.AddMarkupContent(114, "儲存")));
                                b6.CloseComponent();
                                b6.AddMarkupContent(115, "\n                            ");
                                b6.OpenComponent<MudButton>(116);
                                b6.AddAttribute(117, "Variant", Variant.Filled);
                                b6.AddAttribute(118, "Color", Color.Secondary);
                                // This Back button uses the same three-segment route as the one on
                                // the basic tab.
                                b6.AddAttribute(119, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => _navigation.NavigateTo($"/productionarea/{CurrentPage}/{SoryType}/{SortLabel}")));
                                b6.AddAttribute(120, "Class", "mx-2");
                                b6.AddAttribute(121, "ChildContent", (RenderFragment)(b7 => b7.AddMarkupContent(122, "返回")));
                                b6.CloseComponent();
                                b6.CloseElement();
                                b6.CloseElement();
                            }));
                            b5.CloseComponent();
                        }));
                        b4.CloseComponent();
                    }));
                    b3.CloseComponent();
                    b3.AddMarkupContent(123, "\n        ");

                    // Photo album
                    b3.OpenComponent<MudTabPanel>(124);
                    b3.AddAttribute(125, "Text", "產區相簿");
                    b3.AddAttribute(126, "ChildContent", (RenderFragment)(b4 =>
                    {
                        b4.OpenComponent<MudCard>(127);
                        b4.AddAttribute(128, "Style", "width:100%");
                        b4.AddAttribute(129, "ChildContent", (RenderFragment)(b5 =>
                        {
                            b5.OpenComponent<MudCardContent>(130);
                            b5.AddAttribute(131, "ChildContent", (RenderFragment)(b6 =>
                            {
                                b6.OpenComponent<MudGrid>(132);
                                b6.AddAttribute(133, "ChildContent", (RenderFragment)(b7 =>
                                {
                                    b7.OpenComponent<MudItem>(134);
                                    b7.AddAttribute(135, "xs", 12);
                                    b7.AddAttribute(136, "sm", 12);
                                    b7.AddAttribute(137, "xl", 12);
                                    b7.AddAttribute(138, "ChildContent", (RenderFragment)(b8 =>
                                    {
                                        b8.OpenComponent<MudGrid>(139);
                                        b8.AddAttribute(140, "ChildContent", (RenderFragment)(b9 =>
                                        {
                                            b9.OpenComponent<MudItem>(141);
                                            b9.AddAttribute(142, "xs", 2);
                                            b9.AddAttribute(143, "ChildContent", (RenderFragment)(b10 =>
                                            {
                                                b10.OpenComponent<MudButton>(144);
                                                b10.AddAttribute(145, "Variant", Variant.Filled);
                                                b10.AddAttribute(146, "Color", Color.Primary);
                                                b10.AddAttribute(147, "StartIcon", Icons.Material.Filled.AddAPhoto);
                                                // The add-photo button calls OpenImageDiag. The
                                                // album table below does not pick up new rows on its
                                                // own; its rows only change when MudTable requests
                                                // data again through ServerData.
                                                b10.AddAttribute(148, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OpenImageDiag));
                                                b10.AddAttribute(149, "ChildContent", (RenderFragment)(b11 => b11.AddMarkupContent(150, "\n                                        加入圖片\n                                    ")));
                                                b10.CloseComponent();
                                            }));
                                            b9.CloseComponent();
                                        }));
                                        b8.CloseComponent();
                                        // This markup string inserts raw HTML, including a br
                                        // element, between the button grid and the table.
                                        b8.AddMarkupContent(151, "\n\n\n                            <br>\n                            ");
                                        b8.OpenComponent<MudTable<ProductionAreaExtend>>(152);
                                        // With ServerData set, MudTable requests each page itself.
                                        // It calls the delegate on first render, when paging
                                        // changes, and when a reload is requested, passing a
                                        // TableState that carries the page index and size. The
                                        // lambda forwards only that state to ServerReload, and the
                                        // returned TableData supplies both the rows and the total
                                        // item count the pager uses.
                                        b8.AddAttribute(153, "ServerData", new Func<TableState, CancellationToken, Task<TableData<ProductionAreaExtend>>>((state, token) => ServerReload(state)));
                                        b8.AddAttribute(154, "Dense", false);
                                        b8.AddAttribute(155, "Hover", true);
                                        b8.AddAttribute(156, "Height", "400px");
                                        // Because RowEditingTemplate is set, clicking a row
                                        // switches that row into the editing template. Committing
                                        // raises OnCommitEditClick, which calls SaveOne2. The edit
                                        // fields write into the row object itself, so the changed
                                        // SortBy, Title and Alt are already on that item when
                                        // SaveOne2 runs.
                                        b8.AddAttribute(157, "OnCommitEditClick", EventCallback.Factory.Create<MouseEventArgs>(this, SaveOne2));
                                        // SelectedItem and SelectedItemChanged keep selectedData2
                                        // equal to the row the user last clicked. This is the same
                                        // click that opens the row for editing, so selectedData2
                                        // names the row being committed.
                                        b8.AddAttribute(158, "SelectedItem", selectedData2);
                                        b8.AddAttribute(159, "SelectedItemChanged", EventCallback.Factory.Create<ProductionAreaExtend>(this, value => selectedData2 = value));
                                        // Five columns get fixed shares: 20 + 15 + 15 + 15 + 15 =
                                        // 80 percent. The unstyled sixth col takes the remaining
                                        // 20 percent.
                                        b8.AddAttribute(160, "ColGroup", (RenderFragment)(b9 => b9.AddMarkupContent(161, "<col style=\"width: 20%\">\n                                    <col style=\"width: 15%\">\n                                    <col style=\"width: 15%\">\n                                    <col style=\"width: 15%\">\n                                    <col style=\"width: 15%\">\n                                    <col>")));
                                        b8.AddAttribute(162, "HeaderContent", (RenderFragment)(b9 =>
                                        {
                                            b9.OpenComponent<MudTh>(163);
                                            b9.AddAttribute(164, "ChildContent", (RenderFragment)(b10 => b10.AddMarkupContent(165, "縮圖")));
                                            b9.CloseComponent();
                                            b9.AddMarkupContent(166, "\n                                    ");
                                            b9.OpenComponent<MudTh>(167);
                                            b9.AddAttribute(168, "ChildContent", (RenderFragment)(b10 => b10.AddMarkupContent(169, "排序")));
                                            b9.CloseComponent();
                                            b9.AddMarkupContent(170, "\n                                    ");
                                            b9.OpenComponent<MudTh>(171);
                                            b9.AddAttribute(172, "ChildContent", (RenderFragment)(b10 => b10.AddContent(173, "Title")));
                                            b9.CloseComponent();
                                            b9.AddMarkupContent(174, "\n                                    ");
                                            b9.OpenComponent<MudTh>(175);
                                            b9.AddAttribute(176, "ChildContent", (RenderFragment)(b10 => b10.AddContent(177, "Alt")));
                                            b9.CloseComponent();
                                            b9.AddMarkupContent(178, "\n                                    ");
                                            b9.OpenComponent<MudTh>(179);
                                            b9.AddAttribute(180, "ChildContent", (RenderFragment)(b10 => b10.AddMarkupContent(181, "動作")));
                                            b9.CloseComponent();
                                        }));
                                        // RowTemplate renders a row in display mode. context is
                                        // the ProductionAreaExtend item for that row, supplied by
                                        // MudTable from the data ServerReload returned.
                                        b8.AddAttribute(182, "RowTemplate", (RenderFragment<ProductionAreaExtend>)(context => b9 =>
                                        {
                                            b9.OpenComponent<MudTd>(183);
                                            b9.AddAttribute(184, "DataLabel", "縮圖");
                                            b9.AddAttribute(185, "ChildContent", (RenderFragment)(b10 =>
                                            {
                                                b10.OpenElement(186, "img");
                                                // The thumbnail URL is plain concatenation with no
                                                // separator added. For example, PureLoadPath /img/,
                                                // PureFileName a1 and Extenstion jpg give
                                                // /img/a1_1.jpg. PureLoadPath must therefore end
                                                // with its own slash, and the _1. suffix is fixed
                                                // for every row.
                                                b10.AddAttribute(187, "src", context.PureLoadPath + context.PureFileName + "_1." + context.Extenstion);
                                                b10.AddAttribute(188, "width", "100");
                                                b10.AddAttribute(189, "height", "100");
                                                b10.CloseElement();
                                            }));
                                            b9.CloseComponent();
                                            b9.AddMarkupContent(190, "\n                                    ");
                                            b9.OpenComponent<MudTd>(191);
                                            b9.AddAttribute(192, "DataLabel", "排序");
                                            // AddContent renders the integer SortBy as text. The
                                            // display cells show the item's current values, so an
                                            // edited but uncommitted change also shows here until
                                            // the data is reloaded.
                                            b9.AddAttribute(193, "ChildContent", (RenderFragment)(b10 => b10.AddContent(194, context.SortBy)));
                                            b9.CloseComponent();
                                            b9.AddMarkupContent(195, "\n                                    ");
                                            b9.OpenComponent<MudTd>(196);
                                            b9.AddAttribute(197, "DataLabel", "Title");
                                            b9.AddAttribute(198, "ChildContent", (RenderFragment)(b10 => b10.AddContent(199, context.Title)));
                                            b9.CloseComponent();
                                            b9.AddMarkupContent(200, "\n                                    ");
                                            b9.OpenComponent<MudTd>(201);
                                            b9.AddAttribute(202, "DataLabel", "Alt");
                                            b9.AddAttribute(203, "ChildContent", (RenderFragment)(b10 => b10.AddContent(204, context.Alt)));
                                            b9.CloseComponent();
                                            b9.AddMarkupContent(205, "\n                                    ");
                                            b9.OpenComponent<MudTd>(206);
                                            b9.AddAttribute(207, "DataLabel", "操作");
                                            b9.AddAttribute(208, "ChildContent", (RenderFragment)(b10 =>
                                            {
                                                b10.OpenComponent<MudTooltip>(209);
                                                b10.AddAttribute(210, "Text", "Delete");
                                                b10.AddAttribute(211, "ChildContent", (RenderFragment)(b11 =>
                                                {
                                                    b11.OpenComponent<MudIconButton>(212);
                                                    b11.AddAttribute(213, "Icon", Icons.Material.Filled.Delete);
                                                    // The lambda captures context, so each row's delete
                                                    // button passes its own item to Delete2 rather than
                                                    // the selected row.
                                                    b11.AddAttribute(214, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Delete2(context)));
                                                    b11.CloseComponent();
                                                }));
                                                b10.CloseComponent();
                                            }));
                                            b9.CloseComponent();
                                        }));
                                        // The editing row keeps the thumbnail read-only and offers
                                        // inputs for SortBy, Title and Alt only. Each ValueChanged
                                        // writes directly into context, and this template has no
                                        // delete cell, so deleting is only possible in display
                                        // mode.
                                        b8.AddAttribute(215, "RowEditingTemplate", (RenderFragment<ProductionAreaExtend>)(context => b9 =>
                                        {
                                            b9.OpenComponent<MudTd>(216);
                                            b9.AddAttribute(217, "DataLabel", "縮圖");
                                            b9.AddAttribute(218, "Style", "text-align:center");
                                            b9.AddAttribute(219, "ChildContent", (RenderFragment)(b10 =>
                                            {
                                                b10.OpenElement(220, "img");
                                                b10.AddAttribute(221, "src", context.PureLoadPath + context.PureFileName + "_1." + context.Extenstion);
                                                b10.AddAttribute(222, "width", "100");
                                                b10.AddAttribute(223, "height", "100");
                                                b10.CloseElement();
                                            }));
                                            b9.CloseComponent();
                                            b9.AddMarkupContent(224, "\n                                    ");
                                            b9.OpenComponent<MudTd>(225);
                                            b9.AddAttribute(226, "DataLabel", "排序");
                                            b9.AddAttribute(227, "Style", "text-align:center");
                                            b9.AddAttribute(228, "ChildContent", (RenderFragment)(b10 =>
                                            {
                                                b10.OpenComponent<MudTextField<int>>(229);
                                                // InputType.Number makes the browser show a numeric
                                                // input. The int type argument on the field is still
                                                // what converts the text before SortBy is assigned.
                                                b10.AddAttribute(230, "InputType", InputType.Number);
                                                b10.AddAttribute(231, "Style", "text-align:center");
                                                b10.AddAttribute(232, "Value", context.SortBy);
                                                b10.AddAttribute(233, "ValueChanged", EventCallback.Factory.Create<int>(this, value => context.SortBy = value));
                                                b10.CloseComponent();
                                            }));
                                            b9.CloseComponent();
                                            b9.AddMarkupContent(234, "\n\n                                    ");
                                            b9.OpenComponent<MudTd>(235);
                                            b9.AddAttribute(236, "DataLabel", "Title");
                                            b9.AddAttribute(237, "Style", "text-align:center");
                                            b9.AddAttribute(238, "ChildContent", (RenderFragment)(b10 =>
                                            {
                                                b10.OpenComponent<MudTextField<string>>(239);
                                                b10.AddAttribute(240, "InputType", InputType.Text);
                                                b10.AddAttribute(241, "Style", "text-align:center");
                                                b10.AddAttribute(242, "Value", context.Title);
                                                b10.AddAttribute(243, "ValueChanged", EventCallback.Factory.Create<string>(this, value => context.Title = value));
                                                b10.CloseComponent();
                                            }));
                                            b9.CloseComponent();
                                            b9.AddMarkupContent(244, "\n                                    ");
                                            b9.OpenComponent<MudTd>(245);
                                            b9.AddAttribute(246, "DataLabel", "Alt");
                                            b9.AddAttribute(247, "Style", "text-align:center");
                                            b9.AddAttribute(248, "ChildContent", (RenderFragment)(b10 =>
                                            {
                                                b10.OpenComponent<MudTextField<string>>(249);
                                                b10.AddAttribute(250, "InputType", InputType.Text);
                                                b10.AddAttribute(251, "Style", "text-align:center");
                                                b10.AddAttribute(252, "Value", context.Alt);
                                                b10.AddAttribute(253, "ValueChanged", EventCallback.Factory.Create<string>(this, value => context.Alt = value));
                                                b10.CloseComponent();
                                            }));
                                            b9.CloseComponent();
                                        }));
                                        b8.AddAttribute(254, "PagerContent", (RenderFragment)(b9 =>
                                        {
                                            b9.OpenComponent<MudTablePager>(255);
                                            // The page-size choices come from
                                            // _optionsService.GetPageCount() each time the pager
                                            // renders. All three tables use the same call, so they
                                            // offer the same sizes.
                                            b9.AddAttribute(256, "PageSizeOptions", _optionsService.GetPageCount());
                                            b9.CloseComponent();
                                        }));
                                        // table2 receives the album MudTable after render. Code in
                                        // the class can then ask it to fetch again, for example
                                        // through MudTable's ReloadServerData, which calls the
                                        // ServerData delegate above.
                                        b8.AddComponentReferenceCapture(257, r => table2 = (MudTable<ProductionAreaExtend>)r);
                                        b8.CloseComponent();
                                    }));
                                    b7.CloseComponent();
                                }));
                                b6.CloseComponent();
                            }));
                            b5.CloseComponent();
                            b5.AddMarkupContent(258, "\n                ");
                            b5.OpenComponent<MudCardActions>(259);
                            b5.AddAttribute(260, "ChildContent", (RenderFragment)(b6 =>
                            {
                                b6.OpenComponent<MudButton>(261);
                                b6.AddAttribute(262, "Variant", Variant.Filled);
                                b6.AddAttribute(263, "Color", Color.Secondary);
                                // From this tab on, Back adds searchString and ClassId to the
                                // route. For example, 2, asc, Name, tea and 3 give
                                // /productionarea/2/asc/Name/tea/3. An empty searchString leaves
                                // an empty segment, giving /productionarea/2/asc/Name//3.
                                b6.AddAttribute(264, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => _navigation.NavigateTo($"/productionarea/{CurrentPage}/{SoryType}/{SortLabel}/{searchString}/{ClassId}")));
                                b6.AddAttribute(265, "Class", "mx-2");
                                b6.AddAttribute(266, "ChildContent", (RenderFragment)(b7 => b7.AddMarkupContent(267, "返回")));
                                b6.CloseComponent();
                            }));
                            b5.CloseComponent();
                        }));
                        b4.CloseComponent();
                    }));
                    b3.CloseComponent();
                    b3.AddMarkupContent(268, "\n        ");

                    // Related products
                    b3.OpenComponent<MudTabPanel>(269);
                    b3.AddAttribute(270, "Text", "相關產品");
                    b3.AddAttribute(271, "ChildContent", (RenderFragment)(b4 =>
                    {
                        b4.OpenComponent<MudCard>(272);
                        b4.AddAttribute(273, "Style", "width:100%");
                        b4.AddAttribute(274, "ChildContent", (RenderFragment)(b5 =>
                        {
                            b5.OpenComponent<MudCardContent>(275);
                            b5.AddAttribute(276, "ChildContent", (RenderFragment)(b6 =>
                            {
                                b6.OpenComponent<MudGrid>(277);
                                b6.AddAttribute(278, "ChildContent", (RenderFragment)(b7 =>
                                {
                                    b7.OpenComponent<MudItem>(279);
                                    b7.AddAttribute(280, "xs", 12);
                                    b7.AddAttribute(281, "sm", 12);
                                    b7.AddAttribute(282, "xl", 12);
                                    b7.AddAttribute(283, "ChildContent", (RenderFragment)(b8 =>
                                    {
                                        b8.OpenComponent<MudGrid>(284);
                                        b8.AddAttribute(285, "ChildContent", (RenderFragment)(b9 =>
                                        {
                                            b9.OpenComponent<MudItem>(286);
                                            b9.AddAttribute(287, "xs", 2);
                                            b9.AddAttribute(288, "ChildContent", (RenderFragment)(b10 =>
                                            {
                                                b10.OpenComponent<MudTextField<string>>(289);
                                                b10.AddAttribute(290, "Label", "輸入型號");
                                                // The model-number field passes its text to
                                                // AddProduct through ValueChanged and never assigns
                                                // SearchProductNo itself. What the box shows after a
                                                // change therefore follows whatever SearchProductNo
                                                // holds at the next render. MudTextField raises
                                                // ValueChanged when the text is committed, on blur
                                                // unless Immediate is set, not on each keystroke.
                                                b10.AddAttribute(291, "ValueChanged", EventCallback.Factory.Create<string>(this, AddProduct));
                                                b10.AddAttribute(292, "Value", SearchProductNo);
                                                b10.CloseComponent();
                                            }));
                                            b9.CloseComponent();
                                        }));
                                        b8.CloseComponent();
                                    }));
                                    b7.CloseComponent();
                                }));
                                b6.CloseComponent();
                                b6.AddMarkupContent(293, "\n                    <br>\n                    ");
                                b6.OpenComponent<MudTable<ProductToProductionArea>>(294);
                                // The related-products table loads its pages through
                                // ServerReload3, forwarding only the TableState in the same way as
                                // the album table.
                                b6.AddAttribute(295, "ServerData", new Func<TableState, CancellationToken, Task<TableData<ProductToProductionArea>>>((state, token) => ServerReload3(state)));
                                b6.AddAttribute(296, "Dense", false);
                                b6.AddAttribute(297, "Hover", true);
                                // Committing an edited product row calls SaveProduct. SortBy is
                                // the only value the user can change here, because the name field
                                // in the editing row is read-only.
                                b6.AddAttribute(298, "OnCommitEditClick", EventCallback.Factory.Create<MouseEventArgs>(this, SaveProduct));
                                b6.AddAttribute(299, "SelectedItem", selectedData3);
                                b6.AddAttribute(300, "SelectedItemChanged", EventCallback.Factory.Create<ProductToProductionArea>(this, value => selectedData3 = value));
                                // Two columns are fixed at 20 percent each, so the unstyled first
                                // column, the product name, takes the remaining 60 percent.
                                b6.AddAttribute(301, "ColGroup", (RenderFragment)(b7 => b7.AddMarkupContent(302, "<col>\n                            <col style=\"width: 20%\">\n                            <col style=\"width: 20%\">")));
                                b6.AddAttribute(303, "HeaderContent", (RenderFragment)(b7 =>
                                {
                                    b7.OpenComponent<MudTh>(304);
                                    b7.AddAttribute(305, "ChildContent", (RenderFragment)(b8 => b8.AddMarkupContent(306, "產品名稱")));
                                    b7.CloseComponent();
                                    b7.AddMarkupContent(307, "\n                            ");
                                    b7.OpenComponent<MudTh>(308);
                                    b7.AddAttribute(309, "ChildContent", (RenderFragment)(b8 => b8.AddMarkupContent(310, "排序")));
                                    b7.CloseComponent();
                                    b7.AddMarkupContent(311, "\n                            ");
                                    b7.OpenComponent<MudTh>(312);
                                    b7.AddAttribute(313, "ChildContent", (RenderFragment)(b8 => b8.AddMarkupContent(314, "動作")));
                                    b7.CloseComponent();
                                }));
                                b6.AddAttribute(315, "RowTemplate", (RenderFragment<ProductToProductionArea>)(context => b7 =>
                                {
                                    b7.OpenComponent<MudTd>(316);
                                    b7.AddAttribute(317, "DataLabel", "產品名稱");
                                    b7.AddAttribute(318, "ChildContent", (RenderFragment)(b8 => b8.AddContent(319, context.ProductName)));
                                    b7.CloseComponent();
                                    b7.AddMarkupContent(320, "\n                            ");
                                    b7.OpenComponent<MudTd>(321);
                                    b7.AddAttribute(322, "DataLabel", "排序");
                                    b7.AddAttribute(323, "ChildContent", (RenderFragment)(b8 => b8.AddContent(324, context.SortBy)));
                                    b7.CloseComponent();
                                    b7.AddMarkupContent(325, "\n                            ");
                                    b7.OpenComponent<MudTd>(326);
                                    b7.AddAttribute(327, "DataLabel", "操作");
                                    b7.AddAttribute(328, "ChildContent", (RenderFragment)(b8 =>
                                    {
                                        b8.OpenComponent<MudTooltip>(329);
                                        b8.AddAttribute(330, "Text", "Delete");
                                        b8.AddAttribute(331, "ChildContent", (RenderFragment)(b9 =>
                                        {
                                            b9.OpenComponent<MudIconButton>(332);
                                            b9.AddAttribute(333, "Icon", Icons.Material.Filled.Delete);
                                            // Each delete button captures its own row's
                                            // ProductToProductionArea and hands it to DelProduct.
                                            b9.AddAttribute(334, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => DelProduct(context)));
                                            b9.CloseComponent();
                                        }));
                                        b8.CloseComponent();
                                    }));
                                    b7.CloseComponent();
                                }));
                                b6.AddAttribute(335, "RowEditingTemplate", (RenderFragment<ProductToProductionArea>)(context => b7 =>
                                {
                                    b7.OpenComponent<MudTd>(336);
                                    b7.AddAttribute(337, "DataLabel", "產品名稱");
                                    b7.AddAttribute(338, "Style", "text-align:center");
                                    b7.AddAttribute(339, "ChildContent", (RenderFragment)(b8 =>
                                    {
                                        b8.OpenComponent<MudTextField<string>>(340);
                                        b8.AddAttribute(341, "Variant", Variant.Outlined);
                                        b8.AddAttribute(342, "Style", "text-align:center");
                                        // ReadOnly stops the user from typing in the product name.
                                        // Its ValueChanged lambda still writes to
                                        // context.ProductName if the component raises it, but user
                                        // input cannot trigger that.
                                        b8.AddAttribute(343, "ReadOnly", true);
                                        b8.AddAttribute(344, "Value", context.ProductName);
                                        b8.AddAttribute(345, "ValueChanged", EventCallback.Factory.Create<string>(this, value => context.ProductName = value));
                                        b8.CloseComponent();
                                    }));
                                    b7.CloseComponent();
                                    b7.AddMarkupContent(346, "\n                            ");
                                    b7.OpenComponent<MudTd>(347);
                                    b7.AddAttribute(348, "DataLabel", "排序");
                                    b7.AddAttribute(349, "Style", "text-align:center");
                                    b7.AddAttribute(350, "ChildContent", (RenderFragment)(b8 =>
                                    {
                                        b8.OpenComponent<MudTextField<int>>(351);
                                        b8.AddAttribute(352, "InputType", InputType.Number);
                                        b8.AddAttribute(353, "Style", "text-align:center");
                                        b8.AddAttribute(354, "Value", context.SortBy);
                                        b8.AddAttribute(355, "ValueChanged", EventCallback.Factory.Create<int>(this, value => context.SortBy = value));
                                        b8.CloseComponent();
                                    }));
                                    b7.CloseComponent();
                                }));
                                b6.AddAttribute(356, "PagerContent", (RenderFragment)(b7 =>
                                {
                                    b7.OpenComponent<MudTablePager>(357);
                                    b7.AddAttribute(358, "PageSizeOptions", _optionsService.GetPageCount());
                                    b7.CloseComponent();
                                }));
                                // table3 receives the related-products table after render, so
                                // handlers can trigger a reload once AddProduct or DelProduct has
                                // run.
                                b6.AddComponentReferenceCapture(359, r => table3 = (MudTable<ProductToProductionArea>)r);
                                b6.CloseComponent();
                            }));
                            b5.CloseComponent();
                            b5.AddMarkupContent(360, "\n                ");
                            b5.OpenComponent<MudCardActions>(361);
                            b5.AddAttribute(362, "ChildContent", (RenderFragment)(b6 =>
                            {
                                b6.OpenComponent<MudButton>(363);
                                b6.AddAttribute(364, "Variant", Variant.Filled);
                                b6.AddAttribute(365, "Color", Color.Secondary);
                                b6.AddAttribute(366, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => _navigation.NavigateTo($"/productionarea/{CurrentPage}/{SoryType}/{SortLabel}/{searchString}/{ClassId}")));
                                b6.AddAttribute(367, "Class", "mx-2");
                                b6.AddAttribute(368, "ChildContent", (RenderFragment)(b7 => b7.AddMarkupContent(369, "返回")));
                                b6.CloseComponent();
                            }));
                            b5.CloseComponent();
                        }));
                        b4.CloseComponent();
                    }));
                    b3.CloseComponent();
                    b3.AddMarkupContent(370, "\n        ");

                    // Related articles
                    b3.OpenComponent<MudTabPanel>(371);
                    b3.AddAttribute(372, "Text", "相關文章");
                    b3.AddAttribute(373, "ChildContent", (RenderFragment)(b4 =>
                    {
                        b4.OpenComponent<MudCard>(374);
                        b4.AddAttribute(375, "Style", "width:100%");
                        b4.AddAttribute(376, "ChildContent", (RenderFragment)(b5 =>
                        {
                            b5.OpenComponent<MudCardContent>(377);
                            b5.AddAttribute(378, "ChildContent", (RenderFragment)(b6 =>
                            {
                                // The related-articles tab delegates entirely to
                                // ProductionAreaTopicTab. On each render it receives the current
                                // value of data as its Data parameter, and this tab has no Save
                                // button of its own.
                                b6.OpenComponent<ProductionAreaTopicTab>(379);
                                b6.AddAttribute(380, "Data", data);
                                b6.CloseComponent();
                            }));
                            b5.CloseComponent();
                            b5.AddMarkupContent(381, "\n                ");
                            b5.OpenComponent<MudCardActions>(382);
                            b5.AddAttribute(383, "ChildContent", (RenderFragment)(b6 =>
                            {
                                b6.OpenComponent<MudButton>(384);
                                b6.AddAttribute(385, "Variant", Variant.Filled);
                                b6.AddAttribute(386, "Color", Color.Secondary);
                                b6.AddAttribute(387, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => _navigation.NavigateTo($"/productionarea/{CurrentPage}/{SoryType}/{SortLabel}/{searchString}/{ClassId}")));
                                b6.AddAttribute(388, "Class", "mx-2");
                                b6.AddAttribute(389, "ChildContent", (RenderFragment)(b7 => b7.AddMarkupContent(390, "返回")));
                                b6.CloseComponent();
                            }));
                            b5.CloseComponent();
                        }));
                        b4.CloseComponent();
                    }));
                    b3.CloseComponent();
                    b3.AddMarkupContent(391, "\n        ");

                    // Keywords
                    b3.OpenComponent<MudTabPanel>(392);
                    b3.AddAttribute(393, "Text", "關鍵字");
                    b3.AddAttribute(394, "ChildContent", (RenderFragment)(b4 =>
                    {
                        b4.OpenComponent<MudCard>(395);
                        b4.AddAttribute(396, "Style", "width:100%");
                        b4.AddAttribute(397, "ChildContent", (RenderFragment)(b5 =>
                        {
                            b5.OpenComponent<MudCardContent>(398);
                            b5.AddAttribute(399, "ChildContent", (RenderFragment)(b6 =>
                            {
                                b6.OpenComponent<MudGrid>(400);
                                b6.AddAttribute(401, "ChildContent", (RenderFragment)(b7 =>
                                {
                                    b7.OpenComponent<MudItem>(402);
                                    b7.AddAttribute(403, "xs", 2);
                                    b7.AddAttribute(404, "sm", 2);
                                    b7.AddAttribute(405, "xl", 2);
                                    b7.AddAttribute(406, "ChildContent", (RenderFragment)(b8 =>
                                    {
                                        // The keyword autocomplete calls Search1 with the typed
                                        // text for suggestions and does not forward the
                                        // CancellationToken. resetValueOnEmptyText, coerceText and
                                        // coerceValue are read from fields on each render. They
                                        // decide whether clearing the text clears value1, whether
                                        // the text snaps back to the selected value, and whether
                                        // free text not in the suggestions becomes the value.
                                        b8.OpenComponent<MudAutocomplete<string>>(407);
                                        b8.AddAttribute(408, "Label", "關鍵字");
                                        b8.AddAttribute(409, "SearchFunc", new Func<string, CancellationToken, Task<IEnumerable<string>>>((text, token) => Search1(text)));
                                        b8.AddAttribute(410, "ResetValueOnEmptyText", resetValueOnEmptyText);
                                        b8.AddAttribute(411, "CoerceText", coerceText);
                                        b8.AddAttribute(412, "CoerceValue", coerceValue);
                                        b8.AddAttribute(413, "Value", value1);
                                        // The selected or typed keyword is stored in value1. That
                                        // is the value present when the Add button beside it
                                        // invokes AddKeyWord.
                                        b8.AddAttribute(414, "ValueChanged", EventCallback.Factory.Create<string>(this, value => value1 = value));
                                        b8.CloseComponent();
                                    }));
                                    b7.CloseComponent();
                                    b7.AddMarkupContent(415, "\n                        ");
                                    b7.OpenComponent<MudItem>(416);
                                    b7.AddAttribute(417, "xs", 10);
                                    b7.AddAttribute(418, "sm", 10);
                                    b7.AddAttribute(419, "xl", 10);
                                    b7.AddAttribute(420, "ChildContent", (RenderFragment)(b8 =>
                                    {
                                        b8.OpenComponent<MudButton>(421);
                                        b8.AddAttribute(422, "Variant", Variant.Filled);
                                        b8.AddAttribute(423, "StartIcon", Icons.Material.Filled.Save);
                                        b8.AddAttribute(424, "IconColor", Color.Secondary);
                                        // The Add button calls AddKeyWord. The keyword table below
                                        // shows the result only after it fetches data again
                                        // through ServerReload5.
                                        b8.AddAttribute(425, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, AddKeyWord));
                                        b8.AddAttribute(426, "ChildContent", (RenderFragment)(b9 => b9.AddMarkupContent(427, "加入")));
                                        b8.CloseComponent();
                                    }));
                                    b7.CloseComponent();
                                    b7.AddMarkupContent(428, "\n                        ");
                                    b7.OpenComponent<MudItem>(429);
                                    b7.AddAttribute(430, "xs", 12);
                                    b7.AddAttribute(431, "sm", 12);
                                    b7.AddAttribute(432, "xl", 12);
                                    b7.AddAttribute(433, "ChildContent", (RenderFragment)(b8 =>
                                    {
                                        b8.OpenComponent<MudTable<ProductionAreaDataTag>>(434);
                                        // The keyword table has no RowEditingTemplate, no
                                        // OnCommitEditClick and no SelectedItem binding. Its rows
                                        // can only be listed and deleted through Delete5.
                                        b8.AddAttribute(435, "ServerData", new Func<TableState, CancellationToken, Task<TableData<ProductionAreaDataTag>>>((state, token) => ServerReload5(state)));
                                        b8.AddAttribute(436, "Dense", false);
                                        b8.AddAttribute(437, "Hover", true);
                                        b8.AddAttribute(438, "Height", "400px");
                                        // The keyword column is fixed at 80 percent, and the
                                        // action column takes the remaining 20.
                                        b8.AddAttribute(439, "ColGroup", (RenderFragment)(b9 => b9.AddMarkupContent(440, "<col style=\"width: 80%\">\n                                    <col>")));
                                        b8.AddAttribute(441, "HeaderContent", (RenderFragment)(b9 =>
                                        {
                                            b9.OpenComponent<MudTh>(442);
                                            b9.AddAttribute(443, "ChildContent", (RenderFragment)(b10 => b10.AddMarkupContent(444, "關鍵字")));
                                            b9.CloseComponent();
                                            b9.AddMarkupContent(445, "\n                                    ");
                                            b9.OpenComponent<MudTh>(446);
                                            b9.AddAttribute(447, "ChildContent", (RenderFragment)(b10 => b10.AddMarkupContent(448, "動作")));
                                            b9.CloseComponent();
                                        }));
                                        b8.AddAttribute(449, "RowTemplate", (RenderFragment<ProductionAreaDataTag>)(context => b9 =>
                                        {
                                            b9.OpenComponent<MudTd>(450);
                                            b9.AddAttribute(451, "DataLabel", "關鍵字");
                                            b9.AddAttribute(452, "ChildContent", (RenderFragment)(b10 => b10.AddContent(453, context.ProductionAreaTagName)));
                                            b9.CloseComponent();
                                            b9.AddMarkupContent(454, "\n                                    ");
                                            b9.OpenComponent<MudTd>(455);
                                            b9.AddAttribute(456, "DataLabel", "操作");
                                            b9.AddAttribute(457, "ChildContent", (RenderFragment)(b10 =>
                                            {
                                                b10.OpenComponent<MudTooltip>(458);
                                                b10.AddAttribute(459, "Text", "Delete");
                                                b10.AddAttribute(460, "ChildContent", (RenderFragment)(b11 =>
                                                {
                                                    b11.OpenComponent<MudIconButton>(461);
                                                    b11.AddAttribute(462, "Icon", Icons.Material.Filled.Delete);
                                                    // Each delete button captures its own
                                                    // ProductionAreaDataTag and passes it to Delete5.
                                                    b11.AddAttribute(463, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Delete5(context)));
                                                    b11.CloseComponent();
                                                }));
                                                b10.CloseComponent();
                                            }));
                                            b9.CloseComponent();
                                        }));
                                        b8.AddAttribute(464, "PagerContent", (RenderFragment)(b9 =>
                                        {
                                            b9.OpenComponent<MudTablePager>(465);
                                            b9.AddAttribute(466, "PageSizeOptions", _optionsService.GetPageCount());
                                            b9.CloseComponent();
                                        }));
                                        // table5 receives the keyword table after render, so
                                        // handlers such as AddKeyWord and Delete5 can make it
                                        // fetch its rows again.
                                        b8.AddComponentReferenceCapture(467, r => table5 = (MudTable<ProductionAreaDataTag>)r);
                                        b8.CloseComponent();
                                    }));
                                    b7.CloseComponent();
                                }));
                                b6.CloseComponent();
                            }));
                            b5.CloseComponent();
                            b5.AddMarkupContent(468, "\n                ");
                            b5.OpenComponent<MudCardActions>(469);
                            b5.AddAttribute(470, "ChildContent", (RenderFragment)(b6 =>
                            {
                                b6.OpenComponent<MudButton>(471);
                                b6.AddAttribute(472, "Variant", Variant.Filled);
                                b6.AddAttribute(473, "Color", Color.Secondary);
                                b6.AddAttribute(474, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => _navigation.NavigateTo($"/productionarea/{CurrentPage}/{SoryType}/{SortLabel}/{searchString}/{ClassId}")));
                                b6.AddAttribute(475, "Class", "mx-2");
                                b6.AddAttribute(476, "ChildContent", (RenderFragment)(b7 => b7.AddMarkupContent(477, "返回")));
                                b6.CloseComponent();
                            }));
                            b5.CloseComponent();
                        }));
                        b4.CloseComponent();
                    }));
                    b3.CloseComponent();
                }));
                // tabs receives the MudTabs instance after render, so code can switch or inspect
                // the active panel. It follows the same panel order, 0 to 5, that TabChange
                // reports.
                b2.AddComponentReferenceCapture(478, r => tabs = (MudTabs)r);
                b2.CloseComponent();
            }));
            // This closes the MudContainer opened at the top. Every OpenComponent and OpenElement
            // must be matched by a Close call within the same builder scope, or rendering fails,
            // so an edit that adds an element has to add its closing call in the same fragment.
            builder.CloseComponent();
        }
    }
}
