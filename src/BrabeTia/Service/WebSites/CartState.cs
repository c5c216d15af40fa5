using BrabeTia.Context;
using BrabeTia.Models.WebSites;
using BrabeTia.Service.WebSites.InterFaces;
using Microsoft.EntityFrameworkCore;

namespace BrabeTia.Service.WebSites
{
    public class CartState(IDbContextFactory<BrabeTiaContext> dbContextFactory) : ICartService
    {
        public string ShopCartLocalStorgeKey => "shopcart";
        public void Refresh(int memberKey) => throw new NotImplementedException();
        public List<ShopCar> GetShopCars(int memberKey) => throw new NotImplementedException();

        /// <summary>
        /// Saves the quantity, colour, size and prices of one of the member's cart lines.
        /// </summary>
        public void Update(ShopCar data, int memberKey)
        {
            using var context = dbContextFactory.CreateDbContext();
            context.ShopCar.Where(e => e.ShopCarKey == data.ShopCarKey && e.MemberId == memberKey).ExecuteUpdate(s => s
                .SetProperty(e => e.Qty, data.Qty)
                .SetProperty(e => e.ColorDesc, data.ColorDesc)
                .SetProperty(e => e.Size, data.Size)
                .SetProperty(e => e.ProductDetailKey, data.ProductDetailKey)
                .SetProperty(e => e.StandardPrice, data.StandardPrice)
                .SetProperty(e => e.SpecialPrice, data.SpecialPrice)
                .SetProperty(e => e.LastUpdatedTime, data.LastUpdatedTime));
        }

        /// <summary>
        /// A bundle's lines share one quantity: every line of the member's bundle gets the new one.
        /// </summary>
        public void UpdateGroupQty(ShopCar data, int memberKey)
        {
            using var context = dbContextFactory.CreateDbContext();
            context.ShopCar.Where(e => e.ShopCarGroupId == data.ShopCarGroupId && e.MemberId == memberKey).ExecuteUpdate(s => s
                .SetProperty(e => e.Qty, data.Qty)
                .SetProperty(e => e.LastUpdatedTime, data.LastUpdatedTime));
        }

        /// <summary>
        /// Removes a cart line; a bundle row removes every line of its bundle.
        /// </summary>
        public void Delete(ShopCar data, int memberKey)
        {
            using var context = dbContextFactory.CreateDbContext();
            var lines = data.ShopCarGroupId.HasValue
                ? context.ShopCar.Where(e => e.ShopCarGroupId == data.ShopCarGroupId)
                : context.ShopCar.Where(e => e.ShopCarKey == data.ShopCarKey);
            lines.Where(e => e.MemberId == memberKey).ExecuteDelete();
        }

        /// <summary>
        /// The member's gift-voucher balance as last counted into the GiftVoucher table; 0 when
        /// none has been counted.
        /// </summary>
        public decimal GetMemberGiftVoucher(int memberKey)
        {
            using var context = dbContextFactory.CreateDbContext();
            return context.GiftVoucher.Where(e => e.MemberKey == memberKey).Select(e => e.GiftVoucherAmount).FirstOrDefault() ?? 0;
        }
    }
}
