/*
 * Admin page that lists members with their current gift voucher amount, filters them by member
 * group, gender and a name or email search, and sends one voucher amount to every selected member.
 * Filter inputs only write component fields; nothing is queried until the search button calls
 * OnSearch, which clears the selection and reruns GetNumbers to rebuild the table's list. The send
 * button, shown only when the gift voucher setting's BackUse flag is on, opens a dialog whose
 * confirm button runs StartGive. StartGive saves one history row per selected member, then
 * schedules Hangfire recount and email jobs for each. Rcount recalculates a single member at once
 * and reloads the list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BrabeTia.Models.Core;
using MudBlazor;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.EntityFrameworkCore;
using BrabeTia.Shares.Shared;
using System.Threading.Tasks;
using BrabeTia.Models.WebSites;
using Serilog;
using BrabeTia.Service.GiftVoucher;
using Hangfire;

namespace BrabeTia.Public.Apps.GiftVoucher
{
    /// <summary>
    /// Only users in the Admin role can open this page at /givegiftvoucher; the markup is written
    /// by hand in BuildRenderTree instead of a .razor template.
    /// </summary>
    [Authorize(Roles = "Admin")]
    [Layout(typeof(MainLayout))]
    [Route("/givegiftvoucher")]
    public class GiveGiftVoucher : BaseComponent
    {
        /// <summary>
        /// Breadcrumb entries passed to PageHeader; nothing in this class adds to the list, so the
        /// header gets an empty one.
        /// </summary>
        protected List<BreadcrumbItem> items = new List<BreadcrumbItem>();
        /// <summary>
        /// Rows shown by the table; GetNumbers replaces the whole list on each load rather than
        /// editing it in place.
        /// </summary>
        protected List<NumberInfo> numberInfos { get; set; } = new List<NumberInfo>();
        /// <summary>
        /// Two-way bound to the table's multi-selection and read by StartGive as the set of members
        /// to credit; OnSearch empties it before each reload.
        /// </summary>
        protected HashSet<NumberInfo> selectedItems = new HashSet<NumberInfo>();
        protected MudTable<NumberInfo> table;
        protected string SearchName { get; set; } = "";
        /// <summary>
        /// Guid.Empty is the value of the "all" option in the group select and makes GetNumbers
        /// skip the group join.
        /// </summary>
        protected Guid SelectedMemberGroup = Guid.Empty;
        /// <summary>
        /// -1 matches the "all" option in the gender select and turns off the gender filter; the
        /// other options are 1, 2 and 0.
        /// </summary>
        protected int SelectedGender = -1;
        protected DialogOptions dialogOptions = new DialogOptions() { FullWidth = true };
        /// <summary>
        /// Drives the send dialog: the give button sets it true, cancel sets it false, and
        /// StartGive sets it false only after a send succeeds.
        /// </summary>
        protected bool visible;
        protected string GiveReason { get; set; } = "";
        protected DateTime? eDate { get; set; } = DateTime.Now;
        protected int eDateType;

        /// <summary>
        /// Sequence numbers are fixed per source position, which Blazor's diffing relies on, so
        /// keep each number tied to its call when changing the tree and never compute them at
        /// runtime.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // Overrides MudBlazor's table container so it does not scroll vertically on its own.
            builder.AddMarkupContent(0, "<style>\n    .mud-table-container {\n        overflow-y: unset;\n    }\n</style>\n");
            builder.OpenComponent<PageHeader>(1);
            builder.AddAttribute(2, "items", items);
            builder.CloseComponent();
            builder.OpenComponent<MudContainer>(4);
            builder.AddAttribute(5, "MaxWidth", MaxWidth.False);
            builder.AddAttribute(6, "Class", "mt-4");
            // Every ChildContent fragment below is a lambda that reads component fields at render
            // time, so each re-render reflects the current filter and dialog state.
            builder.AddAttribute(7, "ChildContent", (RenderFragment)(container =>
            {
                container.OpenComponent<MudCard>(8);
                container.AddAttribute(9, "ChildContent", (RenderFragment)(card =>
                {
                    card.OpenComponent<MudCardContent>(10);
                    card.AddAttribute(11, "ChildContent", (RenderFragment)(cardContent =>
                    {
                        cardContent.OpenComponent<MudGrid>(12);
                        cardContent.AddAttribute(13, "ChildContent", (RenderFragment)(grid =>
                        {
                            grid.OpenComponent<MudItem>(14);
                            grid.AddAttribute(15, "xs", 10);
                            grid.AddAttribute(16, "ChildContent", (RenderFragment)(filterItem =>
                            {
                                filterItem.OpenComponent<MudGrid>(17);
                                filterItem.AddAttribute(18, "Spacing", 1);
                                filterItem.AddAttribute(19, "ChildContent", (RenderFragment)(filters =>
                                {
                                    filters.OpenComponent<MudItem>(20);
                                    filters.AddAttribute(21, "xs", 4);
                                    filters.AddAttribute(22, "ChildContent", (RenderFragment)(groupItem =>
                                    {
                                        groupItem.OpenComponent<MudSelect<Guid>>(23);
                                        groupItem.AddAttribute(24, "Label", "會員群");
                                        groupItem.AddAttribute(25, "Variant", Variant.Outlined);
                                        groupItem.AddAttribute(26, "Margin", Margin.Dense);
                                        groupItem.AddAttribute(27, "AnchorOrigin", Origin.BottomCenter);
                                        groupItem.AddAttribute(28, "Value", SelectedMemberGroup);
                                        // Creating the callback with this as receiver makes Blazor
                                        // re-render this component after the value is stored,
                                        // keeping the select's displayed value in step.
                                        groupItem.AddAttribute(29, "ValueChanged", EventCallback.Factory.Create<Guid>(this, value => SelectedMemberGroup = value));
                                        groupItem.AddAttribute(30, "ChildContent", (RenderFragment)(groupOptions =>
                                        {
                                            groupOptions.OpenComponent<MudSelectItem<Guid>>(31);
                                            groupOptions.AddAttribute(32, "Value", Guid.Empty);
                                            groupOptions.AddAttribute(33, "ChildContent", (RenderFragment)(text => text.AddMarkupContent(34, "全部")));
                                            groupOptions.CloseComponent();
                                            // The group list is fetched from the options service
                                            // on every render; each group reuses sequence numbers
                                            // 35 to 38, just as a foreach in Razor markup would.
                                            foreach (var group in _optionsService.GetMemberGroups())
                                            {
                                                groupOptions.OpenComponent<MudSelectItem<Guid>>(35);
                                                groupOptions.AddAttribute(36, "Value", group.MemberGroupId);
                                                groupOptions.AddAttribute(37, "ChildContent", (RenderFragment)(text => text.AddContent(38, group.MemberGroupName)));
                                                groupOptions.CloseComponent();
                                            }
                                        }));
                                        groupItem.CloseComponent();
                                    }));
                                    filters.CloseComponent();

                                    filters.OpenComponent<MudItem>(40);
                                    filters.AddAttribute(41, "xs", 4);
                                    filters.AddAttribute(42, "ChildContent", (RenderFragment)(genderItem =>
                                    {
                                        genderItem.OpenComponent<MudSelect<int>>(43);
                                        genderItem.AddAttribute(44, "Label", "性別");
                                        genderItem.AddAttribute(45, "Variant", Variant.Outlined);
                                        genderItem.AddAttribute(46, "Margin", Margin.Dense);
                                        genderItem.AddAttribute(47, "AnchorOrigin", Origin.BottomCenter);
                                        genderItem.AddAttribute(48, "Value", SelectedGender);
                                        // Gender values are stored as ints and compared straight
                                        // against NumberInfo.Gender in GetNumbers.
                                        genderItem.AddAttribute(49, "ValueChanged", EventCallback.Factory.Create<int>(this, value => SelectedGender = value));
                                        genderItem.AddAttribute(50, "ChildContent", (RenderFragment)(genderOptions =>
                                        {
                                            genderOptions.OpenComponent<MudSelectItem<int>>(51);
                                            genderOptions.AddAttribute(52, "Value", -1);
                                            genderOptions.AddAttribute(53, "ChildContent", (RenderFragment)(text => text.AddMarkupContent(54, "全部")));
                                            genderOptions.CloseComponent();
                                            genderOptions.OpenComponent<MudSelectItem<int>>(56);
                                            genderOptions.AddAttribute(57, "Value", 1);
                                            genderOptions.AddAttribute(58, "ChildContent", (RenderFragment)(text => text.AddMarkupContent(59, "男")));
                                            genderOptions.CloseComponent();
                                            genderOptions.OpenComponent<MudSelectItem<int>>(61);
                                            genderOptions.AddAttribute(62, "Value", 2);
                                            genderOptions.AddAttribute(63, "ChildContent", (RenderFragment)(text => text.AddMarkupContent(64, "女")));
                                            genderOptions.CloseComponent();
                                            genderOptions.OpenComponent<MudSelectItem<int>>(66);
                                            genderOptions.AddAttribute(67, "Value", 0);
                                            genderOptions.AddAttribute(68, "ChildContent", (RenderFragment)(text => text.AddMarkupContent(69, "其他")));
                                            genderOptions.CloseComponent();
                                        }));
                                        genderItem.CloseComponent();
                                    }));
                                    filters.CloseComponent();

                                    filters.OpenComponent<MudItem>(71);
                                    filters.AddAttribute(72, "xs", 4);
                                    filters.AddAttribute(73, "ChildContent", (RenderFragment)(searchItem =>
                                    {
                                        searchItem.OpenComponent<MudTextField<string>>(74);
                                        searchItem.AddAttribute(75, "Placeholder", "Search");
                                        searchItem.AddAttribute(76, "Adornment", Adornment.Start);
                                        searchItem.AddAttribute(77, "Margin", Margin.Dense);
                                        searchItem.AddAttribute(78, "Variant", Variant.Outlined);
                                        searchItem.AddAttribute(79, "Value", SearchName);
                                        // The search text is kept as typed; GetNumbers matches it
                                        // as a substring of either Name or Email only when it is
                                        // non-empty.
                                        searchItem.AddAttribute(80, "ValueChanged", EventCallback.Factory.Create<string>(this, value => SearchName = value));
                                        searchItem.CloseComponent();
                                    }));
                                    filters.CloseComponent();
                                }));
                                filterItem.CloseComponent();
                            }));
                            grid.CloseComponent();

                            grid.OpenComponent<MudItem>(82);
                            grid.AddAttribute(83, "xs", 2);
                            grid.AddAttribute(84, "ChildContent", (RenderFragment)(searchButtonItem =>
                            {
                                searchButtonItem.OpenComponent<MudButton>(85);
                                searchButtonItem.AddAttribute(86, "Variant", Variant.Filled);
                                searchButtonItem.AddAttribute(87, "Color", Color.Primary);
                                // Searching is explicit: changing a filter does nothing until this
                                // button triggers OnSearch.
                                searchButtonItem.AddAttribute(88, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OnSearch));
                                searchButtonItem.AddAttribute(89, "ChildContent", (RenderFragment)(text => text.AddMarkupContent(90, "查詢")));
                                searchButtonItem.CloseComponent();
                            }));
                            grid.CloseComponent();

                            // The settings service is read on every render, so switching BackUse
                            // changes whether the give button appears on the next render, with no
                            // reload of the page.
                            if (_settingService.GetGiftVoucherSetting().BackUse)
                            {
                                grid.OpenComponent<MudItem>(91);
                                grid.AddAttribute(92, "xs", 2);
                                grid.AddAttribute(93, "ChildContent", (RenderFragment)(giveButtonItem =>
                                {
                                    giveButtonItem.OpenComponent<MudButton>(94);
                                    giveButtonItem.AddAttribute(95, "Variant", Variant.Filled);
                                    giveButtonItem.AddAttribute(96, "Color", Color.Primary);
                                    // Only opens the dialog; no data is touched until the dialog's
                                    // send button is pressed.
                                    giveButtonItem.AddAttribute(97, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => { visible = true; }));
                                    giveButtonItem.AddAttribute(98, "ChildContent", (RenderFragment)(text => text.AddMarkupContent(99, "發送選擇")));
                                    giveButtonItem.CloseComponent();
                                }));
                                grid.CloseComponent();
                            }
                        }));
                        cardContent.CloseComponent();
                    }));
                    card.CloseComponent();
                }));
                container.CloseComponent();

                container.AddMarkupContent(100, "<br>");

                // Items is the in-memory list, so the table and its pager sort and page on the
                // client over everything GetNumbers loaded.
                container.OpenComponent<MudTable<NumberInfo>>(101);
                container.AddAttribute(102, "Items", numberInfos);
                container.AddAttribute(103, "Hover", true);
                container.AddAttribute(104, "Breakpoint", Breakpoint.Sm);
                container.AddAttribute(105, "Loading", false);
                container.AddAttribute(106, "LoadingProgressColor", Color.Info);
                container.AddAttribute(107, "MultiSelection", true);
                container.AddAttribute(108, "SelectedItems", selectedItems);
                // The table hands back its selection set through this callback, and the field is
                // replaced with that set.
                container.AddAttribute(109, "SelectedItemsChanged", EventCallback.Factory.Create<HashSet<NumberInfo>>(this, value => selectedItems = value));
                container.AddAttribute(110, "ToolBarContent", (RenderFragment)(toolBar => { }));
                container.AddAttribute(111, "ColGroup", (RenderFragment)(colGroup =>
                {
                    colGroup.AddMarkupContent(112, "<col>\n            <col>\n            <col>");
                }));
                container.AddAttribute(113, "HeaderContent", (RenderFragment)(header =>
                {
                    header.OpenComponent<MudTh>(114);
                    header.AddAttribute(115, "ChildContent", (RenderFragment)(text => text.AddMarkupContent(116, "會員")));
                    header.CloseComponent();
                    header.OpenComponent<MudTh>(118);
                    header.AddAttribute(119, "ChildContent", (RenderFragment)(text => text.AddContent(120, "Email")));
                    header.CloseComponent();
                    header.OpenComponent<MudTh>(122);
                    header.AddAttribute(123, "ChildContent", (RenderFragment)(text => text.AddMarkupContent(124, "目前購物金")));
                    header.CloseComponent();
                    header.OpenComponent<MudTh>(126);
                    header.AddAttribute(127, "ChildContent", (RenderFragment)(text => text.AddMarkupContent(128, "動作")));
                    header.CloseComponent();
                }));
                // Each row gets its own NumberInfo as context, which the recount button's lambda
                // captures so the click acts on that row's member.
                container.AddAttribute(129, "RowTemplate", (RenderFragment<NumberInfo>)(context => row =>
                {
                    row.OpenComponent<MudTd>(130);
                    row.AddAttribute(131, "DataLabel", "會員");
                    row.AddAttribute(132, "ChildContent", (RenderFragment)(cell => cell.AddContent(133, context.Name)));
                    row.CloseComponent();
                    row.OpenComponent<MudTd>(135);
                    row.AddAttribute(136, "DataLabel", "Email");
                    row.AddAttribute(137, "ChildContent", (RenderFragment)(cell => cell.AddContent(138, context.Email)));
                    row.CloseComponent();
                    row.OpenComponent<MudTd>(140);
                    row.AddAttribute(141, "DataLabel", "目前購物金");
                    // GiftVoucherAmount is null for members with no GiftVoucher row, and the cell
                    // then renders empty.
                    row.AddAttribute(142, "ChildContent", (RenderFragment)(cell => cell.AddContent(143, context.GiftVoucherAmount)));
                    row.CloseComponent();
                    row.OpenComponent<MudTd>(145);
                    row.AddAttribute(146, "DataLabel", "操作");
                    row.AddAttribute(147, "ChildContent", (RenderFragment)(cell =>
                    {
                        // The same BackUse setting gates the per-row recount button, reading the
                        // setting once per row during render.
                        if (_settingService.GetGiftVoucherSetting().BackUse)
                        {
                            cell.OpenComponent<MudTooltip>(148);
                            cell.AddAttribute(149, "Text", "重計");
                            cell.AddAttribute(150, "ChildContent", (RenderFragment)(tooltip =>
                            {
                                tooltip.OpenComponent<MudIconButton>(151);
                                tooltip.AddAttribute(152, "Icon", Icons.Material.Filled.Replay);
                                // Calls Rcount synchronously for this row's member; the reload
                                // happens inside Rcount.
                                tooltip.AddAttribute(153, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Rcount(context)));
                                tooltip.CloseComponent();
                            }));
                            cell.CloseComponent();
                        }
                    }));
                    row.CloseComponent();
                }));
                container.AddAttribute(154, "PagerContent", (RenderFragment)(pager =>
                {
                    pager.OpenComponent<MudTablePager>(155);
                    pager.CloseComponent();
                }));
                container.CloseComponent();

                container.OpenComponent<MudDialog>(157);
                container.AddAttribute(158, "Options", dialogOptions);
                container.AddAttribute(159, "Visible", visible);
                container.AddAttribute(160, "VisibleChanged", EventCallback.Factory.Create<bool>(this, value => visible = value));
                container.AddAttribute(161, "TitleContent", (RenderFragment)(title =>
                {
                    title.OpenComponent<MudText>(162);
                    title.AddAttribute(163, "Typo", Typo.h6);
                    title.AddAttribute(164, "ChildContent", (RenderFragment)(titleText =>
                    {
                        titleText.OpenComponent<MudIcon>(165);
                        titleText.AddAttribute(166, "Icon", Icons.Material.Filled.Edit);
                        titleText.AddAttribute(167, "Class", "mr-3");
                        titleText.CloseComponent();
                        titleText.AddMarkupContent(168, " 發送設定\n            ");
                    }));
                    title.CloseComponent();
                }));
                container.AddAttribute(169, "DialogContent", (RenderFragment)(dialogContent =>
                {
                    // The amount field has a minimum of zero and binds to GiveNumber, which
                    // StartGive copies into every history row it creates.
                    dialogContent.OpenComponent<MudNumericField<decimal>>(170);
                    dialogContent.AddAttribute(171, "Placeholder", "發送金額");
                    dialogContent.AddAttribute(172, "Variant", Variant.Outlined);
                    dialogContent.AddAttribute(173, "Min", decimal.Zero);
                    dialogContent.AddAttribute(174, "HideSpinButtons", true);
                    dialogContent.AddAttribute(175, "Value", GiveNumber);
                    dialogContent.AddAttribute(176, "ValueChanged", EventCallback.Factory.Create<decimal>(this, value => GiveNumber = value));
                    dialogContent.CloseComponent();
                    dialogContent.OpenComponent<MudTextField<string>>(178);
                    dialogContent.AddAttribute(179, "Placeholder", "發送緣由");
                    dialogContent.AddAttribute(180, "Variant", Variant.Outlined);
                    dialogContent.AddAttribute(181, "Value", GiveReason);
                    dialogContent.AddAttribute(182, "ValueChanged", EventCallback.Factory.Create<string>(this, value => GiveReason = value));
                    dialogContent.CloseComponent();
                }));
                container.AddAttribute(183, "DialogActions", (RenderFragment)(actions =>
                {
                    actions.OpenComponent<MudButton>(184);
                    actions.AddAttribute(185, "Variant", Variant.Filled);
                    actions.AddAttribute(186, "Color", Color.Primary);
                    // StartGive runs asynchronously; the dialog stays open until it succeeds, so
                    // after a failure the admin can press send again with the same inputs.
                    actions.AddAttribute(187, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, StartGive));
                    actions.AddAttribute(188, "Class", "px-10");
                    actions.AddAttribute(189, "ChildContent", (RenderFragment)(text => text.AddMarkupContent(190, "發送")));
                    actions.CloseComponent();
                    actions.OpenComponent<MudButton>(192);
                    actions.AddAttribute(193, "Variant", Variant.Filled);
                    actions.AddAttribute(194, "Color", Color.Primary);
                    actions.AddAttribute(195, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => { visible = false; }));
                    actions.AddAttribute(196, "Class", "px-10");
                    actions.AddAttribute(197, "ChildContent", (RenderFragment)(text => text.AddMarkupContent(198, "取消")));
                    actions.CloseComponent();
                }));
                container.CloseComponent();
            }));
            builder.CloseComponent();
        }

        /// <summary>
        /// First load uses the default filters, an empty search, all groups and all genders, so
        /// every member with a matching user row is listed.
        /// </summary>
        protected override void OnInitialized()
        {
            GetNumbers();
        }
        /// <summary>
        /// Builds one EF query from the current filter fields and runs it once, replacing
        /// numberInfos with new, untracked NumberInfo objects carrying the member's voucher amount.
        /// </summary>
        protected void GetNumbers()
        {
            // A short-lived context from the factory is used and disposed here, so the returned
            // objects are detached from any context.
            using var _db = _dbContextFactory.CreateDbContext();
            // The inner join on NumberInfoId equal to UserInfo.MemberId keeps only members that
            // have a UserInfo row; members without one never appear, whatever the filters.
            IQueryable<NumberInfo> query = _db.NumberInfo.Join(_db.UserInfo, a => a.NumberInfoId, b => b.MemberId, (a, b) => a).AsQueryable();

            if (!String.IsNullOrEmpty(SearchName))
            {
                // EF translates Contains to a SQL substring match, applied to both Name and Email
                // with an OR, so a term found in either field keeps the row.
                query = query.Where(e => e.Name.Contains(SearchName) || e.Email.Contains(SearchName));
            }
            if (SelectedMemberGroup != Guid.Empty)
            {
                // Narrows to members listed in MemberGroupDetail under the selected group:
                // NumberInfoKey is matched to MemberKey, then the detail's group id to the single
                // filtered MemberGroup, and only the member side is kept.
                query = query.Join(_db.MemberGroupDetail, a => a.NumberInfoKey, b => b.MemberKey, (a, b) => new { a, b })
                .Join(_db.MemberGroup.Where(e => e.MemberGroupId == SelectedMemberGroup).AsQueryable(), h => h.b.MemberGroupId, c => c.MemberGroupId, (h, c) => h.a).AsQueryable();
            }
            if (SelectedGender != -1)
            {
                // Applied only when a specific gender is chosen; -1 skips this step.
                query = query.Where(e => e.Gender == SelectedGender);
            }
            // GroupJoin with DefaultIfEmpty works as a left join to GiftVoucher on NumberInfoKey
            // and MemberKey: a member with no voucher row still yields one row with a null amount,
            // and each matching voucher row yields one row. The projection copies member fields
            // into a fresh NumberInfo and adds the amount; ToList runs the query here.
            numberInfos = query.GroupJoin(_db.GiftVoucher, a => a.NumberInfoKey, b => b.MemberKey, (a, g) => new { a, g }).AsQueryable().SelectMany(e => e.g.DefaultIfEmpty(), (e, p) =>
             new NumberInfo{
                Name = e.a.Name,
                Address = e.a.Address,
                CreatedBy = e.a.CreatedBy,
                Birth = e.a.Birth,
                Bouns = e.a.Bouns,
                City = e.a.City,
                Zone = e.a.Zone,
                Fax = e.a.Fax,
                Email= e.a.Email,
                CreatedTime = e.a.CreatedTime,
                NewsLetter = e.a.NewsLetter,
                Gender =e.a.Gender, 
                NumberInfoId= e.a.NumberInfoId,
                NumberInfoKey = e.a.NumberInfoKey,
                Tel = e.a.Tel,
                Tel2 = e.a.Tel2,
                Name2 = e.a.Name2,
                ResetDateTime = e.a.ResetDateTime,
                GiftVoucherAmount = (decimal?)p.GiftVoucherAmount
            }).AsNoTracking().ToList();
        }
        /// <summary>
        /// Clearing the selection first keeps StartGive from sending to members picked under
        /// earlier filters; StateHasChanged then redraws the table with the new list.
        /// </summary>
        protected void OnSearch()
        {
            selectedItems.Clear();
            GetNumbers();
            StateHasChanged();
        }
        /// <summary>
        /// Amount given to each selected member; it is not reset after a send, so the dialog shows
        /// the last amount when it is opened again.
        /// </summary>
        protected decimal GiveNumber { get; set; }
        /// <summary>
        /// Writes the voucher history rows in a single save, then schedules background work per
        /// member; the recount itself happens in those jobs, not in this method.
        /// </summary>
        protected async Task StartGive()
        {
            try
            {
                // With nothing selected it only shows an error box; no rows are written and the
                // dialog stays open.
                if (selectedItems.Count <= 0)
                {
                    await _dialogService.ShowMessageBox("Error", "沒有選擇任何會員", "OK");
                }
                else
                {
                    // The current user's id goes into CreatedBy and LastUpdatedBy of each new
                    // history row.
                    var user = _userService.getCurrentUser();
                    using (var _db = _dbContextFactory.CreateDbContext())
                    {
                        #region 新增歷史
                        // Read once per send, so every row in this batch uses the same
                        // GiftVoucherDay.
                        var setting = _settingService.GetGiftVoucherSetting();
                        var vouchers = new List<GiftVoucherHistory>();
                        foreach (var item in selectedItems)
                        {
                            // The expiry is the local eDate, which shadows the eDate property, set
                            // to the end of the day GiftVoucherDay days from now. Example: sent at
                            // 10:15 with GiftVoucherDay 30, eDate is 23:59:59 on the calendar day
                            // 30 days later and sDate is 10:15 today.
                            var today = DateTime.Now;
                            var eDate = today.AddDays(setting.GiftVoucherDay).Date + new TimeSpan(23, 59, 59);
                            vouchers.Add(new GiftVoucherHistory
                            {
                                sDate = today,
                                eDate = eDate,
                                MemberKey = item.NumberInfoKey,
                                GiftVoucherAmount = GiveNumber,
                                HistoryType = 0,
                                CreatedBy = user.UserInfoId,
                                LastUpdatedBy = user.UserInfoId,
                                LastUpdatedTime = DateTime.Now,
                                CreatedTime = DateTime.Now,
                                GiftVoucherHistoryId = Guid.NewGuid(),
                                IsActive = true,
                                GiftVoucherDay = setting.GiftVoucherDay,
                                GiveReason = GiveReason,
                            });
                        }
                        // All rows are saved together before any job is scheduled, so the jobs can
                        // find their history rows by id once they run.
                        _db.GiftVoucherHistory.AddRange(vouchers);
                        _db.SaveChanges();
                        #endregion

                        #region hangfire 重新計算
                        // Counter used only to stagger the job delays.
                        var i = 0;
                        foreach (var item in vouchers)
                        {
                            // Hangfire serializes the call with the member key captured from this
                            // history row. The delay grows by 100 ms per member: the first
                            // member's jobs run after 1000 ms, the fourth after 1300 ms.
                            BackgroundJob.Schedule<GiftVoucherService>(e => e.ReCountGiftVoucher(item.MemberKey), TimeSpan.FromMilliseconds(1000 + (i * 100)));
                            // The email job gets the same delay as the recount job for that
                            // member, so the code sets no order between those two jobs; the reason
                            // is passed along with the history id.
                            BackgroundJob.Schedule<GiftVoucherService>(e => e.SendGiftVoucherEmail(item.GiftVoucherHistoryId, item.MemberKey, GiveReason), TimeSpan.FromMilliseconds(1000 + (i * 100)));

                            i++;
                        }
                        // Jobs are only queued at this point; sending again would save a second
                        // set of history rows for the same members.
                        await _dialogService.ShowMessageBox("", "發送成功(背景重新計算中，請勿重複發送)。", "OK");
                        #endregion
                    }
                    // Closing here means the dialog only closes after the rows were saved and the
                    // jobs queued.
                    visible = false;
                }
            }
            catch (Exception ex)
            {
                // Any failure, including one after SaveChanges, lands here; rows already saved
                // stay saved and the dialog stays open.
                Log.Error(ex.StackTrace);
                await _dialogService.ShowMessageBox("", "發送失敗", "OK");
            }
        }
        /// <summary>
        /// Recalculates one member's voucher amount through the injected service inside the click,
        /// unlike StartGive's background jobs, then reloads the list through OnSearch so the amount
        /// column shows the new value; that reload also clears the table selection.
        /// </summary>
        protected void Rcount(NumberInfo data)
        {
            _giftVoucherService.ReCountGiftVoucher(data.NumberInfoKey);
            _dialogService.ShowMessageBox("", "已重算", "OK");
            OnSearch();
        }

    }
}
