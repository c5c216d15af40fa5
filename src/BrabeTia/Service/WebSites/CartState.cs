using BrabeTia.Context;
using BrabeTia.Models.WebSites;
using BrabeTia.Service.WebSites.InterFaces;
using Microsoft.EntityFrameworkCore;

namespace BrabeTia.Service.WebSites
{
    /// <summary>
    /// The member's cart as ShopCar rows; Refresh reads them again, GetShopCars hands out the
    /// rows last read.
    /// </summary>
    public class CartState(IDbContextFactory<BrabeTiaContext> dbContextFactory) : ICartService
    {
        List<ShopCar> shopCars;
        int shopCarsMemberKey;

        public string ShopCartLocalStorgeKey => "shopcart";

        public void Refresh(int memberKey)
        {
            using var context = dbContextFactory.CreateDbContext();
            shopCars = context.ShopCar.AsNoTracking().Where(e => e.MemberId == memberKey).OrderBy(e => e.CreatedTime).ToList();
            foreach (var item in shopCars)
            {
                item.Total = item.Qty * item.SpecialPrice - item.Discount;
                item.ProductDetails = context.ProductDetail.AsNoTracking().Where(e => e.ProductKey == item.ProductKey).ToList();
                item.SubProductDetails = item.ProductDetails.Where(e => e.ColorDesc == item.ColorDesc).ToList();
                item.ActivityCharges = context.ActivityCharge.AsNoTracking().Where(e => e.ActivityKey == item.ActivityKey).OrderBy(e => e.SortBy).ToList();
                item.SignUpDetails = item.CartType == 1 ? context.SignUpDetail.AsNoTracking().Where(e => e.SignUpKey == item.ProductDetailKey).ToList() : new();
            }
            shopCarsMemberKey = memberKey;
        }

        public List<ShopCar> GetShopCars(int memberKey)
        {
            if (shopCars == null || shopCarsMemberKey != memberKey)
                Refresh(memberKey);
            return shopCars;
        }

        /// <summary>
        /// Puts the product in its chosen detail, or the bundle with the detail chosen for each of
        /// its products, into the member's cart; a product already there outside a bundle gets the
        /// quantity added. False when a product of the bundle has no detail chosen yet.
        /// </summary>
        public bool Add(BrabeTia.Models.Products.Product data, decimal qty, int memberKey)
        {
            using var context = dbContextFactory.CreateDbContext();
            var choices = data.ProductDetails?.Where(e => e.ProductGroupItemKey > 0).ToList() ?? new();
            if (choices.Any(e => e.ProductDetailKey == 0))
                return false;
            if (choices.Any())
            {
                var groupId = Guid.NewGuid();
                var productGroupId = context.ProductGroup.Where(e => e.ProductGroupKey == data.ProductKey).Select(e => e.ProductGroupId).First();
                foreach (var choice in choices)
                {
                    var line = Line(context, choice.ProductKey, choice.ProductDetailKey, qty, memberKey);
                    line.ProductExtName = line.ProductName;
                    line.ProductName = data.ProductName;
                    line.StandardPrice = data.StandardPrice;
                    line.SpecialPrice = line.UnitPrice = data.SugesstPrice;
                    line.ProductGroupId = productGroupId;
                    line.ShopCarGroupId = groupId;
                    context.ShopCar.Add(line);
                }
            }
            else
            {
                var line = context.ShopCar.FirstOrDefault(e => e.MemberId == memberKey && e.CartType == 0 && !e.ShopCarGroupId.HasValue
                    && e.ProductKey == data.ProductKey && e.ProductDetailKey == data.ProductDetailKey);
                if (line != null)
                {
                    line.Qty += qty;
                    line.LastUpdatedTime = DateTime.Now;
                }
                else
                    context.ShopCar.Add(Line(context, data.ProductKey, data.ProductDetailKey, qty, memberKey));
            }
            context.SaveChanges();
            Refresh(memberKey);
            return true;
        }

        /// <summary>
        /// A cart line of one product in one detail (colour and size), at the detail's price when
        /// it has one.
        /// </summary>
        static ShopCar Line(BrabeTiaContext context, int productKey, int productDetailKey, decimal qty, int memberKey)
        {
            var product = context.Product.AsNoTracking().First(e => e.ProductKey == productKey);
            var detail = context.ProductDetail.AsNoTracking().FirstOrDefault(e => e.ProductDetailKey == productDetailKey);
            return new ShopCar
            {
                MemberId = memberKey,
                CartType = 0,
                ProductKey = product.ProductKey,
                ProductDetailKey = productDetailKey,
                ProductName = product.ProductName,
                CleanProductName = product.CleanProductName,
                ProductNo = product.ProductNo,
                ProductSerNo = detail?.ProductSerNo ?? product.ProductNo,
                ColorDesc = detail?.ColorDesc,
                CSSColor = detail?.CSSColor,
                Size = detail?.Size,
                StandardPrice = detail?.StandardPrice ?? product.StandardPrice,
                SpecialPrice = detail?.SugesstPrice ?? product.SugesstPrice,
                UnitPrice = detail?.SugesstPrice ?? product.SugesstPrice,
                Qty = qty,
                LoadPath = context.ProductImage.Where(e => e.ProductKey == productKey).OrderBy(e => e.ProductImageKey).Select(e => e.LoadPath).FirstOrDefault(),
                ProductClassId = context.ProductToClass.Where(e => e.ProductId == product.ProductId).Select(e => (Guid?)e.ProductClassId).FirstOrDefault(),
                CreatedTime = DateTime.Now,
                LastUpdatedTime = DateTime.Now,
            };
        }

        /// <summary>
        /// Saves the quantity, colour, size and prices of one of the member's cart lines; like every
        /// edit below, it reads the cart again so GetShopCars hands out the lines as they now are.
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
            Refresh(memberKey);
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
            Refresh(memberKey);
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
            Refresh(memberKey);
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
