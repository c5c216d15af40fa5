/*
 * Declares cart operations over ShopCar rows, each tied to one member by an int key. Add answers
 * with a bool whether the product went in; Update, UpdateGroupQty and Delete answer nothing.
 */
using BrabeTia.Models.WebSites;

namespace BrabeTia.Service.WebSites.InterFaces
{
    /// <summary>
    /// A member's cart, kept as ShopCar rows.
    /// </summary>
    public interface ICartService
    {
        string ShopCartLocalStorgeKey { get; }
        void Refresh(int memberKey);
        List<ShopCar> GetShopCars(int memberKey);
        bool Add(BrabeTia.Models.Products.Product data, decimal qty, int memberKey);
        void Update(ShopCar data, int memberKey);
        void UpdateGroupQty(ShopCar data, int memberKey);
        void Delete(ShopCar data, int memberKey);
        decimal GetMemberGiftVoucher(int memberKey);
    }
}
