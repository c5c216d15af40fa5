/*
 * Builds the member-centre page state once, on initialisation. When the current user has a member
 * key, it reads that member's record, orders and activity sign-ups through one short-lived,
 * untracked context. It then fills each order with readable labels taken from the option lists.
 * With no member key, the three properties keep their empty defaults. OnBack and OnCancel only
 * send the browser to the return or cancel request page for a key.
 */
using BrabeTia.Models.Orders;
using BrabeTia.Models.WebSites;
using BrabeTia.Utils;
using Microsoft.AspNetCore.Components;
using Microsoft.EntityFrameworkCore;

namespace BrabeTia.Public.PublicApp.Members.Datas
{
    /// <summary>
    /// The member centre: the signed-in member's profile, orders and sign-ups, with the tab named
    /// by the route (empty, "orders", "register" or "voucher") open.
    /// </summary>
    public class AuthedCenterBase : PublicBase
    {
        /// <summary>
        /// Bound from the route and not read in this class; the page markup decides which tab it
        /// opens.
        /// </summary>
        [Parameter]
        public string TabShowName { get; set; } = "";

        /// <summary>
        /// Starts as an empty object so the page can bind to it before a matching row is read, or
        /// when there is none.
        /// </summary>
        protected NumberInfo NumberInfo { get; set; } = new NumberInfo();
        protected List<OrderMaster> orderMasters { get; set; } = new List<OrderMaster>();
        protected List<SignUp> signUps { get; set; } = new List<SignUp>();

        protected override void OnInitialized()
        {
            var user = _userService.getCurrentUser();
            if (user?.MemberKey == null)
            {
                return;
            }
            using var context = _dbContextFactory.CreateDbContext();
            // A member with no NumberInfo row still gets an empty object rather than null.
            NumberInfo = context.NumberInfo.AsNoTracking().Where(e => e.NumberInfoKey == user.MemberKey).FirstOrDefault() ?? new NumberInfo();

            var payTypes = _optionService.GetPayType();
            var status = _optionService.GetOrderStatus();
            var pickTypes = _optionService.GetPickType();
            var stores = _optionService.GetC2CSelect();
            // Newest orders first.
            orderMasters = context.OrderMaster.AsNoTracking().Where(e => e.NumberInfoKey == user.MemberKey).OrderByDescending(e => e.CreatedTime).ToList();
            foreach (var item in orderMasters)
            {
                // GetValueOrDefault leaves a label null when the code is not in the option list,
                // for example a PayType of 3.
                item.PayTypeName = payTypes.GetValueOrDefault(item.PayType);
                item.StatusCodeName = status.GetValueOrDefault(item.StatusCode);
                item.PickupTypeName = pickTypes.GetValueOrDefault(item.PickupType);
                // The null test is needed because looking up a null key in a Dictionary throws
                // ArgumentNullException.
                item.CtoCName = item.C2CSelect == null ? null : stores.GetValueOrDefault(item.C2CSelect);
            }

            // A sign-up belongs to the member through the order that paid for it: its key is the
            // ProductDetailKey of an activity order line.
            signUps = context.SignUp.AsNoTracking().Where(s => context.OrderDetail.Any(d => d.FromType == (int)OrderFromTypeEnums.報名活動 && d.ProductDetailKey == s.SignUpKey
                    && context.OrderMaster.Any(o => o.OrderMasterId == d.OrderMasterId && o.NumberInfoKey == user.MemberKey)))
                .OrderByDescending(e => e.CreatedTime).ToList();
        }

        protected void OnBack(int key)
        {
            _navigation.NavigateTo($"/Public/backapply/{key}");
        }

        protected void OnCancel(int key)
        {
            _navigation.NavigateTo($"/Public/cancelapply/{key}");
        }
    }
}
