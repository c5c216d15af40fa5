/*
 * Runs the checkout for paying an activity sign-up. When OrderNo matches an open sign-up, the page
 * builds a one-line cart from the activity, its setting and the sign-up's summed charges. On first
 * render it restores coupon codes and promotions from protected local storage, an order draft and
 * store-pickup choice from session storage, then works out the total and discounts. Coupon entry
 * looks up a current coupon, checks usage limits and reruns CountDisCount, which applies
 * promotions in ExcuteSeq order and accumulates OrderMaster.Discount, Total and an HTML summary.
 * StartActivityPay checks contact data and seat limits, then saves the order and marks the sign-up
 * paid in one transaction before navigating to payment.
 */
using BrabeTia.Models.Orders;
using BrabeTia.Models.SignUp;
using BrabeTia.Models.WebSites;
using BrabeTia.Service.WebSites.InterFaces;
using Blazored.Toast.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.EntityFrameworkCore;
using Microsoft.JSInterop;
using MoreLinq;
using System.Diagnostics;
using Z.EntityFramework.Plus;
using OrderDetail = BrabeTia.Models.Orders.OrderDetail;
using System.Text.Json;
using BrabeTia.Models.FBPixel;
using Purchase = BrabeTia.Models.FBPixel.Purchase;
using BrabeTia.Service.GiftVoucher;
using Microsoft.AspNetCore.Components.Server;
using Hangfire;

namespace BrabeTia.Public.PublicApp.Cart
{
    public partial class PaymentActivityFormBase : PublicBase
    {
        /// <summary>
        /// The sign-up key as text: OnParametersSet compares it with SignUpKey.ToString(). An empty
        /// value leaves the cart empty.
        /// </summary>
        [Parameter]
        public string OrderNo { get; set; } = "";

        /// <summary>
        /// Current user. Its MemberKey selects memberdata, and its UserInfoId is stamped on cart
        /// and order-detail rows.
        /// </summary>
        public BrabeTia.Models.Core.UserInfo user { get; set; }

        protected bool IsSame { get; set; } = false;
        protected bool IsOutlying { get; set; } = false;
        /// <summary>
        /// The order being built. OnInitialized creates it only when null, and first render may
        /// replace it with the session draft. CountDisCount writes Discount to it, and
        /// StartActivityPay fills in the rest and saves it.
        /// </summary>
        protected OrderMaster OrderMaster { get; set; }
        /// <summary>
        /// The member record for the current user. It supplies NumberInfoKey and the Name, Tel and
        /// Email that StartActivityPay requires and copies onto the order.
        /// </summary>
        protected BrabeTia.Models.WebSites.NumberInfo memberdata { get; set; }
        /// <summary>
        /// Cart lines. On this page OnParametersSet fills it with at most one line, for the
        /// sign-up.
        /// </summary>
        public List<ShopCar> shopCars { get; set; } = new List<ShopCar>();
        /// <summary>
        /// Promotions applied to the cart. CountDisCount reorders this list by ExcuteSeq and sets
        /// DisCountMoney on the entries it applies.
        /// </summary>
        protected List<Promotion> promotions { get; set; } = new List<Promotion>();
        /// <summary>
        /// HTML list items, one per applied promotion. CountDisCount rebuilds it on every run, and
        /// StartActivityPay stores it on the order only when it is non-empty.
        /// </summary>
        protected string promotionString { get; set; } = "";
        /// <summary>
        /// Running payable amount. It is CountTotal minus each discount applied in CountDisCount.
        /// CountDisCount only subtracts from it, so callers reset it with CountTotal before each
        /// run.
        /// </summary>
        protected decimal Total { get; set; }
        /// <summary>
        /// Coupon code bound to the input that EnterClick reads.
        /// </summary>
        protected string CouponNo { get; set; } = "";
        /// <summary>
        /// Coupon codes accepted so far. StartActivityPay passes them to AddCouponsUsed together
        /// with promotions.
        /// </summary>
        public List<string> CouponNos { get; set; } = new List<string>();
        /// <summary>
        /// Gift-voucher amount the member chose to apply. SetGiftVoucher sets it, and
        /// StartActivityPay copies it to the order only if the live balance still covers it.
        /// </summary>
        public decimal GiftVoucher { get; set; }
        /// <summary>
        /// Amount typed by the member, checked by SetGiftVoucher before it becomes GiftVoucher.
        /// </summary>
        public decimal InputGiftVoucher { get; set; }
        /// <summary>
        /// Member's voucher balance, read once in OnInitialized and used by SetGiftVoucher.
        /// </summary>
        public decimal LeftGiftVoucher { get; set; }

        /// <summary>
        /// Keys read and then deleted from protected local storage on first render.
        /// </summary>
        protected LocalStoreKey localStoreKey { get; } = new LocalStoreKey();

        /// <summary>
        /// Holds the two storage key names, so the reads and deletes in OnAfterRenderAsync use the
        /// same strings.
        /// </summary>
        protected class LocalStoreKey
        {
            public string CouponNosKey = "CouponNos";
            public string promotionsKey = "promotions";
        }


        /// <summary>
        /// Rebuilds the cart whenever parameters are set. A sign-up with StatusCode 0 becomes one
        /// ShopCar line, and the line is enriched with images, the SignUp entity and its details
        /// and charges.
        /// </summary>
        protected override void OnParametersSet()
        {

            // Cleared first, so a repeated call or a changed OrderNo never adds a second line.
            shopCars.Clear();
            if (!string.IsNullOrEmpty(OrderNo))
            {
                SignUp signUp ;
                using (var db = _dbContextFactory.CreateDbContext())
                {
                    // Only sign-ups with StatusCode 0 qualify. StartActivityPay sets the status to
                    // 1, so after payment the same OrderNo yields an empty cart.
                    signUp = _context.SignUp.Where(e => e.SignUpKey.ToString() == OrderNo && e.StatusCode == 0).FirstOrDefault();


                    // With no open sign-up the cart stays empty, so CountTotal later returns 0.
                    if (signUp != null)
                    {
                        var activity = _context.Activity.Where(e => e.ActivityKey == signUp.ActivityKey).FirstOrDefault();
                        var activitySetting = _context.ActivitySetting.Where(e => e.ActivitySettingKey == signUp.ActivitySettingKey).FirstOrDefault();
                        // Price of the sign-up: ActivityChargeAmount summed over every
                        // SignUpDetail row's charge. For example, details pointing at charges of
                        // 500 and 300 give 800, and a charge referenced by two details counts
                        // twice.
                        var tempAmount = _context.SignUpDetail.Join(_context.ActivityCharge, a => a.ActivityChargeKey, b => b.ActivityChargeKey, (a, b) => new { a, b }).Where(h => h.a.SignUpKey == signUp.SignUpKey).Sum(h => h.b.ActivityChargeAmount);
                        var now = DateTime.Now;
                        user = _userService.getCurrentUser();
                        List<BrabeTia.Models.WebSites.ShopCar> tempData = new List<BrabeTia.Models.WebSites.ShopCar>();
                        // ProductKey carries the ActivitySettingKey, which StartActivityPay uses
                        // for the capacity check. ProductDetailKey carries the SignUpKey, which it
                        // uses to mark the sign-up paid. StandardPrice and SpecialPrice are both
                        // the summed charge amount, and Qty is 1.
                        tempData.Add(new BrabeTia.Models.WebSites.ShopCar()
                        {
                            MemberId = user.MemberKey,
                            ProductKey = signUp.ActivitySettingKey,
                            ProductDetailKey = signUp.SignUpKey,
                            ProductName = activity.ActivityName,
                            ProductExtName = activitySetting.ActivitySettingName,
                            ProductNo = activity.ActivityNo,
                            ProductSerNo = activitySetting.ActivitySettingNo,
                            StandardPrice = tempAmount,
                            SpecialPrice = tempAmount,
                            Qty = 1,
                            LastUpdatedBy = user.UserInfoId,
                            LastUpdatedTime = now,
                            CreatedBy = user.UserInfoId,
                            CreatedTime = now,
                            CartType = 1,
                            ActivityKey = activitySetting.ActivityKey,
                        });

                        // tempData is an in-memory list, so this query runs in memory and issues
                        // separate database queries per line. Those queries fetch the activity's
                        // main images of type ship ordered by SortBy, plus the SignUp row.
                        // SignUpDetails and ActivityCharges are loaded only when ActivityKey is
                        // non-zero and are null otherwise. Ordered by CreatedTime, which makes no
                        // difference for a single line.
                        shopCars = (from q in
                                        (from a in tempData
                                         select new
                                         {
                                             a,
                                             Images = (from b1 in _context.ResourceImagesFiles
                                                       join b2 in _context.ActivityImage
                                                       on b1.ResourceImagesFilesId equals b2.ResourceImagesFilesId
                                                       where b2.ActivityKey == a.ActivityKey
                                                       && b2.ImageType == (int)FileUploadType.ship
                                                       && b2.IsMain == true
                                                       orderby b2.SortBy
                                                       select new BrabeTia.Models.WebSites.ResourceImagesFiles
                                                       {
                                                           LoadPath = b1.LoadPath,
                                                           IsMain = b2.IsMain,
                                                           Alt = b1.Alt,
                                                           Title = b1.Title,
                                                           ImageType = b2.ImageType,
                                                       }).ToList(),
                                         })
                                    let b = new
                                    {
                                        a = q.a,
                                        b = q.Images,
                                        c = _context.SignUp.Where(c1 => c1.SignUpKey == q.a.ProductDetailKey).FirstOrDefault()
                                    }
                                    let d = b.a.ActivityKey == 0 ? null : (from c1 in _context.SignUpDetail
                                                                           where c1.SignUpKey == b.a.ProductDetailKey
                                                                           select c1).ToList()
                                    let e = b.a.ActivityKey == 0 ? null : (from c1 in _context.ActivityCharge where d.Select(c2 => c2.ActivityChargeKey).Contains(c1.ActivityChargeKey) select c1).ToList()
                                    orderby b.a.CreatedTime
                                    select new BrabeTia.Models.WebSites.ShopCar
                                    {
                                        // Total is Qty × SpecialPrice − Discount. For the single
                                        // line with an 800 charge and a Discount of 0, that gives
                                        // 1 × 800 − 0 = 800.
                                        ShopCarKey = b.a.ShopCarKey,
                                        Images = b.b,
                                        SpecialPrice = b.a.SpecialPrice,
                                        CreatedBy = b.a.CreatedBy,
                                        CreatedTime = b.a.CreatedTime,
                                        Discount = b.a.Discount,
                                        LastUpdatedBy = b.a.LastUpdatedBy,
                                        LastUpdatedTime = b.a.LastUpdatedTime,
                                        StandardPrice = b.a.StandardPrice,
                                        Alt = b.a.Alt,
                                        LoadPath = b.a.LoadPath,
                                        MemberId = b.a.MemberId,
                                        Qty = b.a.Qty,
                                        UnitPrice = b.a.UnitPrice,
                                        ProductDetailKey = b.a.ProductDetailKey,
                                        ProductExtName = b.a.ProductExtName,
                                        ProductKey = b.a.ProductKey,
                                        ProductName = b.a.ProductName,
                                        ProductNo = b.a.ProductNo,
                                        ProductSerNo = b.a.ProductSerNo,
                                        Title = b.a.Title,
                                        Total = b.a.Qty * b.a.SpecialPrice - b.a.Discount,
                                        ProductGroupId = b.a.ProductGroupId,
                                        ShopCarGroupId = b.a.ShopCarGroupId,
                                        ShipType = b.a.ShipType,
                                        CartType = b.a.CartType,
                                        ActivityKey = b.a.ActivityKey,
                                        SignUp = b.c,
                                        SignUpDetails = d,
                                        ActivityCharges = e,
                                    }).ToList();
                    }
                }
            }
        }

        /// <summary>
        /// Loads the user and member record, and creates a default draft order with PayType 2 tied
        /// to the member. It also reads the member's voucher balance. Storage reads wait for
        /// OnAfterRenderAsync.
        /// </summary>
        protected override void OnInitialized()
        {
            user = _userService.getCurrentUser();
            SetPromotions();
            using (var db = _dbContextFactory.CreateDbContext())
            {
                // MemberKey.Value throws when the user has no member key, so the page needs a
                // signed-in member.
                memberdata = db.NumberInfo.Where(e => e.NumberInfoKey == user.MemberKey.Value).FirstOrDefault();
                // The draft is created only once per component instance. A draft from session
                // storage replaces it later, on first render.
                if (OrderMaster == null)
                {
                    OrderMaster = new OrderMaster()
                    {
                        NumberInfoId = memberdata.NumberInfoKey,
                        NumberInfoKey = memberdata.NumberInfoKey,
                        PayType = 2,
                    };
                }
                // A snapshot of the balance. SetGiftVoucher checks against this value, while
                // StartActivityPay asks _cartState again at payment time.
                LeftGiftVoucher = _cartState.GetMemberGiftVoucher(memberdata.NumberInfoKey);
                base.OnInitialized();
            }
        }

        /// <summary>
        /// Browser storage and JS interop are only usable after rendering, so all restoring happens
        /// here, and only on the first render. initEnterCoupon is invoked after every render.
        /// </summary>
        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            if (firstRender)
            {
                try
                {
                    // Both values are JSON strings saved under the LocalStoreKey names.
                    var tempCouponNos = await _protectedLocalStorge.GetAsync<string>(localStoreKey.CouponNosKey);
                    var tempPromotions = await _protectedLocalStorge.GetAsync<string>(localStoreKey.promotionsKey);

                    // Each value is deleted after it is read, so a later visit does not reapply
                    // it. If reading or deserializing fails, the exception is logged and the
                    // defaults stay in place.
                    if (tempCouponNos.Success)
                    {
                        CouponNos = System.Text.Json.JsonSerializer.Deserialize<List<string>>(tempCouponNos.Value);
                        await _protectedLocalStorge.DeleteAsync(localStoreKey.CouponNosKey);
                    }
                    if (tempPromotions.Success)
                    {
                        promotions = System.Text.Json.JsonSerializer.Deserialize<List<Promotion>>(tempPromotions.Value);
                        await _protectedLocalStorge.DeleteAsync(localStoreKey.promotionsKey);
                    }
                }
                catch (Exception ex)
                {
                    Serilog.Log.Error(ex.ToString());
                }

                // The "orderdata" item is a JSON OrderMaster draft. The member keys are
                // overwritten with the current member, and gift voucher and shipping amounts are
                // zeroed so earlier amounts are not carried into this order.
                var sessionData = await _sessionStorage.GetItemAsStringAsync("orderdata");
                if (!string.IsNullOrEmpty(sessionData))
                {
                    sessionData.ToString();
                    OrderMaster = System.Text.Json.JsonSerializer.Deserialize<OrderMaster>(sessionData);
                    OrderMaster.NumberInfoId = memberdata.NumberInfoKey;
                    OrderMaster.NumberInfoKey = memberdata.NumberInfoKey;
                    OrderMaster.GiftVoucher = 0;
                    OrderMaster.ShipPay = 0;
                    OrderMaster.ShipPayDiscount = 0;
                    StateHasChanged();
                }

                // Total must be reset from CountTotal before CountDisCount, because CountDisCount
                // subtracts from Total rather than recomputing it.
                Total = CountTotal();
                CountDisCount();

                // Store-pickup details in session storage are copied onto the order's CVS fields
                // and C2CSelect.
                var LogisticsMapReturn = await _sessionStorage.GetItemAsync<BrabeTia.Models.ECPay.Logistics.LogisticsMapReturn>("logisticsMapReturn");
                if (LogisticsMapReturn != null)
                {
                    OrderMaster.CVSStoreID = LogisticsMapReturn.CVSStoreID;
                    OrderMaster.CVSStoreName = LogisticsMapReturn.CVSStoreName;
                    OrderMaster.CVSAddress = LogisticsMapReturn.CVSAddress;
                    OrderMaster.C2CSelect = LogisticsMapReturn.LogisticsSubType;
                    StateHasChanged();
                }
            }
            await _jSRuntime.InvokeVoidAsync("initEnterCoupon");
        }

        /// <summary>
        /// Handles a change in the coupon input. Only current coupon promotions of type Directly,
        /// Tag or Buy2Recive1 are accepted, each promotion only once, and each within its usage
        /// limits. On success it recomputes the discounts. The input is cleared through clearData
        /// in every case.
        /// </summary>
        protected async Task EnterChange(ChangeEventArgs changeEventArgs)
        {
            if (changeEventArgs.Value != null)
            {
                // This local variable hides the CouponNo property, so the bound property is not
                // changed here.
                string CouponNo = changeEventArgs.Value.ToString();
                // The start and end dates are compared against today's date, inclusive on both
                // ends.
                var checkDate = DateTime.Now.Date;

                // Among matching promotions, the one with the lowest ExcuteSeq is taken, with its
                // PromotionConflict rows loaded for the conflict check in CountDisCount.
                var promo = _context.Promotion
                    .Select(a => new { a.SDate, a.CouponLevel, a.CouponType, a.DiscountNumber, a.DiscountType, a.EDate, a.IsCoupon, a.ProductRecord, a.PromotionId, a.TargetNumber, a.ShowType, a.PromotionNo, a.PromotionKey, a.PromotionName, a.TargetUrl, a.ExcuteSeq, a.TargetNum, a.CouponNo, a.LimitedCount, a.LimitedTotalCount, promotionConflicts = _context.PromotionConflict.Where(b1 => b1.PromotionKey == a.PromotionKey).ToList() })
                    .Where(h =>
                        h.SDate <= checkDate
                        && h.EDate >= checkDate
                        && h.IsCoupon == true
                        && h.CouponNo == CouponNo
                        && (h.CouponType == (short)CouponType.Directly
                        || h.CouponType == (short)CouponType.Tag
                        || h.CouponType == (short)CouponType.Buy2Recive1)
                        )
                    .OrderBy(h => h.ExcuteSeq)
                    .Select(a => new Promotion()
                    {
                        SDate = a.SDate,
                        CouponLevel = a.CouponLevel,
                        CouponType = a.CouponType,
                        DiscountNumber = a.DiscountNumber,
                        DiscountType = a.DiscountType,
                        EDate = a.EDate,
                        IsCoupon = a.IsCoupon,
                        ProductRecord = a.ProductRecord,
                        PromotionId = a.PromotionId,
                        TargetNumber = a.TargetNumber,
                        ShowType = a.ShowType,
                        PromotionNo = a.PromotionNo,
                        PromotionKey = a.PromotionKey,
                        PromotionName = a.PromotionName,
                        TargetUrl = a.TargetUrl,
                        ExcuteSeq = a.ExcuteSeq,
                        TargetNum = a.TargetNum,
                        promotionConflicts = a.promotionConflicts,
                        CouponNo = a.CouponNo,
                        LimitedCount = a.LimitedCount,
                        LimitedTotalCount = a.LimitedTotalCount
                    })
                    .FirstOrDefault();
                if (promo != null)
                {
                    // A promotion already in the list is rejected by PromotionKey, even if it was
                    // reached through another code.
                    if (promotions.Where(e => e.PromotionKey == promo.PromotionKey).Count() <= 0)
                    {
                        // Per-member limit: this member's CouponUsed rows for the code are counted
                        // against LimitedCount. With a LimitedCount of 0, the check 0 >= 0 always
                        // holds, so such a code is always refused here.
                        if (_context.CouponUsed.AsNoTracking().Where(e => e.CouponNo == CouponNo && e.NumberInfoId == memberdata.NumberInfoKey).Count() >= promo.LimitedCount)
                        {
                            _toastService.ShowWarning("優惠代碼使用次數已達上限");
                        }
                        else if (promo.LimitedTotalCount > 0 && _context.CouponUsed.AsNoTracking().Where(e => e.CouponNo == CouponNo).Count() >= promo.LimitedTotalCount)
                        {
                            // Overall limit, checked only when LimitedTotalCount is positive: all
                            // members' uses of the code are counted.
                            _toastService.ShowWarning("優惠代碼已被使用完畢!");
                        }
                        else
                        {
                            // Total is reset, then CountDisCount reapplies every promotion,
                            // including the new one, from scratch.
                            Total = CountTotal();
                            CouponNos.Add(CouponNo);
                            promotions.Add(promo);
                            CountDisCount();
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
            // Clears the input through JS after every attempt, accepted or not.
            await _jSRuntime.InvokeVoidAsync("clearData");
        }

        /// <summary>
        /// Sums Total2 for ungrouped lines, and for grouped lines counts each distinct
        /// (ShopCarGroupId, Total2) pair once. For example, ungrouped lines of 800 and 200 plus two
        /// lines in group 5 each showing 300 give 800 + 200 + 300 = 1300.
        /// </summary>
        protected decimal CountTotal()
        {
            return shopCars.Where(e => !e.ShopCarGroupId.HasValue).Select(e => e.Total2).Sum()
                + shopCars.Where(e => e.ShopCarGroupId.HasValue).GroupBy(e => new { Gid = e.ShopCarGroupId, Total2 = e.Total2 }).Select(e => e.Key.Total2).Sum();
        }

        /// <summary>
        /// Applies promotions in ExcuteSeq order and skips any blocked by an earlier promotion's
        /// conflict rows. It adds each discount to OrderMaster.Discount, subtracts it from Total,
        /// and builds promotionString. Discount is reset to 0 at the start, but Total is not.
        /// </summary>
        protected void CountDisCount()
        {
            List<string> AllExcludeNos = new List<string>();

            foreach (var promo in promotions)
            {
                AllExcludeNos.AddRange(promo.promotionExcludes.Select(e => e.ExcludeNo).ToList());
            }

            var checkAmount = shopCars.Where(e => !AllExcludeNos.Contains(e.ProductNo) && !e.ShopCarGroupId.HasValue).Select(e => e.Total2).Sum();
            // Sorting first ensures earlier promotions have already been applied, and are in
            // usePromo, when a later one is checked for conflicts.
            promotions = promotions.OrderBy(e => e.ExcuteSeq).ToList();
            promotionString = "";
            List<Promotion> usePromo = new List<Promotion>();
            // Reset so repeated runs do not stack discounts on the order.
            OrderMaster.Discount = 0;
            for (int x = 0; x < promotions.Count; x++)
            {
                var item = promotions[x];
                // The first promotion is never blocked. Later ones are checked against promotions
                // with a strictly lower ExcuteSeq, so promotions with an equal ExcuteSeq never
                // block each other.
                if (x > 0)
                {
                    //檢查衝突
                    List<PromotionConflict> hasConflict = new List<PromotionConflict>();
                    // Conflict rows are loaded by their owner's PromotionKey, so
                    // exitem.PromotionKey is the earlier promotion itself. ExcludeType 0 always
                    // blocks the ToPromotionKey target. ExcludeType 1 blocks it only if the
                    // earlier promotion was actually applied in this run.
                    foreach (var beforeItem in promotions.Where(e => e.ExcuteSeq < item.ExcuteSeq))
                    {
                        foreach (var exitem in beforeItem.promotionConflicts)
                        {
                            switch (exitem.ExcludeType)
                            {
                                case 0:
                                    hasConflict.Add(exitem);
                                    break;
                                case 1:
                                    if (usePromo.Where(e => e.PromotionKey == exitem.PromotionKey).Count() > 0)
                                    {
                                        hasConflict.Add(exitem);
                                    }
                                    break;
                            }
                        }
                    }
                    // A blocked promotion stays in the list but adds no discount and is not added
                    // to usePromo.
                    if (hasConflict.Where(e => e.ToPromotionKey == item.PromotionKey).Count() > 0)
                    {
                        continue;
                    }
                }
                // Product numbers this promotion leaves out of its eligible lines.
                var excludeNos = item.promotionExcludes.Select(x => x.ExcludeNo).ToList();

                switch (item.CouponType)
                {
                    // Fixed amount off when the subtotal of ungrouped, non-excluded lines reaches
                    // TargetNumber. With CountWithDiscountBefore the raw subtotal is compared.
                    // Otherwise discounts already applied are subtracted first. For example, a
                    // subtotal of 1000 after 200 of earlier discount against a target of 900
                    // passes the first test but fails the second, since 800 < 900.
                    case (short)CouponType.Directly:
                        decimal tSum = 0;
                        tSum = shopCars.Where(e => !excludeNos.Contains(e.ProductNo) && !e.ShopCarGroupId.HasValue).Select(e => e.Total2).Sum();
                        if (item.CountWithDiscountBefore)
                        {
                            if (tSum >= item.TargetNumber)
                            {
                                OrderMaster.Discount += item.DiscountNumber;
                                Total -= item.DiscountNumber;
                                // One list item per applied promotion, with the amount formatted
                                // N0, which gives thousand separators and no decimals.
                                promotionString += $"<li class='discount' style='display: flex; justify-content: flex-end; color: #b52727;'><span>{item.PromotionName}</span><p style='display: inline-block; width: 100px; text-align: right; font-weight: bold;'>-${item.DiscountNumber.ToString("N0")}</p></li>";
                                item.DisCountMoney = item.DiscountNumber;
                                usePromo.Add(item);
                            }
                        }
                        else
                        {
                            if (tSum - OrderMaster.Discount >= item.TargetNumber)
                            {
                                OrderMaster.Discount += item.DiscountNumber;
                                Total -= item.DiscountNumber;
                                promotionString += $"<li class='discount' style='display: flex; justify-content: flex-end; color: #b52727;'><span>{item.PromotionName}</span><p style='display: inline-block; width: 100px; text-align: right; font-weight: bold;'>-${item.DiscountNumber.ToString("N0")}</p></li>";
                                item.DisCountMoney = item.DiscountNumber;
                                usePromo.Add(item);
                            }
                        }
                        break;
                    // Percentage discount. Grouped lines also count toward the threshold.
                    // DiscountNumber is the fraction kept, applied to the running Total rather
                    // than the eligible subtotal. For example, a Total of 1000 and a
                    // DiscountNumber of 0.9 give 1000 × 0.1 = 100 off, leaving 900.
                    case (short)CouponType.Tag:
                        {
                            decimal tsum = 0;
                            tsum = shopCars.Where(e => !excludeNos.Contains(e.ProductNo)).Select(e => e.Total2).Sum();
                            if (item.CountWithDiscountBefore)
                            {
                                if (tsum >= item.TargetNumber)
                                {
                                    decimal tAmount = Total * (1 - item.DiscountNumber);
                                    OrderMaster.Discount += tAmount;
                                    Total -= tAmount;
                                    promotionString += $"<li class='discount' style='display: flex; justify-content: flex-end; color: #b52727;'><span>{item.PromotionName}</span><p style='display: inline-block; width: 100px; text-align: right; font-weight: bold;'>-${tAmount.ToString("N0")}</p></li>";
                                    item.DisCountMoney = tAmount;
                                    usePromo.Add(item);
                                }
                            }
                            else
                            {
                                if (tsum - OrderMaster.Discount >= item.TargetNumber)
                                {
                                    decimal tAmount = Total * (1 - item.DiscountNumber);
                                    OrderMaster.Discount += tAmount;
                                    Total -= tAmount;
                                    promotionString += $"<li class='discount' style='display: flex; justify-content: flex-end; color: #b52727;'><span>{item.PromotionName}</span><p style='display: inline-block; width: 100px; text-align: right; font-weight: bold;'>-${tAmount.ToString("N0")}</p></li>";
                                    item.DisCountMoney = tAmount;
                                    usePromo.Add(item);
                                }
                            }
                        }
                        break;
                    // Pair discount. Quantities are counted for lines whose class is in zone 1 and
                    // in zone 2, and each matched pair earns DiscountNumber. For example, 3 zone-1
                    // items, 2 zone-2 items and a DiscountNumber of 50 give min(3, 2) × 50 = 100.
                    // DisCountMoney is not set in this branch.
                    case (short)CouponType.Pair:
                        var usageProduct = shopCars.Where(e => !excludeNos.Contains(e.ProductNo) && !e.ShopCarGroupId.HasValue).ToList();
                        var zone1 = item.promotionPairs.Where(e => e.ZoneType == zoneType.Zone1).Select(e => e.ProductClassId).ToList();
                        var zone2 = item.promotionPairs.Where(e => e.ZoneType == zoneType.Zone2).Select(e => e.ProductClassId).ToList();
                        var zone1Count = usageProduct.Where(e => e.ProductClassId.HasValue && zone1.Contains(e.ProductClassId)).Select(e => e.Qty).Sum();
                        var zone2Count = usageProduct.Where(e => e.ProductClassId.HasValue && zone2.Contains(e.ProductClassId)).Select(e => e.Qty).Sum();
                        var canBuyCount = Math.Min(zone1Count, zone2Count);
                        var disAmount = canBuyCount * item.DiscountNumber;
                        if (disAmount > 0)
                        {
                            OrderMaster.Discount += disAmount;
                            Total -= disAmount;
                            promotionString += $"<li class='discount' style='display: flex; justify-content: flex-end; color: #b52727;'><span>{item.PromotionName}</span><p style='display: inline-block; width: 100px; text-align: right; font-weight: bold;'>-${disAmount.ToString("N0")}</p></li>";
                            usePromo.Add(item);
                        }
                        break;
                    // Bundle pricing for lines priced exactly TargetNumber. Each full set of
                    // TargetNum units costs DiscountNumber, and the rest cost TargetNumber each.
                    // For example, with a price of 100, a set size of 3, a set price of 200 and 7
                    // units, discountAmount is 2 × 200 + 1 × 100 = 500, and the discount is 700 −
                    // 500 = 200.
                    case (short)CouponType.Buy2Recive1:
                        decimal bSum = 0;
                        var buyq = shopCars.Where(e => e.SpecialPrice == item.TargetNumber && !excludeNos.Contains(e.ProductNo) && !e.ShopCarGroupId.HasValue).ToList();
                        var buy = buyq.Select(e => e.Qty).Sum();
                        var dqty = Math.Floor(buy / item.TargetNum);
                        var discountAmount = dqty * item.DiscountNumber + (buy - (dqty * item.TargetNum)) * item.TargetNumber;
                        bSum = buy * item.TargetNumber - discountAmount;
                        // The discount is applied whenever it is non-zero.
                        if (bSum != 0)
                        {
                            OrderMaster.Discount += bSum;
                            Total -= bSum;
                            promotionString += $"<li class='discount' style='display: flex; justify-content: flex-end; color: #b52727;'><span>{item.PromotionName}</span><p style='display: inline-block; width: 100px; text-align: right; font-weight: bold;'>-${bSum.ToString("N0")}</p></li>";
                            item.DisCountMoney = bSum;
                            usePromo.Add(item);
                        }
                        break;
                    // Bundles within one ProductClassId. Each full set of TargetNum units costs
                    // DiscountNumber, and leftover units are priced at the class's highest
                    // SpecialPrice. For example, prices 300, 300 and 200, a set of 3 and a set
                    // price of 600 give 800 − 600 = 200 off. The discount applies only when
                    // positive.
                    case (short)CouponType.Group:
                        var groupItems = shopCars.Where(e => !excludeNos.Contains(e.ProductNo) && !e.ShopCarGroupId.HasValue).Where(e => e.ProductClassId == item.ProductClassId).ToList();
                        decimal bzSum = 0;
                        var bzBuy = groupItems.Select(e => e.Qty).Sum();
                        var bzBuyMoney = groupItems.Select(e => e.Qty * e.SpecialPrice).Sum();
                        var bzGroupQty = Math.Floor(bzBuy / item.TargetNum);
                        var bzMaxItem = groupItems.OrderByDescending(e => e.SpecialPrice).Select(e => e.SpecialPrice).FirstOrDefault();
                        var bzGroupPayQty = bzBuy - (item.TargetNum * bzGroupQty);
                        var bzGroupFreeQty = bzGroupQty * item.DiscountNumber + bzGroupPayQty * bzMaxItem;
                        bzSum = bzBuyMoney - bzGroupFreeQty;

                        if (bzSum > 0)
                        {
                            OrderMaster.Discount += bzSum;
                            Total -= bzSum;
                            promotionString += $"<li class='discount' style='display: flex; justify-content: flex-end; color: #b52727;'><span>{item.PromotionName}</span><p style='display: inline-block; width: 100px; text-align: right; font-weight: bold;'>-${bzSum.ToString("N0")}</p></li>";
                            item.DisCountMoney = bzSum;
                            usePromo.Add(item);
                        }
                        break;
                    // Fixed amount with no threshold, applied only when strictly below the running
                    // Total. With a Total of 500, a 100 discount leaves 400, while a 500 discount
                    // is skipped.
                    case (short)CouponType.SpecialMoney:
                        if (item.DiscountNumber < Total)
                        {
                            OrderMaster.Discount += item.DiscountNumber;
                            Total -= item.DiscountNumber;
                            promotionString += $"<li class='discount' style='display: flex; justify-content: flex-end; color: #b52727;'><span>{item.PromotionName}</span><p style='display: inline-block; width: 100px; text-align: right; font-weight: bold;'>-${item.DiscountNumber.ToString("N0")}</p></li>";
                            item.DisCountMoney = item.DiscountNumber;
                            usePromo.Add(item);
                        }
                        break;
                    // Sets of TargetNum units within one class are priced at DiscountNumber × the
                    // cheapest SpecialPrice per unit. Leftover units are priced at the highest
                    // price. For example, prices 300, 200 and 100, a set of 3 and a DiscountNumber
                    // of 0.8 give 0.8 × 3 × 100 = 240 paid, so 600 − 240 = 360 off.
                    case (short)CouponType.Infinite:
                        var allItems = shopCars.Where(e => !excludeNos.Contains(e.ProductNo) && !e.ShopCarGroupId.HasValue).Where(e => e.ProductClassId == item.ProductClassId).ToList();
                        decimal zzSum = 0;
                        var zzBuy = allItems.Select(e => e.Qty).Sum();
                        var zzBuyMoney = allItems.Select(e => e.Qty * e.SpecialPrice).Sum();
                        var groupqty = Math.Floor(zzBuy / item.TargetNum);
                        var maxItem = allItems.OrderByDescending(e => e.SpecialPrice).Select(e => e.SpecialPrice).FirstOrDefault();
                        var zzGroupFreeQty = (zzBuy - (item.TargetNum * groupqty)) * maxItem;
                        var zzMinItem = item.DiscountNumber * (groupqty * item.TargetNum * allItems.OrderBy(e => e.SpecialPrice).Select(e => e.SpecialPrice).FirstOrDefault());
                        var groupFreeQty = zzGroupFreeQty + zzMinItem;
                        zzSum = zzBuyMoney - groupFreeQty;

                        if (zzSum > 0)
                        {
                            OrderMaster.Discount += zzSum;
                            Total -= zzSum;
                            promotionString += $"<li class='discount' style='display: flex; justify-content: flex-end; color: #b52727;'><span>{item.PromotionName}</span><p style='display: inline-block; width: 100px; text-align: right; font-weight: bold;'>-${zzSum.ToString("N0")}</p></li>";
                            item.DisCountMoney = zzSum;
                            usePromo.Add(item);
                        }
                        break;
                }
            }

            // Re-renders so the new totals and promotionString appear.
            StateHasChanged();
        }

        /// <summary>
        /// Accepts the typed amount only if the balance snapshot covers it. Total is not changed
        /// here; StartActivityPay subtracts GiftVoucher when computing FTotal.
        /// </summary>
        protected void SetGiftVoucher()
        {
            if (LeftGiftVoucher >= InputGiftVoucher)
            {
                GiftVoucher = InputGiftVoucher;
                StateHasChanged();
            }
            else
            {
                _toastService.ShowWarning("優惠金不足!");
            }
        }

        /// <summary>
        /// Button path for coupon entry using the bound CouponNo. It also accepts SpecialMoney
        /// coupons. When the per-member count reaches LimitedCount, a warning shows only if
        /// LimitedCount is positive, so a LimitedCount of 0 rejects the code without a message.
        /// </summary>
        protected async Task EnterClick()
        {
            if (!string.IsNullOrEmpty(CouponNo))
            {
                var checkDate = DateTime.Now.Date;
                var promo = _context.Promotion
                    .Select(a => new { a.SDate, a.CouponLevel, a.CouponType, a.DiscountNumber, a.DiscountType, a.EDate, a.IsCoupon, a.ProductRecord, a.PromotionId, a.TargetNumber, a.ShowType, a.PromotionNo, a.PromotionKey, a.PromotionName, a.TargetUrl, a.ExcuteSeq, a.TargetNum, a.CouponNo, a.LimitedCount, a.LimitedTotalCount, promotionConflicts = _context.PromotionConflict.Where(b1 => b1.PromotionKey == a.PromotionKey).ToList() })
                    .Where(h =>
                        h.SDate <= checkDate
                        && h.EDate >= checkDate
                        && h.IsCoupon == true
                        && h.CouponNo == CouponNo
                        && (h.CouponType == (short)CouponType.Directly
                        || h.CouponType == (short)CouponType.Tag
                        || h.CouponType == (short)CouponType.Buy2Recive1
                        || h.CouponType == (short)CouponType.SpecialMoney)
                        )
                    .OrderBy(h => h.ExcuteSeq)
                    .Select(a => new Promotion()
                    {
                        SDate = a.SDate,
                        CouponLevel = a.CouponLevel,
                        CouponType = a.CouponType,
                        DiscountNumber = a.DiscountNumber,
                        DiscountType = a.DiscountType,
                        EDate = a.EDate,
                        IsCoupon = a.IsCoupon,
                        ProductRecord = a.ProductRecord,
                        PromotionId = a.PromotionId,
                        TargetNumber = a.TargetNumber,
                        ShowType = a.ShowType,
                        PromotionNo = a.PromotionNo,
                        PromotionKey = a.PromotionKey,
                        PromotionName = a.PromotionName,
                        TargetUrl = a.TargetUrl,
                        ExcuteSeq = a.ExcuteSeq,
                        TargetNum = a.TargetNum,
                        promotionConflicts = a.promotionConflicts,
                        CouponNo = a.CouponNo,
                        LimitedCount = a.LimitedCount,
                        LimitedTotalCount = a.LimitedTotalCount
                    }).FirstOrDefault();

                if (promo != null)
                {
                    if (promotions.Where(e => e.PromotionKey == promo.PromotionKey).Count() <= 0)
                    {
                        if (_context.CouponUsed.AsNoTracking().Where(e => e.CouponNo == CouponNo && e.NumberInfoId == memberdata.NumberInfoKey).Count() < promo.LimitedCount)
                        {
                            if (promo.LimitedTotalCount > 0 && _context.CouponUsed.AsNoTracking().Where(e => e.CouponNo == CouponNo).Count() >= promo.LimitedTotalCount)
                            {
                                _toastService.ShowWarning("優惠代碼已被使用完畢!");
                                // Returns early, so clearData is not called twice on this path.
                                await _jSRuntime.InvokeVoidAsync("clearData");
                                return;
                            }
                            else
                            {
                                // Same recompute as in EnterChange: reset Total, record the code
                                // and promotion, and reapply all promotions.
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
        /// Places the order. It first requires the member's name, phone and email, showing every
        /// missing one. It then checks activity capacity, saves the order, details, coupon and
        /// voucher use, and marks the sign-up paid in one transaction. Afterwards it reports the
        /// payment event, clears session data and navigates by PayType.
        /// </summary>
        protected void StartActivityPay()
        {
            bool Check = true;
            Purchase pixelMessage = new Purchase();

            if (string.IsNullOrEmpty(memberdata.Name))
            {
                Check = false;
                _toastService.ShowWarning("請填訂購人");
            }
            if (string.IsNullOrEmpty(memberdata.Tel))
            {
                Check = false;
                _toastService.ShowWarning("請填寫電話");
            }
            if (string.IsNullOrEmpty(memberdata.Email))
            {
                Check = false;
                _toastService.ShowWarning("請填寫E-Mail");
            }

            if (Check)
            {
                // A separate context from the factory holds the transaction, so all writes below
                // commit or roll back together.
                var tempcontext = _dbContextFactory.CreateDbContext();
                var Transaction = tempcontext.Database.BeginTransaction();
                try
                {

                    // Each line's ProductKey is an ActivitySettingKey. A LimitCount of 0, or a
                    // missing setting, throws "not found". If the paid sign-ups (StatusCode 1)
                    // already reach LimitCount, it throws "full". For example, a limit of 20 with
                    // 20 paid stops the order. The current sign-up is still at status 0 and is not
                    // counted. Either throw lands in the catch below.
                    foreach (var item in shopCars)
                    {
                        var ActivityMaxCount = tempcontext.ActivitySetting.Where(e => e.ActivitySettingKey == item.ProductKey).Select(e => e.LimitCount).FirstOrDefault();
                        if (ActivityMaxCount == 0)
                        {
                            throw new Exception("查無此報名表");
                        }
                        if (tempcontext.SignUp.Where(e => e.ActivitySettingKey == item.ProductKey && e.StatusCode == 1).Count() >= ActivityMaxCount)
                        {
                            throw new Exception("此時段報名人數已滿");
                        }
                    }
                    // The id is assigned before AddCouponsUsed, which receives it to link the
                    // coupon use to this order.
                    OrderMaster.OrderMasterId = Guid.NewGuid();
                    PaymentFormBase.AddCouponsUsed(tempcontext, CouponNos, promotions, memberdata.NumberInfoKey, OrderMaster.OrderMasterId);


                    OrderMaster.OrderNo = this._orderNoService.GetOrderNo(DateTime.Now);
                    OrderMaster.CreatedTime = DateTime.Now;
                    OrderMaster.LastUpdateTime = DateTime.Now;
                    OrderMaster.StatusCode = 0;
                    // Compared with the member's live balance. If the check fails, GiftVoucher
                    // keeps its previous value, which the session-draft path set to 0.
                    if (this.GiftVoucher <= _cartState.GetMemberGiftVoucher(OrderMaster.NumberInfoKey.Value))
                    {
                        OrderMaster.GiftVoucher = this.GiftVoucher;
                    }

                    OrderMaster.Contactor = memberdata.Name;
                    OrderMaster.EMail = memberdata.Email;
                    OrderMaster.Phone1 = memberdata.Tel;

                    // Total here is the pre-discount CountTotal. FTotal subtracts Discount and
                    // GiftVoucher, for example 1300 − 200 − 100 = 1000. Shipping is not included.
                    OrderMaster.Total = CountTotal();
                    OrderMaster.FTotal = OrderMaster.Total - OrderMaster.Discount - OrderMaster.GiftVoucher;


                    OrderMaster.FromType = 1;
                    if (promotionString.Length > 0)
                    {
                        OrderMaster.PromotionString = promotionString;
                    }

                    // Added before AddGiftVoucherUsed, which receives the order with its final
                    // GiftVoucher.
                    tempcontext.OrderMaster.Add(OrderMaster);

                    PaymentFormBase.AddGiftVoucherUsed(tempcontext, OrderMaster);

                    List<OrderDetail> orderDetail = new List<OrderDetail>();
                    foreach (var item in shopCars)
                    {
                        // One detail per cart line. Name, setting name and standard price are
                        // joined with slashes, and Discount is 0 since discounts sit on the
                        // master.
                        orderDetail.Add(new OrderDetail()
                        {
                            OrderDetailId = Guid.NewGuid(),
                            OrderMasterId = OrderMaster.OrderMasterId,
                            ProductKey = item.ProductKey,
                            ProductDetailKey = item.ProductDetailKey,
                            ProductName = $"{item.ProductName}/{item.ProductExtName}/{item.StandardPrice}",
                            CreatedBy = user.UserInfoId,
                            CreatedTime = DateTime.Now,
                            Discount = 0,
                            LastUpdateBy = user.UserInfoId,
                            LastUpdateTime = DateTime.Now,
                            Qty = item.Qty,
                            Total = item.SpecialPrice * item.Qty,
                            UnitPrice = item.SpecialPrice,
                            FromType = 1
                        });

                        // This Z.EntityFramework.Plus batch update runs directly against the
                        // database rather than through SaveChanges. Status 1 makes the sign-up
                        // count toward capacity and stops it matching in OnParametersSet.
                        tempcontext.SignUp.Where(e => e.SignUpKey == item.ProductDetailKey).Update(e => new SignUp
                        {
                            StatusCode = 1
                        });
                    }
                    tempcontext.OrderDetail.AddRange(orderDetail);

                    tempcontext.SaveChanges();
                    Transaction.Commit();
                    // When the gift-voucher setting's BackUse is on, Hangfire recounts the
                    // member's vouchers 20 seconds after the commit.
                    if ( _settingService.GetGiftVoucherSetting().BackUse)
                    {
                        BackgroundJob.Schedule<GiftVoucherService>((e) => e.ReCountGiftVoucher(this.OrderMaster.NumberInfoKey.Value), TimeSpan.FromSeconds(20));

                    }

                    pixelMessage.currency = "TWD";
                    // Pixel value is the discounted Total plus shipping minus the shipping
                    // discount. GiftVoucher is not subtracted.
                    pixelMessage.value = (float)(Total + OrderMaster.ShipPay - OrderMaster.ShipPayDiscount);
                    pixelMessage.content_category = "付款";
                    _jSRuntime.InvokeVoidAsync("fbq", "track", "AddPaymentInfo", pixelMessage);
                    // Session drafts are removed so the next checkout starts fresh.
                    _sessionStorage.RemoveItemAsync("logisticsMapReturn");
                    _sessionStorage.RemoveItemAsync("orderdata");
                    _lineMessageService.SendMessage($"新訂單通知，訂單單號：{OrderMaster.OrderNo}");
                    // Credit card and transfer go to their payment pages with the order id. PayPal
                    // and any other PayType go to the finish page. Each call forces a full reload.
                    switch (OrderMaster.PayType)
                    {
                        case (int)BrabeTia.Service.Payment.PayType.CreditCard:
                            _navigation.NavigateTo("/Payment/CreditCard/" + OrderMaster.OrderMasterId.ToString(), true);
                            break;
                        case (int)BrabeTia.Service.Payment.PayType.Transfer:
                            _navigation.NavigateTo("/Payment/Transfer/" + OrderMaster.OrderMasterId.ToString(), true);
                            break;
                        case (int)BrabeTia.Service.Payment.PayType.PayPal:
                            _navigation.NavigateTo("/public/cart/finish", true);
                            break;
                        default:
                            _navigation.NavigateTo("/public/cart/finish", true);
                            break;
                    }
                }
                catch (Exception ex)
                {
                    // Rolls back the transaction and shows the exception message, which is where
                    // the capacity messages appear. The pay page is then reloaded.
                    Transaction.Rollback();
                    Serilog.Log.Error(ex, "");
                    _toastService.ShowWarning(ex.Message);
                    Task.Delay(1000);
                    _navigation.NavigateTo("/public/cart/pay", true);
                }
            }
        }
    }
}
