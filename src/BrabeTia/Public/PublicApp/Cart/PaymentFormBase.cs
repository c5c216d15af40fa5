/*
 * Drives a checkout form: at initialization it loads the current member, reuses that member's
 * unpaid order with the given number or builds a default one, and loads address options and the
 * member's gift-voucher balance. On first render it restores coupons, promotions, the voucher
 * amount, the checked cart rows and a saved order draft from browser storage, then runs
 * CountDisCount and ReCountShip. CountDisCount walks the promotions by ExcuteSeq, skips
 * conflicting ones, lowers Total, adds up OrderMaster.Discount and rebuilds the promotionString
 * markup. ReCountShip then picks the fee and free-shipping threshold and compares Total against
 * it. The coupon handlers add a promotion and rerun CountDisCount, and ChooseStore saves the state
 * that OnAfterRenderAsync later reads back and deletes.
 */
using BrabeTia.Shares;
using BrabeTia.Tools;
using System.Text.Json;
using BrabeTia.Context;
using BrabeTia.Models.ECPay.Logistics;
using BrabeTia.Models.Core;
using BrabeTia.Models.Orders;
using BrabeTia.Models.WebSites;
using Microsoft.AspNetCore.Components;
using Microsoft.EntityFrameworkCore;
using Microsoft.JSInterop;
using Serilog;

namespace BrabeTia.Public.PublicApp.Cart
{
    public partial class PaymentFormBase : PublicBase
    {
        /// <summary>
        /// Order number passed to the component. When it is empty, or no unpaid order (StatusCode
        /// 0) of this member has it, OnInitialized builds a new default order instead.
        /// </summary>
        [Parameter]
        public string OrderNo { get; set; } = "";

        /// <summary>
        /// Reset to false on every ReCountShip call and set true only when Total reaches
        /// FreeShipLevel inside the shipping date window.
        /// </summary>
        protected bool IsFreeShip;

        /// <summary>
        /// Toggled by Copy; while true the recipient fields hold the member's own contact and
        /// address.
        /// </summary>
        protected bool IsSame { get; set; }
        /// <summary>
        /// Taken from the Zone row whose name equals OrderMaster.Zone, and false when no row
        /// matches; it selects the second fee and threshold in every ReCountShip branch.
        /// </summary>
        protected bool IsOutlying { get; set; }
        /// <summary>
        /// Cart rows being checked out. They stay empty until first render, so CountTotal and
        /// CountTotalItem return 0 before that, and ReCountShip skips its fee logic.
        /// </summary>
        public List<ShopCar> shopCars { get; set; } = new();
        /// <summary>
        /// cities and zones feed the member address selectors (ChangeCity, ChangeZone); cities2 and
        /// zones2 feed the recipient selectors (ChangeCity2, ChangeZone2), so the two pairs change
        /// independently.
        /// </summary>
        protected List<City> cities { get; set; } = new();
        protected List<Zone> zones { get; set; } = new();
        protected List<City> cities2 { get; set; } = new();
        protected List<Zone> zones2 { get; set; } = new();
        /// <summary>
        /// Active promotions: seeded by SetPromotions, possibly replaced from storage on first
        /// render and appended by coupon entry. CountDisCount reorders this list and writes
        /// DisCountMoney into its items.
        /// </summary>
        protected List<Promotion> promotions { get; set; } = new();
        /// <summary>
        /// HTML list items rebuilt from empty by each CountDisCount run, one per applied promotion
        /// plus a gift row.
        /// </summary>
        protected string promotionString { get; set; } = "";
        /// <summary>
        /// Code typed by the user and read by EnterClick; EnterChange reads the event value into a
        /// local of the same name instead.
        /// </summary>
        protected string CouponNo { get; set; } = "";
        /// <summary>
        /// Codes accepted in this session. ChooseStore serializes them and first render restores
        /// them, so they survive the store-selection form submit.
        /// </summary>
        public List<string> CouponNos { get; set; } = new();  
        /// <summary>
        /// Key names for protected local storage. ChooseStore writes under these keys and
        /// OnAfterRenderAsync reads and deletes under the same instance's keys, so the names must
        /// stay identical on both sides.
        /// </summary>
        protected class LocalStoreKey
        {
            public string CouponNosKey = "CouponNos";
            public string promotionsKey = "promotions";
            public string GiftVoucherKey = "GiftVoucher";
        }
        protected LocalStoreKey localStoreKey { get; } = new LocalStoreKey();
        public UserInfo user { get; set; }
        /// <summary>
        /// Largest voucher amount allowed, set once on first render from
        /// GiftVoucherSetting.DiscountType; decimal.MaxValue means no cap.
        /// </summary>
        public decimal MaxPayGitVoucher { get; set; } = decimal.MaxValue;
        /// <summary>
        /// Replaced in OnInitialized. BackUse decides whether the voucher amount is carried through
        /// the store-selection round trip.
        /// </summary>
        private GiftVoucherSetting GiftVoucherSetting = new GiftVoucherSetting();
        //購物金

        protected NumberInfo? memberdata { get; set; }
        /// <summary>
        /// Order being edited. On first render a draft saved by ChooseStore replaces it, and a
        /// logistics map result then overwrites its store fields.
        /// </summary>
        protected OrderMaster? OrderMaster { get; set; }
        protected AppSetting? appSetting { get; set; }
        /// <summary>
        /// Loaded once; ReCountShip writes sDate, eDate and FreeShipLevel on this same object on
        /// every call, so those values always reflect the last pickup and ship type chosen.
        /// </summary>
        protected ShipSettings shipSettings { get; set; }
        /// <summary>
        /// Name of the last type-10 promotion that applied in CountDisCount.
        /// </summary>
        protected string GiveReason { get; set; } = "";
        /// <summary>
        /// Storage key for the serialized OrderMaster draft written by ChooseStore.
        /// </summary>
        protected string orderdataStr = "orderdata";
        //總訂單金額減優惠減免
        protected decimal Total { get; set; }
        //商品滿額贈 計算值
        protected decimal Gift { get; set; }
        //優惠金
        public decimal GiftVoucher { get; set; }
        //優惠金-輸入值
        public decimal InputGiftVoucher { get; set; }
        //優惠金-剩餘數量
        public decimal LeftGiftVoucher { get; set; }
        /// <summary>
        /// Runs before first render, so it only touches services and the database, not browser
        /// storage. A short-lived context from the factory serves the member and order queries and
        /// is disposed at the end.
        /// </summary>
        protected override void OnInitialized()
        {
            
            // The later memberdata query reads user.MemberKey.Value, so the current user must
            // carry a member key.
            user = _userService.getCurrentUser();
            SetPromotions();
            using (var _context = _dbContextFactory.CreateDbContext())
            {
                GiftVoucherSetting = _settingService.GetGiftVoucherSetting();
                // Every later step in this method dereferences memberdata, so a NumberInfo row for
                // the member must exist.
                memberdata = _context.NumberInfo.Where(e => e.NumberInfoKey == user.MemberKey.Value).FirstOrDefault();
                if (!string.IsNullOrEmpty(OrderNo))
                {
                    // Only an order that belongs to this member and still has StatusCode 0 is
                    // picked up; any other match leaves OrderMaster null and falls through to the
                    // default order.
                    OrderMaster = _context.OrderMaster.Where(e => e.OrderNo == OrderNo && e.NumberInfoKey == memberdata.NumberInfoKey && e.StatusCode == 0).FirstOrDefault();
                }
                if (OrderMaster == null)
                {
                    // Default order for the member: PickupType 1 is the convenience-store branch
                    // in ReCountShip, and C2CSelect starts at the default store sub type.
                    OrderMaster = new OrderMaster
                    {   //預設帶入會員編號
                        NumberInfoId = memberdata.NumberInfoKey,
                        NumberInfoKey = memberdata.NumberInfoKey,

                        PickupType = 1,
                        //!!購物記錄補回，先將付款吃掉
                        PayType = 2,
                        //超商預設統一
                        C2CSelect = EnumLogisticsSubType.UNIMARTC2C.ToString()
                    };
                }
                appSetting = _settingService.GetSetting();
                shipSettings = _settingService.GetShipSettings();
                cities = _optionService.GetCities();
                // Fetched twice so the member and recipient selectors each hold their own list.
                cities2 = _optionService.GetCities();
                if (!string.IsNullOrEmpty(memberdata.City))
                {
                    // FirstOrDefault yields 0 when no city has this name, which loads the same
                    // zones as the empty-city branch.
                    var id = cities.Where(e => e.CityName == memberdata.City).Select(e => e.CityKey).FirstOrDefault();
                    zones = _optionService.GetZonesByCity(id);
                }
                else
                {
                    zones = _optionService.GetZonesByCity(0);
                }
                // Balance that SetGiftVoucher checks the entered amount against.
                LeftGiftVoucher = _giftVoucherService.GetGiftVoucherTotal(memberdata.NumberInfoKey);
                base.OnInitialized();
            }
        }
        //購物金
        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            // Browser storage and JS interop are used only here, after the first render, because
            // they are not available while the component initializes.
            if (firstRender)
            {
                //Protected Browser Storage
                try
                {
                    // Both values are written by ChooseStore. Each one that is read is deleted
                    // right away, so it is restored only once.
                    var tempCouponNos = await _protectedLocalStorge.GetAsync<string>(localStoreKey.CouponNosKey);
                    var tempPromotions = await _protectedLocalStorge.GetAsync<string>(localStoreKey.promotionsKey);
                    if (tempCouponNos.Success)
                    {
                        // Replaces the in-memory code list completely rather than merging with it.
                        CouponNos = JsonSerializer.Deserialize<List<string>>(tempCouponNos.Value);
                        await _protectedLocalStorge.DeleteAsync(localStoreKey.CouponNosKey);
                    }
                    if (tempPromotions.Success)
                    {
                        // Replaces the promotions from SetPromotions with the list saved before
                        // the store selection, including coupon promotions.
                        promotions = JsonSerializer.Deserialize<List<Promotion>>(tempPromotions.Value);
                        await _protectedLocalStorge.DeleteAsync(localStoreKey.promotionsKey);
                    }
                    // Read only when BackUse is on, matching ChooseStore, which writes the amount
                    // only in that case.
                    if (GiftVoucherSetting.BackUse)
                    {
                        //購物金
                        var tempGiftVoucher = await _protectedLocalStorge.GetAsync<decimal>(localStoreKey.GiftVoucherKey);
                        if (tempGiftVoucher.Success)
                        {
                            GiftVoucher = tempGiftVoucher.Value;
                            await _protectedLocalStorge.DeleteAsync(localStoreKey.GiftVoucherKey);
                        }
                    }
                }
                catch (Exception ex)
                {
                    // A failed storage read is logged and the page carries on with the values set
                    // in OnInitialized.
                    Log.Error(ex.ToString());
                }

                var memberkey = user.MemberKey;
                if (memberkey != null)
                {
                    //檢查資料
                    _cartState.Refresh(memberkey.Value);
                    var tempShopCars = _cartState.GetShopCars(memberkey.Value);
                    // Keys of the cart rows the user checked. When nothing is stored, shopCars
                    // stays empty and every total is 0.
                    var hadCheckList = await _localStorage.GetItemAsync<List<int>>(_cartState.ShopCartLocalStorgeKey);
                    if (hadCheckList != null)
                    {
                        // Keeps the cart rows whose ShopCarKey appears in the checked list, in
                        // cart order; a key listed twice makes its row appear twice.
                        shopCars = tempShopCars.Join(hadCheckList, a => a.ShopCarKey, b => b, (a, b) => a).ToList();
                        StateHasChanged();
                        await _jSRuntime.InvokeVoidAsync("hideMixProducts");
                    }

                }
                // When a draft exists, it replaces OrderMaster entirely, and zones2 is rebuilt
                // from the draft's City so the recipient zone selector matches it.
                var fetchOrderData = await _protectedLocalStorge.GetAsync<string>(orderdataStr);
                if (fetchOrderData.Success && !string.IsNullOrEmpty(fetchOrderData.Value))
                {
                    OrderMaster = JsonSerializer.Deserialize<OrderMaster>(fetchOrderData.Value);
                    if (!string.IsNullOrEmpty(OrderMaster.City))
                    {
                        // Looked up by name in cities; 0 when no name matches, the same as the
                        // empty-city branch.
                        var id = cities.Where(e => e.CityName == OrderMaster.City).Select(e => e.CityKey).FirstOrDefault();
                        zones2 = _optionService.GetZonesByCity(id);
                    }
                    else
                    {
                        zones2 = _optionService.GetZonesByCity(0);
                    }
                    // Deleted after use so a later visit starts from the database order again.
                    await _protectedLocalStorge.DeleteAsync(orderdataStr);
                    StateHasChanged();
                }
                // Order matters: CountDisCount sets Total and the discount, ReCountShip compares
                // that Total with the free-shipping level, and the voucher cap below uses the same
                // Total.
                CountDisCount();
                ReCountShip();
                // Any other DiscountType leaves MaxPayGitVoucher at its current value,
                // decimal.MaxValue at first.
                switch (GiftVoucherSetting.DiscountType)
                {
                    //0 無限制
                    case 0:
                        MaxPayGitVoucher = decimal.MaxValue;
                        break;
                    //1 固定金額
                    case 1:
                        MaxPayGitVoucher = GiftVoucherSetting.MaxDiscount;
                        break;
                    //2 比例%
                    case 2:
                        decimal total = Total;
                        // Uses Total after promotion discounts. For example, Total 1234 with
                        // MaxDiscount 0.1 gives Floor(123.4) = 123.
                        MaxPayGitVoucher = Math.Floor(total * GiftVoucherSetting.MaxDiscount);
                        break;
                }
                // The cap is shown beside the voucher field.
                StateHasChanged();
                // Applied after the draft restore, so the chosen store wins over the store fields
                // saved in the draft. It is not removed here, so it applies again on any later
                // first render in the same session.
                var logisticsMapReturn = await _sessionStorage.GetItemAsync<LogisticsMapReturn>("logisticsMapReturn");
                if (logisticsMapReturn != null)
                {
                    OrderMaster.CVSStoreID = logisticsMapReturn.CVSStoreID;
                    OrderMaster.CVSStoreName = logisticsMapReturn.CVSStoreName;
                    OrderMaster.CVSAddress = logisticsMapReturn.CVSAddress;
                    OrderMaster.C2CSelect = logisticsMapReturn.LogisticsSubType;      //超商類型

                    StateHasChanged();
                }
            }
            // Runs after every render, not only the first one.
            await _jSRuntime.InvokeVoidAsync("initEnterCoupon");
        }
        //金額總計
        protected decimal CountTotal()
        {
            return shopCars.Where(e => !e.ShopCarGroupId.HasValue).Select(e => e.Total2).Sum() + shopCars.Where(e => e.ShopCarGroupId.HasValue).GroupBy(e => new { e.ShopCarGroupId, e.Total2 }).Select(e => e.Key.Total2).Sum();
        }
        //商品數量總計
        protected decimal CountTotalItem()
        {
            return shopCars.Select(e => e.Qty).Sum();
        }
        /// <summary>
        /// Recomputes all promotion discounts from scratch. Total and OrderMaster.Discount start
        /// over from CountTotal and zero, so repeated calls do not stack. Promotions are then taken
        /// in ExcuteSeq order, and each one that passes the conflict check and its own threshold
        /// adds to the discount and to promotionString.
        /// </summary>
        protected void CountDisCount()
        {
            Total = CountTotal();
            //取得所有排除項目
            List<string> AllExcludeNos = new List<string>();
            foreach (var i in promotions)
            {
                AllExcludeNos.AddRange(i.promotionExcludes.Select(e => e.ExcludeNo).ToList());
            }
            //計算每個優惠價格後，先由優惠價格小排到大
            promotions = promotions.OrderBy(e => e.ExcuteSeq).ToList();
            promotionString = "";
            // Promotions applied in this run; conflict type 1 and the final gift loop both consult
            // it.
            List<Promotion> CheckPromos = new List<Promotion>();
            OrderMaster.Discount = decimal.Zero;
            for (int i = 0; i < promotions.Count; i++)
            {
                var item = promotions[i];
                //有兩個以上優惠代碼時
                if (i > 0)
                {
                    List<PromotionConflict> conflicts = new List<PromotionConflict>();
                    foreach (var ogs in promotions.Where(e => e.ExcuteSeq < item.ExcuteSeq))
                    {
                        foreach (var exitem in ogs.promotionConflicts)
                        {
                            //當為無條件衝突時
                            switch (exitem.ExcludeType)
                            {
                                //0:無條件衝突
                                case 0:
                                    conflicts.Add(exitem);
                                    break;
                                //1:前後順位衝突
                                case 1:
                                    //當存在衝突優惠時
                                    if (CheckPromos.Where(e => e.PromotionKey == exitem.PromotionKey).Count() > 0)
                                    {
                                        conflicts.Add(exitem);
                                    }
                                    break;
                                default:
                                    break;
                            }
                        }
                    }
                    if (conflicts.Where(e => e.ToPromotionKey == item.PromotionKey).Count() > 0)
                    {
                        continue;
                    }
                }
                // Rows whose ProductNo is in this promotion's exclude list are left out of its
                // base amount.
                List<string> excludeNos = item.promotionExcludes.Select(x => x.ExcludeNo).ToList();
                switch (item.CouponType)
                {
                    //0:滿額折扣
                    case 0:
                        // Fixed amount off once the base, ungrouped rows only, reaches
                        // TargetNumber. With CountWithDiscountBefore the raw base is compared;
                        // without it, the discount so far is subtracted first. Example: base 1000,
                        // earlier discount 150, target 900 passes the first way but fails the
                        // second (850 < 900).
                        decimal total0 = default(decimal);
                        total0 = shopCars.Where(e => !excludeNos.Contains(e.ProductNo) && !e.ShopCarGroupId.HasValue).Select(e => e.Total2).Sum();
                        //是否先打折再計算滿額
                        if (item.CountWithDiscountBefore)
                        {
                            if (item.TargetNumber <= total0)
                            {
                                OrderMaster.Discount += item.DiscountNumber;
                                Total = Total - item.DiscountNumber;
                                promotionString += $"<li class='discount' style='display: flex; justify-content: flex-end; color: #b52727;'><span>{item.PromotionName}</span><p style='display: inline-block; width: 100px; text-align: right; font-weight: bold;'>-${item.DiscountNumber.ToString("N0")}</p></li>";
                                item.DisCountMoney = item.DiscountNumber;
                                CheckPromos.Add(item);
                            }
                        }
                        else
                        {
                            if (item.TargetNumber <= total0 - OrderMaster.Discount)
                            {
                                OrderMaster.Discount += item.DiscountNumber;
                                Total = Total - item.DiscountNumber;
                                promotionString += $"<li class='discount' style='display: flex; justify-content: flex-end;'><span>{item.PromotionName}</span><p style='display: inline-block; width: 100px; text-align: right; font-weight: bold;'>-${item.DiscountNumber.ToString("N0")}</p></li>";
                                item.DisCountMoney = item.DiscountNumber;
                                CheckPromos.Add(item);
                            }
                        }
                        break;
                    //1:滿額折扣
                    case 1:
                        // Percentage off: the base here includes grouped rows. DiscountNumber is
                        // the fraction that is kept and is applied to the running Total, for
                        // example Total 1000 with 0.9 takes 100 off, leaving 900.
                        decimal total1 = default(decimal);
                        total1 = shopCars.Where(e => !excludeNos.Contains(e.ProductNo)).Select(e => e.Total2).Sum();
                        //是否先打折再計算滿額
                        if (item.CountWithDiscountBefore)
                        {
                            if (item.TargetNumber <= total1)
                            {
                                var numberChange = Total * (1 - item.DiscountNumber);
                                OrderMaster.Discount += numberChange;
                                Total = Total - numberChange;
                                promotionString += $"<li class='discount' style='display: flex; justify-content: flex-end;'><span>{item.PromotionName}</span><p style='display: inline-block; width: 100px; text-align: right; font-weight: bold;'>-${numberChange.ToString("N0")}</p></li>";
                                item.DisCountMoney = numberChange;
                                CheckPromos.Add(item);
                            }
                        }
                        else
                        {
                            if (item.TargetNumber <= total1 - OrderMaster.Discount)
                            {
                                var numberChange = Total * (1 - item.DiscountNumber);
                                OrderMaster.Discount += numberChange;
                                Total = Total - numberChange;
                                promotionString += $"<li class='discount' style='display: flex; justify-content: flex-end;'><span>{item.PromotionName}</span><p style='display: inline-block; width: 100px; text-align: right; font-weight: bold;'>-${numberChange.ToString("N0")}</p></li>";
                                item.DisCountMoney = numberChange;
                                CheckPromos.Add(item);
                            }
                        }
                        break;
                    //3:跨類買降
                    case 3:
                        //取得所有商品
                        var items = shopCars.Where(e => !excludeNos.Contains(e.ProductNo) && !e.ShopCarGroupId.HasValue).ToList();
                        //取得紅色區域
                        var pair0 = item.promotionPairs.Where(e => e.ZoneType == 0).Select(e => e.ProductClassId).ToList();
                        //取得綠色區域
                        var pair1 = item.promotionPairs.Where(e => e.ZoneType == 1).Select(e => e.ProductClassId).ToList();
                        var counts0 = items.Where(e => e.ProductClassId.HasValue && pair0.Contains(e.ProductClassId)).Select(e => e.Qty).Sum();
                        var counts1 = items.Where(e => e.ProductClassId.HasValue && pair1.Contains(e.ProductClassId)).Select(e => e.Qty).Sum();
                        var discount = Math.Min(counts0, counts1) * item.DiscountNumber;
                        if (discount > 0)
                        {
                            OrderMaster.Discount += discount;
                            Total = Total - discount;
                            promotionString += $"<li class='discount' style='display: flex; justify-content: flex-end;'><span>{item.PromotionName}</span><p style='display: inline-block; width: 100px; text-align: right; font-weight: bold;'>-${discount.ToString("N0")}</p></li>";
                            CheckPromos.Add(item);
                        }
                        break;
                    //4:折扣指定價格品項XX件,另回傳列表
                    case 4:
                        decimal total4;
                        total4 = default(decimal);
                        // Counts units whose SpecialPrice equals TargetNumber. Each full set of
                        // TargetNum units costs DiscountNumber, and the leftover units keep their
                        // price. Example: price 100, TargetNum 3, set price 250, 7 units gives 2
                        // sets: sale = 500 + 100 = 600, so the discount is 700 − 600 = 100.
                        var targetTotal = shopCars.Where(e => e.SpecialPrice == item.TargetNumber && !excludeNos.Contains(e.ProductNo) && !e.ShopCarGroupId.HasValue).Select(e => e.Qty).Sum();
                        var d = Math.Floor(targetTotal / (decimal)item.TargetNum);
                        var sale = (d * item.DiscountNumber) + ((targetTotal - (d * (decimal)item.TargetNum)) * item.TargetNumber);

                        total4 = (targetTotal * item.TargetNumber) - sale;
                        // Applied whenever the result is nonzero.
                        if (total4 != 0)
                        {
                            OrderMaster.Discount += total4;
                            Total = Total - total4;
                            promotionString += $"<li class='discount' style='display: flex; justify-content: flex-end;'><span>{item.PromotionName}</span><p style='display: inline-block; width: 100px; text-align: right; font-weight: bold;'>-${total4.ToString("N0")}</p></li>";
                            item.DisCountMoney = total4;
                            CheckPromos.Add(item);
                        }
                        break;
                    //6:第n件4折,(需同價商品)
                    case 6:
                        // Rows of the promotion's ProductClassId only. Full sets of TargetNum
                        // units cost DiscountNumber each, and leftover units are priced at the
                        // highest SpecialPrice. Example: 5 units at 200, TargetNum 2, set price
                        // 280 gives 2 sets + 1 unit: 560 + 200 = 760 against 1000, a discount of
                        // 240.
                        var carDatas = shopCars.Where(e => !excludeNos.Contains(e.ProductNo) && !e.ShopCarGroupId.HasValue).ToList()
                            .Where(e => e.ProductClassId == item.ProductClassId).ToList();
                        decimal total6;
                        total6 = default(decimal);
                        var totalQty = carDatas.Select(e => e.Qty).Sum();
                        var totalPrices = carDatas.Sum(e => e.Qty * e.SpecialPrice);

                        var needSaleQty = Math.Floor(totalQty / (decimal)item.TargetNum);
                        var normal = totalQty - (((decimal)item.TargetNum) * needSaleQty);
                        var saleTotal = carDatas.OrderByDescending(e => e.SpecialPrice)
                            .Select(e => e.SpecialPrice).FirstOrDefault() * normal + needSaleQty * item.DiscountNumber;

                        total6 = totalPrices - saleTotal;
                        if (total6 > 0)
                        {
                            OrderMaster.Discount += total6;
                            Total = Total - total6;
                            promotionString += $"<li class='discount' style='display: flex; justify-content: flex-end;'><span>{item.PromotionName}</span><p style='display: inline-block; width: 100px; text-align: right; font-weight: bold;'>-${total6.ToString("N0")}</p></li>";
                            item.DisCountMoney = total6;
                            CheckPromos.Add(item);
                        }
                        break;
                    //7:套用金額，(需同為商品分類資料)
                    case 7:
                        // Fixed amount off, applied only while it is strictly below the running
                        // Total, so Total stays positive.
                        if (item.DiscountNumber < Total)
                        {
                            var numberChange = item.DiscountNumber;
                            OrderMaster.Discount += numberChange;
                            Total = Total - numberChange;
                            promotionString += $"<li class='discount' style='display: flex; justify-content: flex-end;'><span>{item.PromotionName}</span><p style='display: inline-block; width: 100px; text-align: right; font-weight: bold;'>-${numberChange.ToString("N0")}</p></li>";
                            item.DisCountMoney = numberChange;
                            CheckPromos.Add(item);
                        }
                        break;
                    //8:第n件1折,(需同價商品)
                    case 8:
                        // Same class filter as type 6. Leftover units use the highest
                        // SpecialPrice; units in full sets use the lowest SpecialPrice times
                        // DiscountNumber. Example: 4 units at 100, TargetNum 2, factor 0.5 gives
                        // 0.5 × 400 = 200 to pay, so the discount is 200.
                        var fetchcarDatas = shopCars.Where(e => !excludeNos.Contains(e.ProductNo) && !e.ShopCarGroupId.HasValue).ToList()
                            .Where(e => e.ProductClassId == item.ProductClassId).ToList();
                        decimal total8;
                        total8 = default(decimal);
                        var fetchtotalQty = fetchcarDatas.Select(e => e.Qty).Sum();
                        var fetchtotalPrices = fetchcarDatas.Sum(e => e.Qty * e.SpecialPrice);

                        var fetchneedSaleSets = Math.Floor(fetchtotalQty / (decimal)item.TargetNum);
                        var fetchnormalPrices = (fetchtotalQty - (((decimal)item.TargetNum) * fetchneedSaleSets)) * fetchcarDatas.OrderByDescending(e => e.SpecialPrice)
                            .Select(e => e.SpecialPrice).FirstOrDefault();
                        var disCountPrice = item.DiscountNumber * (fetchneedSaleSets * ((decimal)item.TargetNum) * fetchcarDatas.OrderBy(e => e.SpecialPrice)
                            .Select(e => e.SpecialPrice).FirstOrDefault());

                        var fetchsaleTotal = fetchnormalPrices + disCountPrice;

                        total8 += fetchtotalPrices - fetchsaleTotal;
                        if (total8 > 0)
                        {
                            OrderMaster.Discount += total8;
                            Total = Total - total8;
                            promotionString += $"<li class='discount' style='display: flex; justify-content: flex-end;'><span>{item.PromotionName}</span><p style='display: inline-block; width: 100px; text-align: right; font-weight: bold;'>-${total8.ToString("N0")}</p></li>";
                            item.DisCountMoney = total8;
                            CheckPromos.Add(item);
                        }
                        break;
                    // Gift condition, with no money deducted: the amount is the full cart minus
                    // the voucher and the discount so far. When both TargetNum and TargetNumber
                    // are set, both must be met; when only one is set, that one decides; when
                    // neither is above 0, it never applies.
                    case 9:
                        var isangifts = false;
                        var total9 = CountTotal() - GiftVoucher - OrderMaster.Discount;
                        var itemQty = CountTotalItem();
                        if (item.TargetNum > 0 && item.TargetNumber > 0)
                        {
                            if (itemQty >= item.TargetNum && total9 >= item.TargetNumber)
                            {
                                isangifts = true;
                            }
                        }
                        else if (item.TargetNum > 0)
                        {
                            if (itemQty >= item.TargetNum)
                            {
                                isangifts = true;
                            }
                        }
                        else if (item.TargetNumber > 0)
                        {
                            if (total9 >= item.TargetNumber)
                            {
                                isangifts = true;
                            }
                        }
                        if (isangifts)
                        {
                            promotionString += $"<li class='discount presentation' style='display: flex; justify-content: flex-end;'><span>{item.PromotionName}</span><p style='display: inline-block; width: 100px; text-align: right; font-weight: bold;'></p></li>";
                            CheckPromos.Add(item);
                        }
                        break;
                    //10:滿額送活動
                    case 10:
                        // Always marked applied here; its gift value is worked out after the loop
                        // so it sees the final discount.
                        CheckPromos.Add(item);
                        break;
                    default:
                        break;
                }
            }
            // Only type 10 does work here. Gift = Floor((cart − voucher − discount) /
            // TargetNumber) × DiscountNumber, for example Floor((2500 − 0 − 300) / 1000) × 100 =
            // 200. With several type-10 promotions, Gift and GiveReason end up holding the last
            // one's values.
            foreach (var item in promotions.Where(e => e.CouponType == 9 || e.CouponType == 10))
            {
                if (CheckPromos.Any(e => e.PromotionKey == item.PromotionKey) && item.CouponType == 10)
                {
                    var total9 = CountTotal();
                    Gift = Math.Floor((total9 - GiftVoucher - OrderMaster.Discount) / item.TargetNumber) * (item.DiscountNumber);
                    GiveReason = item.PromotionName;
                    if (Gift > 0)
                    {
                        promotionString += $"<li class='discount presentation' style='display: flex; justify-content: flex-end;'><span>{item.PromotionName}</span><p style='display: inline-block; width: 100px; text-align: right; font-weight: bold;'>${Gift.ToString("N0")}</p></li>";
                    }

                }
            }
            StateHasChanged();
        }
        /// <summary>
        /// Sets ShipPay from the pickup type, ship type and outlying flag, and sets ShipPayDiscount
        /// equal to it when free shipping applies. It reads Total, so it must run after
        /// CountDisCount.
        /// </summary>
        protected void ReCountShip()
        {
            IsFreeShip = false;
            // With an empty cart, ShipPay and ShipPayDiscount keep their previous values and only
            // IsFreeShip is reset.
            if (shopCars.Count > 0)
            {
                IsOutlying = _context.Zone.Where(e => e.ZoneName == OrderMaster.Zone).Select(e => e.IsOutlying).FirstOrDefault();
                // Cleared first so free shipping is recorded only when it qualifies on this call.
                OrderMaster.ShipPayDiscount = 0;
                switch (OrderMaster.PickupType)
                {
                    //超商
                    case 1:
                        // Store pickup uses ShipMoney5/6, FreeShipShop/FreeShipShop2 and the
                        // ShipSDate–ShipEDate window, whatever the ship types of the rows.
                        shipSettings.sDate = shipSettings.ShipSDate;
                        shipSettings.eDate = shipSettings.ShipEDate;
                        if (IsOutlying)
                        {
                            OrderMaster.ShipPay = shipSettings.ShipMoney6;
                            shipSettings.FreeShipLevel = shipSettings.FreeShipShop2;
                        }
                        else
                        {
                            OrderMaster.ShipPay = shipSettings.ShipMoney5;
                            shipSettings.FreeShipLevel = shipSettings.FreeShipShop;
                        }
                        break;
                    // Home delivery: the lowest ShipType among the rows picks the settings, so
                    // rows with types 2 and 1 use the type-1 branch, and any type-0 row uses the
                    // last branch.
                    case 2:
                        int shipType = 0;
                        shipType = shopCars.OrderBy(e => e.ShipType).Select(e => e.ShipType).FirstOrDefault();
                        if (shipType == 2)
                        {
                            shipSettings.sDate = shipSettings.LowSDate;
                            shipSettings.eDate = shipSettings.LowEDate;

                            if (IsOutlying)
                            {
                                OrderMaster.ShipPay = shipSettings.ShipMoney8;
                                shipSettings.FreeShipLevel = shipSettings.FreeShipLow2;
                            }
                            else
                            {
                                OrderMaster.ShipPay = shipSettings.ShipMoney7;
                                shipSettings.FreeShipLevel = shipSettings.FreeShipLow;
                            }
                        }
                        else if (shipType == 1)
                        {
                            shipSettings.sDate = shipSettings.FreezeSDate;
                            shipSettings.eDate = shipSettings.FreezeEDate;
                            if (IsOutlying)
                            {
                                OrderMaster.ShipPay = shipSettings.ShipMoney4;
                                shipSettings.FreeShipLevel = shipSettings.FreeShipFreezing2;
                            }
                            else
                            {
                                OrderMaster.ShipPay = shipSettings.ShipMoney3;
                                shipSettings.FreeShipLevel = shipSettings.FreeShipFreezing;
                            }
                        }
                        else
                        {
                            shipSettings.sDate = shipSettings.NormalSDate;
                            shipSettings.eDate = shipSettings.NormalEDate;
                            if (IsOutlying)
                            {
                                OrderMaster.ShipPay = shipSettings.ShipMoney2;
                                shipSettings.FreeShipLevel = shipSettings.FreeShipNormal2;
                            }
                            else
                            {
                                OrderMaster.ShipPay = shipSettings.ShipMoney1;
                                shipSettings.FreeShipLevel = shipSettings.FreeShipNormal;
                            }
                        }
                        break;
                    default:
                        // Other pickup types charge nothing, but FreeShipLevel and the dates keep
                        // whatever the previous call left on shipSettings.
                        OrderMaster.ShipPay = 0;
                        break;
                }
                // Compared against Total, which already has OrderMaster.Discount taken off, so
                // CountDisCount must run before this.
                if (Total >= shipSettings.FreeShipLevel)
                {
                    // Only the date parts are compared, both ends inclusive. A missing start date
                    // disqualifies; a missing end date leaves the window open-ended.
                    var isValid = true;
                    if (shipSettings.sDate.HasValue)
                    {
                        if (DateTime.Now.Date < shipSettings.sDate.Value.Date)
                        {
                            isValid = false;
                        }
                    }
                    else
                    {
                        isValid = false;
                    }
                    if (shipSettings.eDate.HasValue)
                    {
                        if (DateTime.Now.Date > shipSettings.eDate.Value.Date)
                        {
                            isValid = false;
                        }
                    }
                    if (isValid)
                    {
                        OrderMaster.ShipPayDiscount = OrderMaster.ShipPay;
                    }
                    IsFreeShip = isValid;
                }
            }
            StateHasChanged();
        }
        //在沒有按游標的狀態判斷
        protected async Task EnterChange(ChangeEventArgs changeEventArgs)
        {
            if (changeEventArgs.Value != null)
            {
                var CouponNo = changeEventArgs.Value.ToString();
                var checkDate = DateTime.Now.Date;
                // Only coupon types 0, 1, 4 and 7 can be entered by code, within their date range.
                // Only the conflicts owned by this promotion are attached, and CountDisCount
                // filters them by ToPromotionKey.
                var promo = _context.Promotion.Select(a => new { a, b = _context.PromotionConflict.Where(c => c.PromotionKey == a.PromotionKey).ToList() })
                .Where(e => e.a.SDate <= checkDate && e.a.EDate >= checkDate && e.a.IsCoupon == true &&
                            e.a.CouponNo == CouponNo &&
                            (e.a.CouponType == 0 || e.a.CouponType == 1 || e.a.CouponType == 4 || e.a.CouponType == 7))
                .OrderBy(e => e.a.ExcuteSeq).Select(e => new Promotion
                {
                    SDate = e.a.SDate,
                    CouponLevel = e.a.CouponLevel,
                    CouponType = e.a.CouponType,
                    DiscountNumber = e.a.DiscountNumber,
                    DiscountType = e.a.DiscountType,
                    EDate = e.a.EDate,
                    IsCoupon = e.a.IsCoupon,
                    ProductRecord = e.a.ProductRecord,
                    PromotionId = e.a.PromotionId,
                    TargetNumber = e.a.TargetNumber,
                    ShowType = e.a.ShowType,
                    PromotionNo = e.a.PromotionNo,
                    PromotionKey = e.a.PromotionKey,
                    PromotionName = e.a.PromotionName,
                    TargetUrl = e.a.TargetUrl,
                    ExcuteSeq = e.a.ExcuteSeq,
                    TargetNum = e.a.TargetNum,
                    promotionConflicts = e.b,
                    CouponNo = e.a.CouponNo,
                    LimitedCount = e.a.LimitedCount,
                    LimitedTotalCount = e.a.LimitedTotalCount
                }).FirstOrDefault();
                if (promo != null)
                {
                    // Rejects a promotion already in the list, whether it came from a coupon or
                    // from SetPromotions.
                    if (promotions.Where(e => e.PromotionKey == promo.PromotionKey).Count() <= 0)
                    {
                        switch (promo.CouponType)
                        {
                            // The break inside this block leaves the switch. The usage check runs
                            // only when LimitedCount > 0 and LimitedTotalCount is nonzero, and it
                            // compares this member's uses of the code with LimitedTotalCount; in
                            // all other cases the coupon is added.
                            case 7:
                                {
                                    if (promo.LimitedCount > 0)
                                    {
                                        if (promo.LimitedTotalCount != 0)
                                        {
                                            var totalcount = _context.CouponUsed.AsNoTracking().Where(e => e.CouponNo == CouponNo
                                            && e.NumberInfoId == memberdata.NumberInfoKey).Count();
                                            if (totalcount >= promo.LimitedTotalCount)
                                            {
                                                _toastService.ShowWarning("優惠代碼已超過使用上限");
                                                await _jSRuntime.InvokeVoidAsync("clearData");
                                                break;
                                            }
                                        }
                                    }
                                    // CountDisCount resets Total itself, so this assignment is
                                    // overwritten right away.
                                    Total = CountTotal();
                                    CouponNos.Add(CouponNo);
                                    promotions.Add(promo);
                                    CountDisCount();
                                    break;
                                }
                            default:
                                // Other types are rejected outright when LimitedCount is 0 or
                                // less. Otherwise, a nonzero LimitedTotalCount is compared with
                                // the uses of the code by all members.
                                if (promo.LimitedCount <= 0)
                                {
                                    _toastService.ShowWarning("優惠代碼使用次數已達上限");
                                    break;
                                }
                                else
                                {
                                    if (promo.LimitedTotalCount != 0)
                                    {
                                        var totalcount = _context.CouponUsed.AsNoTracking().Where(e => e.CouponNo == CouponNo).Count();
                                        if (totalcount >= promo.LimitedTotalCount)
                                        {
                                            _toastService.ShowWarning("優惠代碼已被使用完畢!");
                                            await _jSRuntime.InvokeVoidAsync("clearData");
                                            break;
                                        }
                                    }
                                    Total = CountTotal();
                                    CouponNos.Add(CouponNo);
                                    promotions.Add(promo);
                                    CountDisCount();
                                    break;
                                }
                        }
                    }
                    else
                    {
                        _toastService.ShowWarning("優惠已存在，請勿重複輸入");
                    }
                }
                else
                {
                    _toastService.ShowWarning("查無優惠，請確認是否輸入正確及效期，謝謝。");
                }
            }
            // Runs on every path, so the input is cleared after success or any warning; some paths
            // call it twice.
            await _jSRuntime.InvokeVoidAsync("clearData");
        }
        //購物金
        protected void SetGiftVoucher()
        {
            if (LeftGiftVoucher >= InputGiftVoucher)
            {
                GiftVoucher = InputGiftVoucher;
                CountDisCount();
                StateHasChanged();
            }
            else
            {
                _toastService.ShowWarning("優惠金不足!");
            }
        }
        /// <summary>
        /// Same lookup as EnterChange but reads the CouponNo field, with a different limit order.
        /// This member's uses must be fewer than LimitedCount, so LimitedCount 0 always fails
        /// without a toast. Then a nonzero LimitedTotalCount is compared with all members' uses.
        /// Example: LimitedCount 1 with one past use gives 1 &lt; 1, which is false, so the limit
        /// warning shows.
        /// </summary>
        protected async Task EnterClick()
        {
            if (!string.IsNullOrEmpty(CouponNo))
            {
                var checkDate = DateTime.Now.Date;
                var promo = _context.Promotion.Select(a => new { a, b = _context.PromotionConflict.Where(c => c.PromotionKey == a.PromotionKey).ToList() })
                .Where(e => e.a.SDate <= checkDate && e.a.EDate >= checkDate && e.a.IsCoupon == true &&
                            e.a.CouponNo == CouponNo &&
                            (e.a.CouponType == 0 || e.a.CouponType == 1 || e.a.CouponType == 4 || e.a.CouponType == 7))
                .OrderBy(e => e.a.ExcuteSeq).Select(e => new Promotion
                {
                    SDate = e.a.SDate,
                    CouponLevel = e.a.CouponLevel,
                    CouponType = e.a.CouponType,
                    DiscountNumber = e.a.DiscountNumber,
                    DiscountType = e.a.DiscountType,
                    EDate = e.a.EDate,
                    IsCoupon = e.a.IsCoupon,
                    ProductRecord = e.a.ProductRecord,
                    PromotionId = e.a.PromotionId,
                    TargetNumber = e.a.TargetNumber,
                    ShowType = e.a.ShowType,
                    PromotionNo = e.a.PromotionNo,
                    PromotionKey = e.a.PromotionKey,
                    PromotionName = e.a.PromotionName,
                    TargetUrl = e.a.TargetUrl,
                    ExcuteSeq = e.a.ExcuteSeq,
                    TargetNum = e.a.TargetNum,
                    promotionConflicts = e.b,
                    CouponNo = e.a.CouponNo,
                    LimitedCount = e.a.LimitedCount,
                    LimitedTotalCount = e.a.LimitedTotalCount
                }).FirstOrDefault();
                if (promo != null)
                {
                    if (promotions.Where(e => e.PromotionKey == promo.PromotionKey).Count() <= 0)
                    {
                        if (_context.CouponUsed.AsNoTracking().Where(e => e.CouponNo == CouponNo &&
                                                                     e.NumberInfoId == memberdata.NumberInfoKey).Count() < promo.LimitedCount)
                        {
                            if (promo.LimitedTotalCount != 0)
                            {
                                if (_context.CouponUsed.AsNoTracking().Where(e => e.CouponNo == CouponNo).Count() >= promo.LimitedTotalCount)
                                {
                                    _toastService.ShowWarning("優惠代碼已被使用完畢!");
                                    await _jSRuntime.InvokeVoidAsync("clearData");
                                    return;
                                }
                                else
                                {
                                    Total = CountTotal();
                                    CouponNos.Add(CouponNo);
                                    promotions.Add(promo);
                                    CountDisCount();
                                }
                            }
                            else
                            {
                                Total = CountTotal();
                                CouponNos.Add(CouponNo);
                                promotions.Add(promo);
                                CountDisCount();
                            }
                        }
                        else
                        {
                            if (promo.LimitedCount > 0)
                            {
                                _toastService.ShowWarning("優惠代碼使用次數已達上限");
                            }
                        }
                    }
                    else
                    {
                        _toastService.ShowWarning("優惠已存在，請勿重複輸入");
                    }
                }
                else
                {
                    _toastService.ShowWarning("查無優惠，請確認是否輸入正確及效期，謝謝。");
                }
            }
            await _jSRuntime.InvokeVoidAsync("clearData");
        }
        /// <summary>
        /// Each call flips IsSame. Copying fills the recipient fields from the member, and zones2
        /// comes from the member's city (city key 0 when no name matches), sorted by SortBy.
        /// Un-copying blanks the fields and empties zones2. Shipping is recalculated because the
        /// zone can change the outlying flag.
        /// </summary>
        protected void Copy()
        {
            IsSame = !IsSame;
            if (IsSame)
            {
                OrderMaster.Contactor = memberdata.Name;
                OrderMaster.Phone1 = memberdata.Tel;
                OrderMaster.Address = memberdata.Address;
                OrderMaster.City = memberdata.City;
                int citykey = _context.City.Where(e => e.CityName == memberdata.City).Select(e => e.CityKey).FirstOrDefault();
                zones2 = _context.Zone.Where(e => e.CityKey == citykey).OrderBy(e => e.SortBy).ToList();
                OrderMaster.Zone = memberdata.Zone;
                OrderMaster.ReceiverZipCode = memberdata.ZipCode;
            }
            else
            {
                OrderMaster.Contactor = "";
                OrderMaster.Phone1 = "";
                OrderMaster.Address = "";
                OrderMaster.City = "";
                OrderMaster.Zone = "";
                OrderMaster.ReceiverZipCode = "";
                zones2.Clear();
            }
            ReCountShip();
        }
        /// <summary>
        /// Saves coupons, promotions, the voucher amount when BackUse is on, and the order draft,
        /// then submits the store-selection form through the JS formsubmit function. The saves must
        /// finish before the submit because OnAfterRenderAsync restores from them after the page
        /// returns.
        /// </summary>
        protected async void ChooseStore()
        {
            //Protected Browser Storage
            await _protectedLocalStorge.SetAsync(localStoreKey.CouponNosKey, JsonSerializer.Serialize(CouponNos));
            await _protectedLocalStorge.SetAsync(localStoreKey.promotionsKey, JsonSerializer.Serialize(promotions));
            //購物金
            if (GiftVoucherSetting.BackUse)
            {
                await _protectedLocalStorge.SetAsync(localStoreKey.GiftVoucherKey, GiftVoucher);
            }
            await _protectedLocalStorge.SetAsync(orderdataStr, JsonSerializer.Serialize(OrderMaster));
            await _jSRuntime.InvokeAsync<string>("formsubmit", "ChooseStoreForm");
        }
        //改變城市
        protected async Task ChangeCity(ChangeEventArgs e)
        {
            var city = _context.City.Where(ee => ee.CityKey == int.Parse(e.Value.ToString())).FirstOrDefault();
            if (city != null)
            {
                memberdata.City = city.CityName;
                memberdata.Zone = "";
                memberdata.ZipCode = "";
            }

            int id = int.Parse(e.Value.ToString());
            await Task.Run(() =>
            {
                zones = _optionService.GetZonesByCity(id);
            });
            ReCountShip();
            StateHasChanged();
        }
        /// <summary>
        /// Copies the selected zone's name and zip into the member address only; the order's zone,
        /// and so the shipping fee, is unchanged.
        /// </summary>
        protected async Task ChangeZone(ChangeEventArgs e)
        {
            var zone = _context.Zone.Where(ee => ee.ZoneKey == int.Parse(e.Value.ToString())).FirstOrDefault();
            if (zone != null)
            {
                memberdata.ZipCode = zone.Zip;
                memberdata.Zone = zone.ZoneName;
            }
            await Task.Run(() =>
            {
            });
            ReCountShip();
            StateHasChanged();
        }
        //改變城市
        protected async Task ChangeCity2(ChangeEventArgs e)
        {
            var city = _context.City.Where(ee => ee.CityKey == int.Parse(e.Value.ToString())).FirstOrDefault();
            if (city != null)
            {
                OrderMaster.City = city.CityName;
                OrderMaster.Zone = "";
                OrderMaster.ReceiverZipCode = "";
            }

            int id = int.Parse(e.Value.ToString());
            await Task.Run(() =>
            {
                zones2 = _optionService.GetZonesByCity(id);
            });
            ReCountShip();
            StateHasChanged();
        }
        /// <summary>
        /// Setting the recipient zone lets ReCountShip read that zone's outlying flag and choose
        /// the matching fee and threshold.
        /// </summary>
        protected async Task ChangeZone2(ChangeEventArgs e)
        {
            var zone = _context.Zone.Where(ee => ee.ZoneKey == int.Parse(e.Value.ToString())).FirstOrDefault();

            if (zone != null)
            {
                OrderMaster.ReceiverZipCode = zone.Zip;
                OrderMaster.Zone = zone.ZoneName;
            }
            await Task.Run(() =>
            {
            });
            ReCountShip();
            StateHasChanged();
        }
    }
}
