using BrabeTia.Models.WebSites;
using BrabeTia.Service.WebSites.InterFaces;

namespace BrabeTia.Service.WebSites
{
    public class CartState : ICartService
    {
        public string ShopCartLocalStorgeKey => "shopcart";
        public void Refresh(int memberKey) => throw new NotImplementedException();
        public List<ShopCar> GetShopCars(int memberKey) => throw new NotImplementedException();
        public void Update(ShopCar data, int memberKey) => throw new NotImplementedException();
        public void UpdateGroupQty(ShopCar data, int memberKey) => throw new NotImplementedException();
        public void Delete(ShopCar data, int memberKey) => throw new NotImplementedException();
        public decimal GetMemberGiftVoucher(int memberKey) => throw new NotImplementedException();
    }
}
