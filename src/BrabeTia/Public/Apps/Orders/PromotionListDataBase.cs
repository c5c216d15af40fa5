/*
 * Edits one promotion, picked by Id, and manages four lists tied to it: conflicting promotions,
 * product groups, excluded products and A/B zone class pairs. ReLoadMaster loads the promotion
 * into data, or builds a fresh object whose PromotionKey is 0 when no row exists yet. OnSend
 * inserts that row if needed and then bulk-updates its columns. Most list operations key off
 * data.PromotionKey, so several additions are refused until the promotion has been saved and has a
 * key. The ServerReload methods feed the MudTables, and each add or delete reloads its table;
 * writes mostly use short-lived factory contexts, while the table queries and some lookups use the
 * component's _context.
 */
using BrabeTia.Context;
using BrabeTia.Exts;
using BrabeTia.Models;
using BlazorContextMenu;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.EntityFrameworkCore;
using Microsoft.JSInterop;
using MudBlazor;
using Newtonsoft.Json;
using Serilog;
using Z.EntityFramework.Plus;

namespace BrabeTia.Public.Apps.Orders
{
    public class PromotionListDataBase :BaseComponent,IAsyncDisposable {
        #region Parameter
        [Parameter] public int CurrentPage { get; set; }
        [Parameter] public Guid? Id { get; set; } = Guid.Empty;
        [Parameter] public int SoryType { get; set; }
        [Parameter] public string SortLabel { get; set; } = "";
        /// <summary>
        /// Key of the promotion chosen as a conflict target; AddConflict writes it as
        /// ToPromotionKey without checking it.
        /// </summary>
        protected int SeletedPromotionKey { get; set; }
        /// <summary>
        /// Cast to short and stored as the conflict's ExcludeType; ServerReload shows 0 as forced
        /// exclusion and any other value as exclude-only-when-used.
        /// </summary>
        protected int SelectExcludeType { get; set; }
        /// <summary>
        /// Price ceiling for MoneyExcludeAdd: active products with SugesstPrice at or below this
        /// value get excluded.
        /// </summary>
        protected decimal TargetMoney { get; set; }
        /// <summary>
        /// GUID text of the product class whose products ClassExcludeAdd excludes; empty means
        /// ClassExcludeAdd does nothing.
        /// </summary>
        public string StrTargetProductClassId { get; set; } = null!;
        #endregion
        #region 變數
        protected MudForm form = null!;
        protected bool success;
        protected List<BreadcrumbItem> items = new List<BreadcrumbItem>();
        protected Models.Orders.Promotion data { get; set; } = new Models.Orders.Promotion();
        protected string[] errors = { };
        /// <summary>
        /// Conflict table; Delete and AddConflict reload it after each change.
        /// </summary>
        protected MudTable<Models.Orders.PromotionConflict> table = null!;

        /// <summary>
        /// Every promotion except the one being edited, filled by ReLoadMaster as candidates for
        /// conflicts.
        /// </summary>
        protected List<Models.Orders.Promotion> promotions { get; set; } = new List<Models.Orders.Promotion>();
        protected string SearchProductGroupNo { get; set; } = "";
        protected string SearchExcludeNo { get; set; } = "";
        protected MudTable<Models.Orders.PromotinToProductGroup> table2 = null!;
        protected MudTable<Models.Orders.PromotionExcludes> table3 = null!;
        Task<IJSObjectReference>? _module;
        protected MudTable<Models.Orders.PromotionPair> table4 = null!;
        /// <summary>
        /// The import runs only on first access and the task is cached in _module, so the script
        /// loads at most once and DisposeAsync knows whether there is anything to release.
        /// </summary>
        private Task<IJSObjectReference> Module => _module ??= _jSRuntime.InvokeAsync<IJSObjectReference>("import", "/uploads/js/adminfunctions.js").AsTask();
        #endregion
        #region 初始化
        protected override void OnInitialized() {
            // The argument 90 is passed to GetBreadcrumbItem as given.
            items = _commonService.GetBreadcrumbItem(90);
            // Loads the promotion synchronously during initialization so data is set before the
            // first render.
            ReLoadMaster();
            base.OnInitialized();
        }
        #endregion
        #region 功能
        protected void ReLoadMaster() {
            // A fresh context per call keeps this read apart from the component's _context.
            using var _context = _dbContextFactory.CreateDbContext();
            // Projects only the editable columns. StrProductClassId turns the nullable class id
            // into lower-case text, or an empty string when it is null, so it can be bound as
            // text. If no row matches, a new Promotion carrying only Id is used; its PromotionKey
            // stays 0, which the add methods treat as not saved yet.
            data = _context.Promotion.AsNoTracking().Where(e => e.PromotionId == Id).Select(a => new Models.Orders.Promotion {
                SDate = a.SDate,
                EDate = a.EDate,
                ShowType = a.ShowType,
                CouponLevel = a.CouponLevel,
                CouponType = a.CouponType,
                DiscountType = a.DiscountType,
                IsCoupon = a.IsCoupon,
                ProductRecord = a.ProductRecord,
                PromotionName = a.PromotionName,
                PromotionNo = a.PromotionNo,
                TargetUrl = a.TargetUrl,
                PromotionId = a.PromotionId,
                PromotionKey = a.PromotionKey,
                DiscountNumber = a.DiscountNumber,
                TargetNumber = a.TargetNumber,
                ExcuteSeq = a.ExcuteSeq,
                TargetNum = a.TargetNum,
                CouponNo = a.CouponNo,
                CouponStartUp = a.CouponStartUp,
                CouponCount = a.CouponCount,
                LimitedCount = a.LimitedCount,
                LimitedTotalCount = a.LimitedTotalCount,
                CountWithDiscountBefore = a.CountWithDiscountBefore,
                ProductClassId = a.ProductClassId,
                StrProductClassId = a.ProductClassId.HasValue? a.ProductClassId.ToString().ToLower() : "",
                ExcludeType = a.ExcludeType
            }).FirstOrDefault() ?? new Models.Orders.Promotion { PromotionId = Id.Value };
            // Runs after data is set, so the current promotion is excluded; for an unsaved
            // promotion, data.PromotionId is Id, which matches no row, so every promotion is
            // listed.
            promotions = _context.Promotion.Where(e => e.PromotionId != data.PromotionId).ToList();
            // Needed because OnSend also calls this method after a save, outside the normal render
            // cycle.
            StateHasChanged();
        }
        protected async Task OnSend() { 
            await form.Validate(); 
            // Saving only goes ahead when no validation errors are left.
            if (errors.Length < 1) {
                await using var _context = new BrabeTiaContext(_dbOptions);
                try {
                    var user = _userService.getCurrentUser();
                    var mdata = _context.Promotion
                    .AsNoTracking()
                    .Where(e => e.PromotionId == Id)
                    .FirstOrDefault();
                    // Inserts a bare row with only id and creator fields when the promotion
                    // doesn't exist yet; all other columns are written by the bulk update below.
                    if (mdata is null) {
                        mdata = new Models.Orders.Promotion { PromotionId = Id.Value, CreatedBy = user.UserInfoId,  CreatedTime = DateTime.Now };
                        _context.Promotion.Add(mdata);
                    }
                    // The insert must be committed here because the Z.EntityFramework.Plus Update
                    // below runs a direct UPDATE against database rows and would match nothing for
                    // a row that is only tracked.
                    _context.SaveChanges();
                    // Copies the stored key into data so the list operations see a non-zero key
                    // after the first save.
                    data.PromotionKey = mdata.PromotionKey;
                    if (!string.IsNullOrEmpty(data.StrProductClassId)) {
                        // Guid.Parse throws on text that isn't a GUID; the catch below then
                        // reports failure. Empty text leaves ProductClassId unchanged.
                        data.ProductClassId = Guid.Parse(data.StrProductClassId);
                    }
                    // Updates every row with this PromotionId in one statement. CouponTypeName is
                    // looked up by CouponType at save time, and a missing key throws into the
                    // catch.
                    _context.Promotion.Where(e => e.PromotionId == Id).Update(e => new Models.Orders.Promotion {
                        SDate = data.SDate,
                        EDate = data.EDate,
                        ShowType = data.ShowType,
                        CouponLevel= data.CouponLevel,
                        CouponType= data.CouponType,
                        CouponTypeName = _optionsService.GetCouponTypes()[data.CouponType],
                        DiscountType= data.DiscountType,
                        IsCoupon=data.IsCoupon,
                        ProductRecord=data.ProductRecord,
                        PromotionName=data.PromotionName,
                        PromotionNo=data.PromotionNo,
                        TargetUrl=data.TargetUrl,
                        DiscountNumber=data.DiscountNumber,
                        TargetNumber=data.TargetNumber,
                        ExcuteSeq = data.ExcuteSeq,
                        TargetNum = data.TargetNum,
                        LastUpdateBy = user.UserInfoId,
                        LastUpdateTime = DateTime.Now,
                        CouponCount=data.CouponCount,
                        CouponStartUp=data.CouponStartUp,
                        CouponNo=data.CouponNo,
                        LimitedCount=data.LimitedCount,
                        LimitedTotalCount = data.LimitedTotalCount,
                        CountWithDiscountBefore = data.CountWithDiscountBefore,
                        ProductClassId = data.ProductClassId
                    }) ;
                    _context.SaveChanges();
                    // Reloads from the database so the form shows what was actually stored,
                    // including the derived StrProductClassId.
                    ReLoadMaster();
                    await _dialogService.ShowMessageBox("", "完成", "OK"); 
                }
                catch (Exception e) {
                    // Logs the exception with an empty message before telling the user the save
                    // failed.
                    Log.Error(e, "");
                    await _dialogService.ShowMessageBox("", "失敗", "OK");
                }
            }
        }
        protected async Task<TableData<Models.Orders.PromotionConflict>> ServerReload(TableState state) {
            // Joins each conflict to the promotion it points at through ToPromotionKey to get that
            // promotion's name. Conflicts whose target promotion no longer exists drop out of the
            // inner join. Example: ExcludeType 1 shows as 有使用才排除, and 0 shows as 強制排除.
            var data = _context.PromotionConflict.Join(_context.Promotion, a => a.ToPromotionKey, b => b.PromotionKey, (a, b) => new { a, b })
                .Where(e => e.a.PromotionKey == this.data.PromotionKey)
                .Select(a => new Models.Orders.PromotionConflict {
                    ExcludePromotionName = a.b.PromotionName,
                    PromotionKey = a.a.PromotionKey,
                    PromotionConflictKey = a.a.PromotionConflictKey,
                    ToPromotionKey = a.a.ToPromotionKey,
                    ExcludeType = a.a.ExcludeType,
                    ExcludeTypeName = a.a.ExcludeType == 0 ? "強制排除" : "有使用才排除"
                }).ToMudTableDataAsync(state);
            return await data;
        }
        protected void Delete(Models.Orders.PromotionConflict data) {
            using var _context = _dbContextFactory.CreateDbContext();
            // The bulk Delete runs immediately against the database, removing the conflict by its
            // key.
            _context.PromotionConflict.Where(e => e.PromotionConflictKey == data.PromotionConflictKey).Delete();
            _context.SaveChanges();
            table.ReloadServerData();
        }
        protected void AddConflict() {
            using var _context = _dbContextFactory.CreateDbContext();
            var promotion = _context.Promotion.Where(e => e.PromotionId == Id).FirstOrDefault();
            var item = _context.Promotion.Where(e => e.PromotionKey == SeletedPromotionKey).FirstOrDefault();
            if (promotion is not null) {
                // The conflict is written against the key of the promotion found by Id in the
                // database, not against data, so an unsaved promotion cannot get conflicts.
                _context.PromotionConflict.Add(new Models.Orders.PromotionConflict { PromotionKey = promotion.PromotionKey, ToPromotionKey = SeletedPromotionKey, ExcludeType = (short)SelectExcludeType });
                _context.SaveChanges();
            }
            else {
                // Asks the user to save the promotion first; the table is still reloaded below.
                _dialogService.ShowMessageBox("", "請先儲存未新增的優惠", "OK");
            }
            table.ReloadServerData();
        }

        protected async Task AddGroupProduct(string GroupNo) { 

            var user = _userService.getCurrentUser();
            using var context = _dbContextFactory.CreateDbContext();
            // The group number is looked up for the current culture's LCID only, using _context;
            // the insert goes through the local context.
            var product = _context.ProductGroup
                .Where(e => e.ProductGroupNo == GroupNo && e.LCID== System.Globalization.CultureInfo.CurrentCulture.LCID).FirstOrDefault();
            if (product != null) {
                // The unsaved-promotion check only runs once the group has been found, so an
                // unknown group number reports not found even before saving.
                if(data.PromotionKey==0) { await _dialogService.ShowMessageBox("", "請先儲存後再新增", "OK"); return; }
                // Snapshots the group's name into the link row, so later renames of the group
                // don't change it. The same group can be added more than once.
                context.PromotinToProductGroup.Add(new Models.Orders.PromotinToProductGroup { 
                    IsActive=true,
                    CreatedBy = user.UserInfoId,
                    CreatedTime = DateTime.Now,
                    LastUpdateBy = user.UserInfoId,
                    LastUpdateTime = DateTime.Now,
                    ProductGroupNo = GroupNo,
                    ProductGroupName = product.ProductGroupName,
                    PromotionKey = data.PromotionKey
                });
                context.SaveChanges();
                await table2.ReloadServerData();
            }else{
                await _dialogService.ShowMessageBox("", "查無品項", "OK");
            }
        }
        protected async Task<TableData<Models.Orders.PromotinToProductGroup>> ServerReload2(TableState state) {
            // Lists the groups linked to the current promotion's key, oldest first.
            var data =  _context.PromotinToProductGroup
                .Where(e=>e.PromotionKey == this.data.PromotionKey)
                .OrderBy(e => e.CreatedTime).ToMudTableDataAsync(state);
            
            return await data;
        }
        protected async Task DelGroup(Models.Orders.PromotinToProductGroup data) {
            var user = _userService.getCurrentUser();
            using var _context = _dbContextFactory.CreateDbContext();
            // Deletes by the link row's own key and leaves the product group itself untouched.
            _context.PromotinToProductGroup.Where(e => e.PromotinToProductGroupKey == data.PromotinToProductGroupKey).Delete();
            _context.SaveChanges();
            await table2.ReloadServerData();
            
        }

        protected async Task<TableData<Models.Orders.PromotionExcludes>> ServerReload3(TableState state) {
            // Lists the exclusions for the current promotion's key in the order they were created.
            var data = _context.PromotionExcludes
                .Where(e => e.PromotionKey == this.data.PromotionKey)
                .OrderBy(e => e.CreatedTime).ToMudTableDataAsync(state);

            return await data;
        }


        protected async Task DelExclude(Models.Orders.PromotionExcludes data) {
            var user = _userService.getCurrentUser();
            using var _context = _dbContextFactory.CreateDbContext();
            // Removes one exclusion row by its key, then the exclusions table reloads.
            _context.PromotionExcludes.Where(e => e.PromotionExcludesKey == data.PromotionExcludesKey).Delete();
            _context.SaveChanges();
            await table3.ReloadServerData();

        }

        protected async Task AddExclude(string ExcludeNo) {
            // The save check comes before any lookup, unlike AddGroupProduct.
            if (data.PromotionKey == 0) { await _dialogService.ShowMessageBox("", "請先儲存後再新增", "OK"); return; }
            var user = _userService.getCurrentUser();
            using var context = _dbContextFactory.CreateDbContext();
            // ExcludeNo is tried as a product group in the current culture first, then as a
            // product number. Each branch stores the row with that item's name. Duplicates are not checked here.
            var product = _context.ProductGroup
                .Where(e => e.ProductGroupNo == ExcludeNo && e.LCID == System.Globalization.CultureInfo.CurrentCulture.LCID).FirstOrDefault();
            if (product != null) {
                
                context.PromotionExcludes.Add(new Models.Orders.PromotionExcludes {
                    IsActive = true,
                    CreatedBy = user.UserInfoId,
                    CreatedTime = DateTime.Now,
                    LastUpdateBy = user.UserInfoId,
                    LastUpdateTime = DateTime.Now,
                    ExcludeNo = ExcludeNo,
                    ExcludeName = product.ProductGroupName,
                    PromotionKey = data.PromotionKey  
                });
            }
            else if (_context.Product.Where(e => e.ProductNo == ExcludeNo).FirstOrDefault() != null) {
                context.PromotionExcludes.Add(new Models.Orders.PromotionExcludes {
                    IsActive = true,
                    CreatedBy = user.UserInfoId,
                    CreatedTime = DateTime.Now,
                    LastUpdateBy = user.UserInfoId,
                    LastUpdateTime = DateTime.Now,
                    ExcludeNo = ExcludeNo,
                    ExcludeName = _context.Product.First(e => e.ProductNo == ExcludeNo).ProductName,
                    PromotionKey = data.PromotionKey
                });
            }
            else {
                await _dialogService.ShowMessageBox("", "查無品項", "OK");
            }
            // Clears the search box in all branches, including when nothing was found.
            SearchExcludeNo = "";
            // Commits the added row, if there is one; when nothing matched, nothing was added.
            context.SaveChanges();
            await table3.ReloadServerData();
        }

        protected async Task MoneyExcludeAdd() {
            var user = _userService.getCurrentUser();
            await using var _context = _dbContextFactory.CreateDbContext();
            // Example: with TargetMoney 100, an active product at 80 is picked and one at 120 is
            // not; inactive products are never picked.
            var List = _context.Product.Where(e => e.SugesstPrice <= TargetMoney && e.IsActive).ToList();
            // Existing exclusions are loaded once, so a product number already excluded for this
            // promotion is skipped rather than added twice.
            var pro = _context.PromotionExcludes.Where(e => e.PromotionKey == data.PromotionKey).ToList();
            foreach(var item in List) { 
                if(pro.Where(e=> e.ExcludeNo == item.ProductNo).Count() <= 0) {
                    _context.PromotionExcludes.Add(new Models.Orders.PromotionExcludes {
                        IsActive = true,
                        CreatedBy = user.UserInfoId,
                        CreatedTime = DateTime.Now,
                        LastUpdateBy = user.UserInfoId,
                        LastUpdateTime = DateTime.Now,
                        ExcludeNo = item.ProductNo,
                        ExcludeName = item.ProductName,
                        PromotionKey = data.PromotionKey
                    });
                }
            }
            // All new exclusions are committed in one SaveChanges.
            _context.SaveChanges();
            await table3.ReloadServerData();
        }

        protected async Task ClassExcludeAdd() {
            if (!string.IsNullOrEmpty(StrTargetProductClassId)) {
                // Guid.Parse throws FormatException if the text is not a GUID.
                var ClassId = Guid.Parse(StrTargetProductClassId);
                await using var _context = _dbContextFactory.CreateDbContext();
                // Active products linked to the class through ProductToClass; the product side of
                // each joined pair is kept.
                var List = _context.Product.Join(_context.ProductToClass,a=>a.ProductId, b=>b.ProductId,(a,b)=>new { a,b}).Where(e => e.a.IsActive && e.b.ProductClassId== ClassId).Select(e=>e.a).ToList();
                var pro = _context.PromotionExcludes.Where(e => e.PromotionKey == data.PromotionKey).ToList();
                var user = _userService.getCurrentUser();
                foreach (var item in List) {
                    // Same duplicate check as MoneyExcludeAdd, against exclusions that existed
                    // before this call.
                    if (pro.Where(e => e.ExcludeNo == item.ProductNo).Count() <= 0) {
                        _context.PromotionExcludes.Add(new Models.Orders.PromotionExcludes {
                            IsActive = true,
                            CreatedBy = user.UserInfoId,
                            CreatedTime = DateTime.Now,
                            LastUpdateBy = user.UserInfoId,
                            LastUpdateTime = DateTime.Now,
                            ExcludeNo = item.ProductNo,
                            ExcludeName = item.ProductName,
                            PromotionKey = data.PromotionKey
                        });
                    }
                }
                _context.SaveChanges();
                await table3.ReloadServerData();
            }
        }
        #region AB區綁定即分類
        /// <summary>
        /// Zone selector; it filters ServerReload4 and is stored as ZoneType on new pairs.
        /// </summary>
        protected int ABType { get; set; }
        protected string ProductClassId { get; set; } = "";
        protected void ABTypeChanged(int data) {
            // Sets the zone before the reload so the table queries the new zone.
            ABType = data;
            table4.ReloadServerData();
        }
        protected async void ABTypeSend() { 
            // Unlike the other list additions, the pair is also tied to the promotion through
            // PromotionId = Id as well as PromotionKey.
            if(data.PromotionKey==0) { await _dialogService.ShowMessageBox("", "請先儲存後再做新增", "OK"); return; }
            if (!string.IsNullOrEmpty(ProductClassId)) {
                var user = _userService.getCurrentUser();
                using var _context = _dbContextFactory.CreateDbContext();
                // Guid.Parse throws if the selected class text is not a GUID.
                var id = Guid.Parse(ProductClassId);
                // Each pair gets a new PromotionPairId, and the zone is whatever ABType holds at
                // the time of the send.
                _context.PromotionPair.Add(new Models.Orders.PromotionPair { 
                    ProductClassId = id, 
                    PromotionId = Id, 
                    PromotionKey = data.PromotionKey, 
                    PromotionPairId = Guid.NewGuid(), 
                    ZoneType = ABType ,
                    CreatedBy = user.UserInfoId,
                    CreatedTime = DateTime.Now,
                    LastUpdateBy = user.UserInfoId,
                    LastUpdateTime = DateTime.Now
                });
                _context.SaveChanges();
                // Cleared only after a successful save, so the same class can't be resent by
                // accident.
                ProductClassId = "";
            }
            await table4.ReloadServerData();
        }

        protected async Task<TableData<Models.Orders.PromotionPair>> ServerReload4(TableState state) {
            // Unlike the other listings, this one filters by PromotionId and the current zone,
            // joins ProductClass for display names and sorts by name; pairs whose class has no
            // ProductClass row drop out.
            var data = _context.PromotionPair.Join(_context.ProductClass, a => a.ProductClassId, b => b.ProductClassId, (a, b) => new { a, b })
                .Where(e => e.a.PromotionId == Id && e.a.ZoneType == ABType)
                .OrderBy(e => e.b.ProductClassName).Select(a => new Models.Orders.PromotionPair {
                    PromotionKey = a.a.PromotionKey,
                    ProductClassId = a.a.ProductClassId,
                    PromotionPairId = a.a.PromotionPairId,
                    PromotionPairKey = a.a.PromotionPairKey,
                    ZoneType = a.a.ZoneType,
                    PromotionId = a.a.PromotionId,
                    ProductClassName = a.b.ProductClassName
                }).ToMudTableDataAsync(state);
            return await data;
        }
        protected async Task DelPair(Models.Orders.PromotionPair data) {
            var user = _userService.getCurrentUser();
            using var _context = _dbContextFactory.CreateDbContext();
            // Deletes the pair by its key, then the pair table reloads for the current zone.
            _context.PromotionPair.Where(e => e.PromotionPairKey == data.PromotionPairKey).Delete();
            _context.SaveChanges();
            await table4.ReloadServerData();
        }
        #endregion
        public async ValueTask DisposeAsync() {
            // Only disposes the JS module if Module was ever accessed; awaiting _module first
            // gives the module reference to release.
            if (_module is not null) {
                await (await _module).DisposeAsync();
            }
        }
        #endregion
    }
}
