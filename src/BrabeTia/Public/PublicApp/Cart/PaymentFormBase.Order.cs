/*
 * Builds and places a product order at checkout. SetPromotions loads the date-valid promotions
 * that need no code. StartPay checks the buyer and delivery fields, and only when all pass does it
 * open one transaction. In that transaction it writes the coupon uses, the order header, the gift
 * voucher spend and the order lines, and removes the ordered cart rows. A failure inside rolls all
 * of it back and shows the exception message. After the commit it may schedule a voucher recount,
 * clears stored checkout state and navigates by pay type.
 */
using BrabeTia.Context;
using BrabeTia.Models.Orders;
using BrabeTia.Models.WebSites;
using BrabeTia.Service.GiftVoucher;
using Hangfire;
using Microsoft.EntityFrameworkCore;
using Microsoft.JSInterop;
using Purchase = BrabeTia.Models.FBPixel.Purchase;

namespace BrabeTia.Public.PublicApp.Cart
{
    public partial class PaymentFormBase
    {
        /// <summary>
        /// The promotions that apply without a code: every non-coupon promotion whose dates
        /// include today, with its conflicts, excluded products and pair zones.
        /// </summary>
        internal static List<Promotion> ActivePromotions(IDbContextFactory<BrabeTiaContext> dbContextFactory)
        {
            // Each call opens and disposes its own context. The rows are read without tracking, so
            // the returned list stays usable after the context is gone.
            using var context = dbContextFactory.CreateDbContext();
            // Uses the server's local date at midnight, so a promotion stored with date-only
            // bounds counts on both its start day and its end day.
            var today = DateTime.Now.Date;
            // Sorted by ExcuteSeq, so callers receive the promotions in that order.
            var list = context.Promotion.AsNoTracking().Where(e => !e.IsCoupon && e.SDate <= today && e.EDate >= today).OrderBy(e => e.ExcuteSeq).ToList();
            // Runs three more queries per promotion to attach its conflicts, its active excludes
            // only, and its pairs. Ten promotions mean thirty-one queries in all.
            foreach (var item in list)
            {
                item.promotionConflicts = context.PromotionConflict.AsNoTracking().Where(e => e.PromotionKey == item.PromotionKey).ToList();
                item.promotionExcludes = context.PromotionExcludes.AsNoTracking().Where(e => e.PromotionKey == item.PromotionKey && e.IsActive).ToList();
                item.promotionPairs = context.PromotionPair.AsNoTracking().Where(e => e.PromotionKey == item.PromotionKey).ToList();
            }
            return list;
        }

        /// <summary>
        /// Records each coupon the order uses; a coupon whose promotion has reached its total
        /// limit stops the order.
        /// </summary>
        internal static void AddCouponsUsed(BrabeTiaContext context, List<string> couponNos, List<Promotion> promotions, int memberKey, Guid orderMasterId)
        {
            // Takes the matching promotion from the passed list by coupon number. A
            // LimitedTotalCount of zero or less means no cap.
            foreach (var item in couponNos)
            {
                var couponPromo = promotions.Where(e => e.CouponNo == item).FirstOrDefault();
                if (couponPromo.LimitedTotalCount > 0)
                {
                    // Counts only rows already saved in CouponUsed, not those added to the context
                    // in this loop. With a cap of 100, 100 saved uses throw and 99 let the row be
                    // added. The throw reaches StartPay's catch, which rolls back and shows the
                    // message.
                    if (context.CouponUsed.AsNoTracking().Where(e => e.CouponNo == item).Count() >= couponPromo.LimitedTotalCount)
                    {
                        throw new Exception($"優惠:{couponPromo.PromotionName}已額滿。");
                    }
                }
                // The use is only staged here. It is written by the caller's SaveChanges inside
                // the caller's transaction.
                context.CouponUsed.Add(new CouponUsed
                {
                    CouponNo = item,
                    NumberInfoId = memberKey,
                    CreatedTime = DateTime.Now,
                    LastUpdateTime = DateTime.Now,
                    OrderMasterId = orderMasterId,
                });
            }
        }

        /// <summary>
        /// Records the gift voucher the order spends, as a ShopUse debit of the member.
        /// </summary>
        internal static void AddGiftVoucherUsed(BrabeTiaContext context, OrderMaster order)
        {
            // A zero or negative voucher writes nothing. Otherwise the spend is stored as a
            // negative amount (150 spent becomes -150), valid from now with no end. NumberInfoKey
            // must have a value here.
            if (order.GiftVoucher > 0)
            {
                context.GiftVoucherHistory.Add(new GiftVoucherHistory()
                {
                    CreatedTime = DateTime.Now,
                    LastUpdatedTime = DateTime.Now,
                    MemberKey = order.NumberInfoKey.Value,
                    GiftVoucherAmount = 0 - order.GiftVoucher,
                    HistoryType = (short)GiftVoucherType.ShopUse,
                    sDate = DateTime.Now,
                    eDate = DateTime.MaxValue,
                    GiftVoucherHistoryId = Guid.NewGuid(),
                    OrderMasterId = order.OrderMasterId,
                });
            }
        }

        /// <summary>
        /// Fills the promotions list that StartPay passes to AddCouponsUsed. The sign-up checkout
        /// loads its list through the same ActivePromotions.
        /// </summary>
        protected void SetPromotions()
        {
            promotions = ActivePromotions(_dbContextFactory);
        }

        /// <summary>
        /// Places the product order the way StartActivityPay places a sign-up's: in one
        /// transaction the coupons used, the order, the gift voucher spent and the order lines are
        /// written and the ordered cart lines are cleared; then checkout goes on by pay type.
        /// </summary>
        protected void StartPay()
        {
            // Every check runs before returning, so the buyer sees one warning for each missing
            // field at once.
            bool Check = true;
            Purchase pixelMessage = new Purchase();
            if (shopCars.Count == 0)
            {
                Check = false;
                _toastService.ShowWarning("未選取任何項目。");
            }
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
            if (string.IsNullOrEmpty(OrderMaster.Contactor) || string.IsNullOrEmpty(OrderMaster.Phone1))
            {
                Check = false;
                _toastService.ShowWarning("請填寫收件人及電話");
            }
            if (OrderMaster.PickupType == 1 && string.IsNullOrEmpty(OrderMaster.CVSStoreID))
            {
                Check = false;
                _toastService.ShowWarning("請選擇取貨門市");
            }
            if (OrderMaster.PickupType == 2 && string.IsNullOrEmpty(OrderMaster.Address))
            {
                Check = false;
                _toastService.ShowWarning("請填寫收件地址");
            }
            if (GiftVoucher > MaxPayGitVoucher)
            {
                Check = false;
                _toastService.ShowWarning($"購物金最多可折抵${MaxPayGitVoucher:N0}");
            }
            if (!Check)
            {
                return;
            }

            // The context is disposed in finally, after either commit or rollback.
            var tempcontext = _dbContextFactory.CreateDbContext();
            var Transaction = tempcontext.Database.BeginTransaction();
            try
            {
                // A new id is set first because the coupon rows, the voucher row and every order
                // line point at it.
                OrderMaster.OrderMasterId = Guid.NewGuid();
                AddCouponsUsed(tempcontext, CouponNos, promotions, memberdata.NumberInfoKey, OrderMaster.OrderMasterId);

                OrderMaster.OrderNo = _orderNoService.GetOrderNo(DateTime.Now);
                OrderMaster.CreatedTime = DateTime.Now;
                OrderMaster.LastUpdateTime = DateTime.Now;
                OrderMaster.StatusCode = 0;
                OrderMaster.FromType = 0;
                // A request above the remaining balance LeftGiftVoucher is recorded as 0, not
                // reduced, and then AddGiftVoucherUsed writes no voucher row.
                OrderMaster.GiftVoucher = GiftVoucher <= LeftGiftVoucher ? GiftVoucher : 0;
                OrderMaster.EMail = memberdata.Email;
                OrderMaster.Total = CountTotal();
                // For example, Total 1000, Discount 100, voucher 50, ShipPay 60 and
                // ShipPayDiscount 60 give 850.
                OrderMaster.FTotal = OrderMaster.Total - OrderMaster.Discount - OrderMaster.GiftVoucher + OrderMaster.ShipPay - OrderMaster.ShipPayDiscount;
                // An empty promotionString leaves PromotionString as it was.
                if (promotionString.Length > 0)
                {
                    OrderMaster.PromotionString = promotionString;
                }
                tempcontext.OrderMaster.Add(OrderMaster);

                // Comes after GiftVoucher is set on the order, because it reads the amount kept
                // there.
                AddGiftVoucherUsed(tempcontext, OrderMaster);

                // A bundle's lines all carry the bundle's price and quantity, so only its first
                // line carries the price into the order; the others are its parts at no charge.
                var bundleHeads = shopCars.Where(e => e.ShopCarGroupId.HasValue).GroupBy(e => e.ShopCarGroupId).Select(e => e.First().ShopCarKey).ToList();
                // GroupBy keeps first-seen order, so a bundle's head is its first row in shopCars.
                // For rows 7, 8 and 9 of one bundle, row 7 carries SpecialPrice, and rows 8 and 9
                // get price 0 and no discount.
                foreach (var item in shopCars)
                {
                    var price = !item.ShopCarGroupId.HasValue || bundleHeads.Contains(item.ShopCarKey) ? item.SpecialPrice : 0;
                    // Bundle rows are named by ProductExtName. The line total is price times Qty
                    // minus the discount: 500 × 2 less 100 is 900, and a zero-price part totals 0.
                    tempcontext.OrderDetail.Add(new OrderDetail()
                    {
                        OrderDetailId = Guid.NewGuid(),
                        OrderMasterId = OrderMaster.OrderMasterId,
                        ProductKey = item.ProductKey,
                        ProductDetailKey = item.ProductDetailKey,
                        ProductName = item.ShopCarGroupId.HasValue ? item.ProductExtName : item.ProductName,
                        ColorDesc = item.ColorDesc,
                        CSSColor = item.CSSColor,
                        Size = item.Size,
                        IsGrouped = item.ShopCarGroupId.HasValue,
                        ProductGroupId = item.ProductGroupId ?? Guid.Empty,
                        ShopCarGroupId = item.ShopCarGroupId,
                        CreatedBy = user.UserInfoId,
                        CreatedTime = DateTime.Now,
                        LastUpdateBy = user.UserInfoId,
                        LastUpdateTime = DateTime.Now,
                        Qty = item.Qty,
                        StandardPrice = item.StandardPrice,
                        UnitPrice = price,
                        Discount = price == 0 ? 0 : item.Discount,
                        Total = price * item.Qty - (price == 0 ? 0 : item.Discount),
                        FromType = 0
                    });
                }

                var orderedKeys = shopCars.Select(e => e.ShopCarKey).ToList();
                // Removes only this member's ordered rows. ExecuteDelete runs at once against the
                // database inside the open transaction, so a later rollback brings the rows back.
                tempcontext.ShopCar.Where(e => orderedKeys.Contains(e.ShopCarKey) && e.MemberId == user.MemberKey).ExecuteDelete();

                tempcontext.SaveChanges();
                Transaction.Commit();
            }
            catch (Exception ex)
            {
                // Rolls back the coupon uses, order, voucher row, lines and cart deletion
                // together. The message shown may be the coupon-limit one thrown by
                // AddCouponsUsed.
                Transaction.Rollback();
                Serilog.Log.Error(ex, "");
                _toastService.ShowWarning(ex.Message);
                return;
            }
            finally
            {
                tempcontext.Dispose();
            }

            // Runs only after a successful commit. When BackUse is set, Hangfire recalculates the
            // member's voucher balance twenty seconds later.
            if (GiftVoucherSetting.BackUse)
            {
                BackgroundJob.Schedule<GiftVoucherService>((e) => e.ReCountGiftVoucher(this.OrderMaster.NumberInfoKey.Value), TimeSpan.FromSeconds(20));
            }
            pixelMessage.currency = "TWD";
            pixelMessage.value = (float)OrderMaster.FTotal;
            pixelMessage.content_category = "付款";
            // These browser and message calls are started without being awaited, so navigation
            // does not wait for them.
            _jSRuntime.InvokeVoidAsync("fbq", "track", "AddPaymentInfo", pixelMessage);
            _sessionStorage.RemoveItemAsync("logisticsMapReturn");
            _localStorage.RemoveItemAsync(_cartState.ShopCartLocalStorgeKey);
            _lineMessageService.SendMessage($"新訂單通知，訂單單號：{OrderMaster.OrderNo}");
            // Credit card and transfer go to their payment pages with the order id, and any other
            // pay type goes to the finish page. Each navigation forces a full page load.
            switch (OrderMaster.PayType)
            {
                case (int)BrabeTia.Service.Payment.PayType.CreditCard:
                    _navigation.NavigateTo("/Payment/CreditCard/" + OrderMaster.OrderMasterId.ToString(), true);
                    break;
                case (int)BrabeTia.Service.Payment.PayType.Transfer:
                    _navigation.NavigateTo("/Payment/Transfer/" + OrderMaster.OrderMasterId.ToString(), true);
                    break;
                default:
                    _navigation.NavigateTo("/public/cart/finish", true);
                    break;
            }
        }
    }
}
