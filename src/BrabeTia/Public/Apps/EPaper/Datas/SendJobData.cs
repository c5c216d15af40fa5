/*
 * Renders an admin-only editing page for one mail send job, picked by the Guid in the route, by
 * building the Blazor render tree by hand. BuildRenderTree lays out a header, a card holding the
 * job form, three tabs for adding recipients, the recipients table and a footer of buttons, each
 * part coming from a private method passed in as a RenderFragment. The values and handlers it
 * binds (data, dateDate, dateTime, the selection sets, ServerReload, OnSend, Sch, the AddList
 * methods) come from the base class SendJobDataBase. This class reads that state into component
 * parameters and writes user changes back through EventCallbacks. Small static helpers wrap each
 * repeated component in its own region, so callers pass one sequence number per call.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Threading.Tasks;
using BrabeTia.Models.EPaper;
using BrabeTia.Models.WebSites;
using BrabeTia.Shares.Shared;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;

namespace BrabeTia.Public.Apps.EPaper.Datas
{
    /// <summary>
    /// Only users in the Admin role may reach the page, and the :guid constraint means a path
    /// segment that is not a Guid does not match this route at all.
    /// </summary>
    [Authorize(Roles = "Admin")]
    [Layout(typeof(MainLayout))]
    [Route("/sendJob/data/{Id:guid}")]
    public class SendJobData : SendJobDataBase
    {
        /// <summary>
        /// Sequence numbers are fixed literals per position, which is what lets Blazor's diff match
        /// frames between renders; each nested fragment restarts its own numbering from 0, so
        /// numbers only need to be unique within one fragment.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<PageHeader>(0);
            builder.AddAttribute(1, "items", items);
            builder.CloseComponent();

            builder.OpenComponent<MudContainer>(2);
            builder.AddAttribute(3, "MaxWidth", MaxWidth.False);
            builder.AddAttribute(4, "Class", "mt-4");
            // The container content is a lambda rebuilt on every render of this component, so it
            // always picks up the current values of data and the other bound fields.
            builder.AddAttribute(5, "ChildContent", (RenderFragment)(container =>
            {
                container.OpenComponent<MudCard>(0);
                container.AddAttribute(1, "ChildContent", (RenderFragment)(card =>
                {
                    card.OpenComponent<MudCardContent>(0);
                    card.AddAttribute(1, "ChildContent", (RenderFragment)RenderCardContent);
                    card.CloseComponent();
                }));
                container.CloseComponent();

                container.OpenComponent<MudPaper>(2);
                container.AddAttribute(3, "Class", "pa-4 justify-center my-4 mud-text-align-center");
                container.AddAttribute(4, "ChildContent", (RenderFragment)RenderFooterButtons);
                container.CloseComponent();
            }));
            builder.CloseComponent();
        }

        private void RenderCardContent(RenderTreeBuilder b)
        {
            b.OpenElement(0, "div");
            b.AddAttribute(1, "class", "row");
            b.OpenElement(2, "div");
            b.AddAttribute(3, "class", "col-10");
            b.OpenComponent<MudGrid>(4);
            b.AddAttribute(5, "ChildContent", (RenderFragment)RenderFormGrid);
            b.CloseComponent();
            b.CloseElement();
            b.CloseElement();

            // Raw markup is inserted verbatim as HTML rather than encoded text, so it must stay a
            // fixed literal.
            b.AddMarkupContent(6, "<br>\n\n<br>\n<hr>");

            b.OpenComponent<MudTable<SendJobTos>>(7);
            // Rows are pulled through ServerReload; the cancellation token MudBlazor passes is
            // dropped here, so a reload cannot be cancelled through it.
            b.AddAttribute(8, "ServerData", new Func<TableState, CancellationToken, Task<TableData<SendJobTos>>>((state, token) => ServerReload(state)));
            b.AddAttribute(9, "Virtualize", false);
            b.AddAttribute(10, "Dense", true);
            // With 10000 rows per page the recipients list is one page unless a job has more than
            // 10000 entries, and with virtualization off every row on that page is rendered at
            // once.
            b.AddAttribute(11, "RowsPerPage", 10000);
            // Four col widths for the four columns: 30%, 30% and 20% are fixed, and the action
            // column takes the remaining 20%.
            b.AddAttribute(12, "ColGroup", (RenderFragment)(cols =>
                cols.AddMarkupContent(0, "<col style=\"width: 30%\">\n<col style=\"width: 30%\">\n<col style=\"width: 20%\">\n<col>")));
            b.AddAttribute(13, "HeaderContent", (RenderFragment)(header =>
            {
                AddHeader(header, 0, "聯絡人");
                AddHeader(header, 1, "EMail");
                AddHeader(header, 2, "寄送時間");
                AddHeader(header, 3, "動作");
            }));
            // Each row is built from the SendJobTos item in context; the DataLabel on each cell is
            // the caption MudBlazor shows when the table collapses to stacked rows on narrow
            // screens.
            b.AddAttribute(14, "RowTemplate", (RenderFragment<SendJobTos>)(context => row =>
            {
                AddCell(row, 0, "聯絡人", TextFragment(context.CustomerName));
                AddCell(row, 1, "EMail", TextFragment(context.ToEmail));
                // ExecTime is nullable: an unset time gives an empty cell, and a set one is shown
                // to the minute in 24-hour form, e.g. a quarter past nine in the evening appears
                // as 21:15.
                AddCell(row, 2, "寄送時間", TextFragment(context.ExecTime.HasValue ? context.ExecTime.Value.ToString("yyyy/MM/dd HH:mm") : ""));
                AddCell(row, 3, "操作", action =>
                {
                    action.OpenComponent<MudTooltip>(0);
                    action.AddAttribute(1, "Text", "Delete");
                    action.AddAttribute(2, "ChildContent", (RenderFragment)(tip =>
                    {
                        tip.OpenComponent<MudIconButton>(0);
                        tip.AddAttribute(1, "Icon", Icons.Material.Filled.Delete);
                        // The lambda closes over this row's context, so each delete button acts on
                        // its own row's item; whatever Delete returns is discarded.
                        tip.AddAttribute(2, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => { Delete(context); }));
                        tip.CloseComponent();
                    }));
                    action.CloseComponent();
                });
            }));
            b.AddAttribute(15, "PagerContent", (RenderFragment)AddPager);
            // The table reference is assigned only after the component renders, so table is null
            // during the first render.
            b.AddComponentReferenceCapture(16, component => table = (MudTable<SendJobTos>)component);
            b.CloseComponent();
        }

        /// <summary>
        /// Lays out the job form on a MudGrid: a full-width row of action buttons, then the name,
        /// date, time, template and amount fields at half width from small screens up, the
        /// recipient tabs, and an optional zone picker.
        /// </summary>
        private void RenderFormGrid(RenderTreeBuilder grid)
        {
            AddItem(grid, 0, 12, 12, null, actions =>
            {
                // Saving is disabled while data.IsSch is true; the back button always navigates to
                // /sendjob without forcing a full page reload.
                AddButton(actions, 0, Color.Primary, EventCallback.Factory.Create<MouseEventArgs>(this, OnSend), "儲存", disabled: data.IsSch);
                AddButton(actions, 1, Color.Secondary, EventCallback.Factory.Create<MouseEventArgs>(this, () => { _navigation.NavigateTo("/sendjob", false); }), "返回", cssClass: "mx-2");
            });

            AddItem(grid, 1, 12, 6, null, field =>
            {
                field.OpenComponent<MudTextField<string>>(0);
                field.AddAttribute(1, "Label", "派送作業名稱");
                field.AddAttribute(2, "Style", "width: 100%");
                field.AddAttribute(3, "Variant", Variant.Outlined);
                field.AddAttribute(4, "Value", data.SendJobName);
                field.AddAttribute(5, "ValueChanged", EventCallback.Factory.Create<string>(this, value => data.SendJobName = value));
                field.CloseComponent();
            });

            AddItem(grid, 2, 12, 6, null, field =>
            {
                field.OpenComponent<MudDatePicker>(0);
                field.AddAttribute(1, "Label", "寄送日期");
                field.AddAttribute(2, "Variant", Variant.Outlined);
                // Date and time are bound to two separate nullable fields, dateDate and dateTime,
                // and neither picker writes into data directly.
                field.AddAttribute(3, "Date", dateDate);
                field.AddAttribute(4, "DateChanged", EventCallback.Factory.Create<DateTime?>(this, value => dateDate = value));
                field.CloseComponent();
            });

            AddItem(grid, 3, 12, 6, null, field =>
            {
                field.OpenComponent<MudTimePicker>(0);
                field.AddAttribute(1, "Label", "開始時間");
                field.AddAttribute(2, "Variant", Variant.Outlined);
                field.AddAttribute(3, "Time", dateTime);
                field.AddAttribute(4, "TimeChanged", EventCallback.Factory.Create<TimeSpan?>(this, value => dateTime = value));
                field.CloseComponent();
            });

            AddItem(grid, 4, 12, 6, null, field =>
            {
                field.OpenComponent<MudSelect<int>>(0);
                field.AddAttribute(1, "Label", "電子報樣板");
                field.AddAttribute(2, "Variant", Variant.Outlined);
                field.AddAttribute(3, "Value", data.EpaperTemplateKey);
                field.AddAttribute(4, "ValueChanged", EventCallback.Factory.Create<int>(this, value => data.EpaperTemplateKey = value));
                field.AddAttribute(5, "ChildContent", (RenderFragment)(options =>
                {
                    // The first option, with value 0, is the placeholder. The templates are
                    // fetched from _optionsService each time this content renders, and every
                    // template option shares sequence 1, the loop pattern Blazor expects, so
                    // entries are matched by order.
                    AddSelectItem(options, 0, 0, "請選擇樣板");
                    foreach (var item in _optionsService.GetEpaperTemplates())
                    {
                        AddSelectItem(options, 1, item.EpaperTemplateKey, item.TemplateName);
                    }
                }));
                field.CloseComponent();
            });

            AddItem(grid, 5, 12, 6, null, field =>
            {
                field.OpenComponent<MudNumericField<decimal>>(0);
                field.AddAttribute(1, "Label", "購物金");
                field.AddAttribute(2, "Variant", Variant.Outlined);
                field.AddAttribute(3, "HideSpinButtons", true);
                // Min is given as the decimal 0m because MudNumericField<decimal> takes Min as
                // decimal, and a boxed int could not be cast to decimal when parameters are set.
                field.AddAttribute(4, "Min", 0m);
                field.AddAttribute(5, "Value", data.GiftVoucherAmount);
                field.AddAttribute(6, "ValueChanged", EventCallback.Factory.Create<decimal>(this, value => data.GiftVoucherAmount = value));
                field.CloseComponent();
            });

            // The three tabs hold alternative ways to add recipients; AddTabPanel wraps each panel
            // body, one of the Render*Tab methods, in an outlined paper.
            AddItem(grid, 6, 12, 12, null, tabsItem =>
            {
                tabsItem.OpenComponent<MudTabs>(0);
                tabsItem.AddAttribute(1, "Outlined", true);
                tabsItem.AddAttribute(2, "Position", Position.Top);
                tabsItem.AddAttribute(3, "Rounded", true);
                tabsItem.AddAttribute(4, "Border", true);
                tabsItem.AddAttribute(5, "ApplyEffectsToContainer", true);
                tabsItem.AddAttribute(6, "Class", "mt-8");
                tabsItem.AddAttribute(7, "PanelClass", "pa-2");
                tabsItem.AddAttribute(8, "MaxHeight", (int?)1080);
                tabsItem.AddAttribute(9, "Style", "height:100% ;");
                tabsItem.AddAttribute(10, "ChildContent", (RenderFragment)(tabs =>
                {
                    AddTabPanel(tabs, 0, "會員資料匯入", RenderMemberTab);
                    AddTabPanel(tabs, 1, "選擇生日", RenderBirthdayTab);
                    AddTabPanel(tabs, 2, "手動輸入資料", RenderManualTab);
                }));
                tabsItem.CloseComponent();
            });

            grid.AddMarkupContent(7, "<br>");

            // The zone picker and its add button render only when the setting's BannerType equals
            // 1, and GetSetting is called again on every render of this grid.
            if (_settingService.GetSetting().BannerType == 1)
            {
                AddItem(grid, 8, 12, 12, 12, zone => AddPaper(zone, 0, zonePaper =>
                {
                    zonePaper.OpenComponent<MudGrid>(0);
                    zonePaper.AddAttribute(1, "ChildContent", (RenderFragment)(zoneGrid =>
                    {
                        AddItem(zoneGrid, 0, 10, 10, 10, field =>
                        {
                            field.OpenComponent<MudSelect<int>>(0);
                            field.AddAttribute(1, "Label", "客戶區域");
                            field.AddAttribute(2, "Variant", Variant.Outlined);
                            field.AddAttribute(3, "Value", SelectedZoneKey);
                            field.AddAttribute(4, "ValueChanged", EventCallback.Factory.Create<int>(this, value => SelectedZoneKey = value));
                            field.AddAttribute(5, "ChildContent", (RenderFragment)(options =>
                            {
                                AddSelectItem(options, 0, 0, "請選擇區域");
                                foreach (var item in _optionsService.GetZones())
                                {
                                    AddSelectItem(options, 1, item.ZoneKey, item.ZoneName);
                                }
                            }));
                            field.CloseComponent();
                        });
                        // xs is null, so that breakpoint keeps the MudItem default; when the
                        // button runs AddList2, SelectedZoneKey may still hold the placeholder
                        // value 0.
                        AddItem(zoneGrid, 1, null, 2, 2, action =>
                            AddButton(action, 0, Color.Info, EventCallback.Factory.Create<MouseEventArgs>(this, AddList2), "增加名單"));
                    }));
                    zonePaper.CloseComponent();
                }));
            }
        }

        /// <summary>
        /// The first tab holds a button that runs AddListByOrder and a multi-select member table
        /// filled by MemberServerReload, with filters in its toolbar.
        /// </summary>
        private void RenderMemberTab(RenderTreeBuilder b)
        {
            AddButton(b, 0, Color.Info, EventCallback.Factory.Create<MouseEventArgs>(this, AddListByOrder), "加入訂閱者");
            b.AddMarkupContent(1, "<br>");

            b.OpenComponent<MudTable<NumberInfo>>(2);
            b.AddAttribute(3, "MultiSelection", true);
            b.AddAttribute(4, "ServerData", new Func<TableState, CancellationToken, Task<TableData<NumberInfo>>>((state, token) => MemberServerReload(state)));
            b.AddAttribute(5, "Virtualize", false);
            b.AddAttribute(6, "Dense", true);
            // The page size comes from the site setting here, unlike the recipients table's fixed
            // 10000.
            b.AddAttribute(7, "RowsPerPage", _settingService.GetSetting().RowsPerPage);
            // selectedMember is two-way bound: ticking rows replaces the set through
            // SelectedItemsChanged, and the callback on this component triggers a re-render, so
            // the toolbar's add-selected button appears or disappears.
            b.AddAttribute(8, "SelectedItems", selectedMember);
            b.AddAttribute(9, "SelectedItemsChanged", EventCallback.Factory.Create<HashSet<NumberInfo>>(this, value => selectedMember = value));
            b.AddAttribute(10, "ToolBarContent", (RenderFragment)RenderMemberToolBar);
            // There are six col elements for five header cells because MultiSelection adds a
            // checkbox column, which takes the first 5%.
            b.AddAttribute(11, "ColGroup", (RenderFragment)(cols =>
                cols.AddMarkupContent(0, "<col style=\"width: 5%\">\n<col style=\"width: 15%\">\n<col style=\"width: 15%\">\n<col style=\"width: 10%\">\n<col>\n<col>")));
            b.AddAttribute(12, "HeaderContent", (RenderFragment)(header =>
            {
                AddHeader(header, 0, "會員群");
                AddHeader(header, 1, "姓名");
                AddHeader(header, 2, "性別");
                AddHeader(header, 3, "E-Mail");
                AddHeader(header, 4, "地址");
            }));
            b.AddAttribute(13, "RowTemplate", (RenderFragment<NumberInfo>)(context => row =>
            {
                AddCell(row, 0, "會員群", TextFragment(context.MemberGroupName));
                AddCell(row, 1, "姓名", name =>
                {
                    name.OpenElement(0, "a");
                    name.AddAttribute(1, "target", "_blank");
                    // Each name links to that member's page in a new browser tab, with
                    // NumberInfoId in the path.
                    name.AddAttribute(2, "href", $"/membermanagerent/data/{context.NumberInfoId}");
                    name.AddContent(3, context.Name);
                    name.CloseElement();
                });
                AddCell(row, 2, "性別", TextFragment(context.GenderName));
                AddCell(row, 3, "EMail", TextFragment(context.Email));
                AddCell(row, 4, "地址", TextFragment(context.CompleteAddress));
            }));
            b.AddAttribute(14, "PagerContent", (RenderFragment)AddPager);
            b.AddComponentReferenceCapture(15, component => membertable = (MudTable<NumberInfo>)component);
            b.CloseComponent();
        }

        /// <summary>
        /// Builds the toolbar above the member table: an add-selected button, a spacer pushing the
        /// rest right, a member group select, a gender select and a search button. The selects only
        /// store SelectedMemberGroup and SelectedGender, and the search button runs StartSearch.
        /// </summary>
        private void RenderMemberToolBar(RenderTreeBuilder b)
        {
            // The button exists only while at least one member is selected; with an empty set it
            // is left out of the tree and sequence 0 is skipped, which Blazor allows.
            if (selectedMember.Count > 0)
            {
                AddButton(b, 0, Color.Info, EventCallback.Factory.Create<MouseEventArgs>(this, AddListByMember), "加入選取會員");
            }

            b.OpenComponent<MudSpacer>(1);
            b.CloseComponent();

            b.OpenComponent<MudSelect<Guid>>(2);
            b.AddAttribute(3, "Class", "mr-5");
            b.AddAttribute(4, "Label", "會員群");
            b.AddAttribute(5, "Variant", Variant.Outlined);
            b.AddAttribute(6, "Margin", Margin.Dense);
            b.AddAttribute(7, "AnchorOrigin", Origin.BottomCenter);
            b.AddAttribute(8, "Value", SelectedMemberGroup);
            b.AddAttribute(9, "ValueChanged", EventCallback.Factory.Create<Guid>(this, value => SelectedMemberGroup = value));
            b.AddAttribute(10, "ChildContent", (RenderFragment)(groups =>
            {
                // Guid.Empty is the value of the option for all member groups.
                AddSelectItem(groups, 0, Guid.Empty, "全部");
                foreach (var item in _optionsService.GetMemberGroups())
                {
                    AddSelectItem(groups, 1, item.MemberGroupId, item.MemberGroupName);
                }
            }));
            b.CloseComponent();

            b.OpenComponent<MudSelect<int>>(11);
            b.AddAttribute(12, "Class", "mr-5");
            b.AddAttribute(13, "Label", "性別");
            b.AddAttribute(14, "Variant", Variant.Outlined);
            b.AddAttribute(15, "Margin", Margin.Dense);
            b.AddAttribute(16, "AnchorOrigin", Origin.BottomCenter);
            b.AddAttribute(17, "Value", SelectedGender);
            b.AddAttribute(18, "ValueChanged", EventCallback.Factory.Create<int>(this, value => SelectedGender = value));
            b.AddAttribute(19, "ChildContent", (RenderFragment)(genders =>
            {
                // The gender values are not in display order: -1 is the option for all, followed
                // by 1, 2 and 0, while sequence numbers 0 to 3 only track each option's position.
                AddSelectItem(genders, 0, -1, "全部");
                AddSelectItem(genders, 1, 1, "男");
                AddSelectItem(genders, 2, 2, "女");
                AddSelectItem(genders, 3, 0, "其他");
            }));
            b.CloseComponent();

            AddButton(b, 20, Color.Primary, EventCallback.Factory.Create<MouseEventArgs>(this, StartSearch), "查詢");
        }

        /// <summary>
        /// The second tab holds a multi-select of months 1 to 12 bound to SelectedMonth and a
        /// button that runs AddBirthdayList.
        /// </summary>
        private void RenderBirthdayTab(RenderTreeBuilder b)
        {
            b.OpenComponent<MudGrid>(0);
            b.AddAttribute(1, "ChildContent", (RenderFragment)(grid =>
            {
                AddItem(grid, 0, null, 5, 5, month =>
                {
                    month.OpenComponent<MudSelect<int>>(0);
                    month.AddAttribute(1, "Label", "生日月份");
                    month.AddAttribute(2, "MultiSelection", true);
                    month.AddAttribute(3, "SelectedValues", SelectedMonth);
                    month.AddAttribute(4, "SelectedValuesChanged", EventCallback.Factory.Create<IEnumerable<int>>(this, value => SelectedMonth = value));
                    month.AddAttribute(5, "ChildContent", (RenderFragment)(months =>
                    {
                        // Each month becomes an option whose value is its number and whose text is
                        // that number followed by 月, e.g. 3 gives 3月. All twelve share sequence 0,
                        // the loop pattern Blazor accepts.
                        for (var i = 1; i <= 12; i++)
                        {
                            var item = i;
                            AddSelectItem(months, 0, item, $"{item}月");
                        }
                    }));
                    month.CloseComponent();
                });
                AddItem(grid, 1, null, 2, 2, action =>
                    AddButton(action, 0, Color.Info, EventCallback.Factory.Create<MouseEventArgs>(this, AddBirthdayList), "增加名單"),
                    "vertical-align:middle");
            }));
            b.CloseComponent();
        }

        /// <summary>
        /// The third tab holds a MudForm with a required email field, a required contact name field
        /// and a button that runs AddList1.
        /// </summary>
        private void RenderManualTab(RenderTreeBuilder b)
        {
            b.OpenComponent<MudForm>(0);
            // The form reports its validity into success and its messages into errors through
            // two-way binding, so both follow the latest field validation.
            b.AddAttribute(1, "IsValid", success);
            b.AddAttribute(2, "IsValidChanged", EventCallback.Factory.Create<bool>(this, value => success = value));
            b.AddAttribute(3, "Errors", errors);
            b.AddAttribute(4, "ErrorsChanged", EventCallback.Factory.Create<string[]>(this, value => errors = value));
            b.AddAttribute(5, "ChildContent", (RenderFragment)(formContent =>
            {
                formContent.OpenComponent<MudGrid>(0);
                formContent.AddAttribute(1, "ChildContent", (RenderFragment)(grid =>
                {
                    AddItem(grid, 0, null, 5, 5, field =>
                    {
                        field.OpenComponent<MudTextField<string>>(0);
                        field.AddAttribute(1, "InputType", InputType.Email);
                        field.AddAttribute(2, "Label", "E-Mail");
                        field.AddAttribute(3, "Placeholder", "輸入EMAIL");
                        field.AddAttribute(4, "Variant", Variant.Outlined);
                        field.AddAttribute(5, "Style", "width: 100%");
                        field.AddAttribute(6, "Required", true);
                        field.AddAttribute(7, "RequiredError", "Email必填");
                        // Email format is checked with the DataAnnotations EmailAddressAttribute,
                        // using the custom message; an empty value is reported by Required
                        // instead.
                        field.AddAttribute(8, "Validation", new EmailAddressAttribute() { ErrorMessage = "Email格式錯誤" });
                        field.AddAttribute(9, "Value", InputEmail);
                        field.AddAttribute(10, "ValueChanged", EventCallback.Factory.Create<string>(this, value => InputEmail = value));
                        field.CloseComponent();
                    });
                    AddItem(grid, 1, null, 5, 5, field =>
                    {
                        field.OpenComponent<MudTextField<string>>(0);
                        field.AddAttribute(1, "Label", "聯絡人");
                        field.AddAttribute(2, "Placeholder", "輸入聯絡人");
                        field.AddAttribute(3, "Variant", Variant.Outlined);
                        field.AddAttribute(4, "Style", "width: 100%");
                        field.AddAttribute(5, "Required", true);
                        field.AddAttribute(6, "RequiredError", "聯絡人必填");
                        field.AddAttribute(7, "Value", InputName);
                        field.AddAttribute(8, "ValueChanged", EventCallback.Factory.Create<string>(this, value => InputName = value));
                        field.CloseComponent();
                    });
                    AddItem(grid, 2, null, 2, 2, action =>
                        AddButton(action, 0, Color.Info, EventCallback.Factory.Create<MouseEventArgs>(this, AddList1), "增加名單"),
                        "vertical-align:middle");
                }));
                formContent.CloseComponent();
            }));
            // The form reference is captured into form after render, so it stays null until this
            // tab's content has rendered.
            b.AddComponentReferenceCapture(6, component => form = (MudForm)component);
            b.CloseComponent();
        }

        private void RenderFooterButtons(RenderTreeBuilder b)
        {
            // The send button runs Sch and is disabled whenever IsSendDisabled returns true; that
            // check runs again on every render.
            AddButton(b, 0, Color.Info, EventCallback.Factory.Create<MouseEventArgs>(this, Sch), "寄送", disabled: IsSendDisabled());
            AddButton(b, 1, Color.Secondary, EventCallback.Factory.Create<MouseEventArgs>(this, () => { _navigation.NavigateTo("/sendjob", false); }), "返回", cssClass: "mx-2");
        }

        /// <summary>
        /// Both tables share this pager, with page size choices taken from _optionsService.
        /// </summary>
        private void AddPager(RenderTreeBuilder b)
        {
            b.OpenComponent<MudTablePager>(0);
            b.AddAttribute(1, "PageSizeOptions", _optionsService.GetPageCount());
            b.CloseComponent();
        }

        /// <summary>
        /// Wraps a string as a fragment that writes it as encoded text at sequence 0, so values
        /// from data are shown as text and not parsed as HTML.
        /// </summary>
        private static RenderFragment TextFragment(string text) => b => b.AddContent(0, text);

        /// <summary>
        /// Adds a filled MudButton inside its own region at the given sequence, so its inner
        /// numbers 0 to 6 cannot clash with siblings. Disabled and Class are set only when given,
        /// so a null disabled leaves the button's default in place rather than forcing false.
        /// </summary>
        private static void AddButton(RenderTreeBuilder b, int sequence, Color color, EventCallback<MouseEventArgs> onClick, string text, bool? disabled = null, string cssClass = null)
        {
            b.OpenRegion(sequence);
            b.OpenComponent<MudButton>(0);
            b.AddAttribute(1, "Variant", Variant.Filled);
            b.AddAttribute(2, "Color", color);
            b.AddAttribute(3, "OnClick", onClick);
            // Skipping attribute 4 or 5 is allowed because the sequence numbers that remain still
            // rise.
            if (disabled.HasValue)
            {
                b.AddAttribute(4, "Disabled", disabled.Value);
            }
            if (cssClass != null)
            {
                b.AddAttribute(5, "Class", cssClass);
            }
            b.AddAttribute(6, "ChildContent", TextFragment(text));
            b.CloseComponent();
            b.CloseRegion();
        }

        /// <summary>
        /// Adds a MudItem in its own region and sets each breakpoint width only when it has a
        /// value; for example, passing null, 5, 5 sets sm and md to 5 and leaves xs at the
        /// component default.
        /// </summary>
        private static void AddItem(RenderTreeBuilder b, int sequence, int? xs, int? sm, int? md, RenderFragment content, string style = null)
        {
            b.OpenRegion(sequence);
            b.OpenComponent<MudItem>(0);
            if (xs.HasValue)
            {
                b.AddAttribute(1, "xs", xs.Value);
            }
            if (sm.HasValue)
            {
                b.AddAttribute(2, "sm", sm.Value);
            }
            if (md.HasValue)
            {
                b.AddAttribute(3, "md", md.Value);
            }
            if (style != null)
            {
                b.AddAttribute(4, "Style", style);
            }
            b.AddAttribute(5, "ChildContent", content);
            b.CloseComponent();
            b.CloseRegion();
        }

        /// <summary>
        /// Puts the content inside an outlined paper with pa-5 padding, in its own region.
        /// </summary>
        private static void AddPaper(RenderTreeBuilder b, int sequence, RenderFragment content)
        {
            b.OpenRegion(sequence);
            b.OpenComponent<MudPaper>(0);
            b.AddAttribute(1, "Class", "pa-5");
            b.AddAttribute(2, "Outlined", true);
            b.AddAttribute(3, "ChildContent", content);
            b.CloseComponent();
            b.CloseRegion();
        }

        /// <summary>
        /// Every tab body goes through AddPaper, so all tabs get the same outlined, padded frame.
        /// </summary>
        private static void AddTabPanel(RenderTreeBuilder b, int sequence, string text, RenderFragment content)
        {
            b.OpenRegion(sequence);
            b.OpenComponent<MudTabPanel>(0);
            b.AddAttribute(1, "Text", text);
            b.AddAttribute(2, "ChildContent", (RenderFragment)(panel => AddPaper(panel, 0, content)));
            b.CloseComponent();
            b.CloseRegion();
        }

        /// <summary>
        /// T must match the type of the owning MudSelect&lt;T&gt;, which is why callers pass int or
        /// Guid values of exactly that type.
        /// </summary>
        private static void AddSelectItem<T>(RenderTreeBuilder b, int sequence, T value, string text)
        {
            b.OpenRegion(sequence);
            b.OpenComponent<MudSelectItem<T>>(0);
            b.AddAttribute(1, "Value", value);
            b.AddAttribute(2, "ChildContent", TextFragment(text));
            b.CloseComponent();
            b.CloseRegion();
        }

        /// <summary>
        /// Adds a header cell holding plain text, in its own region.
        /// </summary>
        private static void AddHeader(RenderTreeBuilder b, int sequence, string text)
        {
            b.OpenRegion(sequence);
            b.OpenComponent<MudTh>(0);
            b.AddAttribute(1, "ChildContent", TextFragment(text));
            b.CloseComponent();
            b.CloseRegion();
        }

        /// <summary>
        /// Adds a table cell whose DataLabel is the caption shown next to the value in the stacked
        /// narrow layout; content may be plain text from TextFragment or any other fragment.
        /// </summary>
        private static void AddCell(RenderTreeBuilder b, int sequence, string label, RenderFragment content)
        {
            b.OpenRegion(sequence);
            b.OpenComponent<MudTd>(0);
            b.AddAttribute(1, "DataLabel", label);
            b.AddAttribute(2, "ChildContent", content);
            b.CloseComponent();
            b.CloseRegion();
        }
    }
}
