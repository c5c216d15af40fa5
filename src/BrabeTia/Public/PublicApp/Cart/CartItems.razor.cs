/*
 * Shows a member's shopping cart, splitting the passed rows into single products, product groups
 * and activity sign-ups. The user can change quantity, colour and size, delete rows, and tick
 * which rows to check out. refresh rebuilds the displayed lists from shopCars whenever parameters
 * arrive or a change is saved through the cart service, which then returns the member's fresh
 * rows. The ticked ShopCarKeys live in SelectedShopCart and are mirrored to browser local storage
 * under the cart service's key, while JavaScript functions keep the checkboxes in step. GoNext
 * reads that selection to decide whether checkout may proceed and to which page.
 */
using BrabeTia.Context;
using BrabeTia.Models.Products;
using BrabeTia.Models.SignUp;
using BrabeTia.Models.WebSites;
using BrabeTia.Service.Core;
using BrabeTia.Service.WebSites;
using BrabeTia.Service.WebSites.InterFaces;
using Blazored.LocalStorage;
using Blazored.Toast.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.EntityFrameworkCore;
using Microsoft.JSInterop;
using Microsoft.JSInterop.Infrastructure;
using MoreLinq.Extensions;

namespace BrabeTia.Public.PublicApp.Cart
{
    public partial class CartItems : ComponentBase, IAsyncDisposable
    {
        [Inject]
        private IToastService _toastService { get; set; }

        [Inject]
        private ILocalStorageService _localStorage { get; set; }

        [Inject]
        private IJSRuntime _jSRuntime { get; set; }

        [Inject]
        private BrabeTiaContext _context { get; set; }

        [Inject]
        private NavigationManager _navigation { get; set; }

        [Inject]
        private UserService _userService { get; set; }

        /// <summary>
        /// Persists cart changes and reloads a member's rows by member key; its
        /// ShopCartLocalStorgeKey is also the local storage key for the selection.
        /// </summary>
        [Inject]
        private ICartService _cartState { get; set; }

        /// <summary>
        /// Raw cart rows from the parent; after every change saved in this component they are
        /// replaced by a fresh load from _cartState.
        /// </summary>
        [Parameter]
        public List<ShopCar> shopCars { get; set; } = new List<ShopCar>();
        [Parameter]
        public bool EditAble { get; set; }
        /// <summary>
        /// When true, the first render restores the selection from local storage instead of ticking
        /// every product row.
        /// </summary>
        [Parameter]
        public bool IsAlreadySelected { get; set; }

        public string temp { get; set; } = "";

        /// <summary>
        /// Single products of cart type 0 that have no product group.
        /// </summary>
        protected List<ShopCar> showShopCars = new List<ShopCar>();
        /// <summary>
        /// Cart type 0 rows that belong to a product group, one per member of each group.
        /// </summary>
        protected List<ShopCar> groupshopCars = new List<ShopCar>();
        /// <summary>
        /// One display row per ShopCarGroupId, built from the first row of that group.
        /// </summary>
        protected List<ShopCar> showGroupShopCars = new List<ShopCar>();
        /// <summary>
        /// Activity sign-up rows, cart type 1.
        /// </summary>
        protected List<ShopCar> showactivityShopCars = new List<ShopCar>();
        protected bool isShow = true;
        protected int CartType = -1;

        /// <summary>
        /// Element ids of the two select-all checkboxes, passed to shopCartCheckedAll.
        /// </summary>
        protected string ProductAllId = "shopcart-product";
        protected string ActivityAllId = "shopcart-activity";

        /// <summary>
        /// ShopCarKeys ticked for checkout; for a product group it holds the key of every member
        /// row, not just the shown one.
        /// </summary>
        protected List<int> SelectedShopCart = new List<int>();

        protected override void OnInitialized()
        {
            base.OnInitialized();
        }

        protected override void OnParametersSet()
        {
            base.OnParametersSet();
            // Regroups on every parameter set so the lists follow the parent's current rows.
            refresh();
        }

        /// <summary>
        /// Imports the JavaScript module once; the cached task in _module is awaited by OnChange
        /// and disposed in DisposeAsync.
        /// </summary>
        private Task<IJSObjectReference> Module => _module ??= _jSRuntime.InvokeAsync<IJSObjectReference>(
            "import", "/_content/BrabeTia.Shares/public/formtool.js").AsTask();
        private Task<IJSObjectReference> _module;
        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            await base.OnAfterRenderAsync(firstRender);
            if (firstRender)
            {
                // A fresh visit starts with every product row ticked: the stored selection is
                // cleared, then single rows and all members of each group are added, while
                // activity rows stay unticked.
                if (IsAlreadySelected is false)
                {
                    await this._localStorage.RemoveItemAsync(_cartState.ShopCartLocalStorgeKey);
                    SelectedShopCart = new List<int>();
                    foreach (var item in showShopCars)
                    {
                        SelectedShopCart.Add(item.ShopCarKey);
                    }
                    foreach (var item in showGroupShopCars)
                    {
                        // Self-joining on ShopCarGroupId yields every row sharing the shown row's
                        // group, the row itself included, e.g. a group of rows 7, 8 and 9 shown as
                        // 7 adds 7, 8 and 9.
                        var temp = shopCars.Join(shopCars, a => a.ShopCarGroupId, b => b.ShopCarGroupId, (a, b) => new { a, b }).Where(a => a.a.ShopCarKey == item.ShopCarKey).Select(a => a.b.ShopCarKey).ToList();
                        SelectedShopCart.AddRange(temp);
                    }
                    await this._localStorage.SetItemAsync<List<int>>(_cartState.ShopCartLocalStorgeKey, SelectedShopCart);
                    await _jSRuntime.InvokeVoidAsync("shopCartChecked", SelectedShopCart, true);
                    await _jSRuntime.InvokeVoidAsync("shopCartCheckedAll", ProductAllId, true);
                }
                else
                {
                    var temp = await this._localStorage.GetItemAsync<List<int>>(_cartState.ShopCartLocalStorgeKey);
                    SelectedShopCart = temp;
                    // Local storage may hold nothing under the key, so the selection falls back to
                    // an empty list.
                    if (SelectedShopCart is null)
                    {
                        SelectedShopCart = new List<int>();
                    }
                }
                // The selection is set after the first render, so a re-render is requested before
                // mixed products are hidden.
                StateHasChanged();
                await _jSRuntime.InvokeVoidAsync("hideMixProducts");
            }
        }

        protected void ChangeQty(ChangeEventArgs args, ShopCar data)
        {
            // An empty entry or one that is not a whole number leaves the line as it is.
            if (!int.TryParse(args.Value?.ToString(), out var qty))
                return;
            data.Qty = qty;
            data.LastUpdatedTime = DateTime.Now;
            // Grouped rows are saved through UpdateGroupQty and single rows through
            // ChangeCartItem; either way nothing is saved without a current member whose key is
            // above zero.
            if (data.ShopCarGroupId is null)
            {
                ChangeCartItem(data);
            }
            else
            {
                var temp = _userService.getCurrentUser();
                if (temp is not null)
                {
                    if (temp.MemberKey.HasValue && temp.MemberKey > 0)
                    {
                        _cartState.UpdateGroupQty(data, temp.MemberKey.Value);
                        shopCars = _cartState.GetShopCars(temp.MemberKey.Value);
                        refresh();
                    }
                }
            }
        }

        protected void ChooseDetailColor(ChangeEventArgs arg, ShopCar data)
        {
            // Loads every detail of this product in the chosen colour from the database; the first
            // one supplies size, detail key and prices, with SpecialPrice taken from SugesstPrice.
            data.SubProductDetails = _context.ProductDetail.Where(e => e.ColorDesc == arg.Value.ToString() && e.ProductKey == data.ProductKey).ToList();
            data.ColorDesc = arg.Value.ToString();
            if (data.SubProductDetails.Count > 0)
            {
                var temp = data.SubProductDetails.First();
                data.Size = temp.Size;
                data.ProductDetailKey = temp.ProductDetailKey;
                data.StandardPrice = temp.StandardPrice;
                data.SpecialPrice = temp.SugesstPrice;
                data.LastUpdatedTime = DateTime.Now;
                ChangeCartItem(data);
            }
            else
            {
                // No detail exists for the colour, so the size is cleared and nothing is saved.
                data.Size = "";
            }
            StateHasChanged();
        }

        protected void DelCartItem(ShopCar data)
        {
            var temp = _userService.getCurrentUser();
            if (temp is not null)
            {
                if (temp.MemberKey.HasValue && temp.MemberKey > 0)
                {
                    _cartState.Delete(data, temp.MemberKey.Value);
                    shopCars = _cartState.GetShopCars(temp.MemberKey.Value);
                    refresh();
                }
            }

            // Runs whether or not a row was deleted, and is not awaited.
            _jSRuntime.InvokeAsync<string>("loadheaderleft");
        }

        protected void ChangeDetail(ChangeEventArgs arg, ShopCar data)
        {
            data.Size = arg.Value.ToString();
            // Matches the chosen size with the row's current colour among its loaded details;
            // without a match only Size changes and nothing is saved.
            var temp = data.ProductDetails.Where(e => e.Size == data.Size && e.ColorDesc == data.ColorDesc).FirstOrDefault();
            if (temp is not null)
            {
                data.ProductDetailKey = temp.ProductDetailKey;
                data.StandardPrice = temp.StandardPrice;
                data.SpecialPrice = temp.SugesstPrice;
                data.LastUpdatedTime = DateTime.Now;
                ChangeCartItem(data);
            }
            StateHasChanged();
        }

        /// <summary>
        /// Saves one row and reloads the member's cart so the display lists are rebuilt from stored
        /// data; without a member key above zero it does nothing.
        /// </summary>
        protected void ChangeCartItem(ShopCar data)
        {
            var temp = _userService.getCurrentUser();
            if (temp is not null)
            {
                if (temp.MemberKey.HasValue && temp.MemberKey > 0)
                {
                    _cartState.Update(data, temp.MemberKey.Value);
                    shopCars = _cartState.GetShopCars(temp.MemberKey.Value);
                    refresh();
                }
            }
        }

        protected void GoNext()
        {
            // Keeps only the cart rows whose keys are selected; selected keys with no matching row
            // are dropped.
            var temp = shopCars.Join(SelectedShopCart, a => a.ShopCarKey, b => b, (a, b) => a).ToList();
            if (temp.Count() <= 0)
            {
                this._toastService.ShowWarning("未選取任何項目。");
                return;
            }
            // Rows of different cart types can't be checked out together, e.g. a product row of
            // type 0 with an activity row of type 1 forms two groups and gives a warning.
            if (temp.GroupBy(e => new { e.CartType }).Select(e => new { e.Key.CartType }).ToList().Count > 1)
            {
                this._toastService.ShowWarning("購物車不可跨區選擇。");
                return;
            }
            // After the check above all rows share one type: type 0 goes to the product payment
            // page, any other type to the one ending in /1.
            if (temp.Where(e => e.CartType == 0).Any())
            {
                this._navigation.NavigateTo("/public/cart/pay");
            }
            else
            {
                this._navigation.NavigateTo("/public/cart/pay/1");
            }

        }

        protected void GoBack()
        {
            this._navigation.NavigateTo("/public/products/");
        }

        protected void refresh()
        {
            // Cart type 0 rows are split by whether they carry a ProductGroupId; type 1 rows go to
            // the activity list further down.
            showShopCars = shopCars.Where(e => !e.ProductGroupId.HasValue && e.CartType == 0).ToList();
            groupshopCars = shopCars.Where(e => e.ProductGroupId.HasValue && e.CartType == 0).ToList();
            // One entry per distinct ShopCarGroupId; its first row stands for the whole group,
            // with ProductKey replaced by the group's ProductGroupKey and the image path taken
            // from the group's main image.
            var tows = groupshopCars.GroupBy(e => new { e.ShopCarGroupId }).Select(e => new { e.Key.ShopCarGroupId }).ToList();
            showGroupShopCars.Clear();
            foreach (var item in tows)
            {
                var d = groupshopCars.Where(e => e.ShopCarGroupId == item.ShopCarGroupId).First();
                // Two database queries run for each group on every refresh.
                var temp = _context.ProductGroup.Where(e => e.ProductGroupId == d.ProductGroupId).FirstOrDefault();
                ShopCar showData = new ShopCar()
                {
                    ProductKey = temp.ProductGroupKey,
                    ShopCarKey = d.ShopCarKey,
                    MemberId = d.MemberId,
                    ProductName = d.ProductName,
                    ProductNo = d.ProductNo,
                    StandardPrice = d.StandardPrice,
                    SpecialPrice = d.SpecialPrice,
                    UnitPrice = d.UnitPrice,
                    Qty = d.Qty,
                    Discount = d.Discount,
                    ProductGroupId = d.ProductGroupId,
                    ShopCarGroupId = d.ShopCarGroupId,
                    LoadPath = _context.ProductGroupImage.Join(_context.ResourceImagesFiles, a => a.ResourceImagesFilesId, b => b.ResourceImagesFilesId,
                    (a, b) => new { a, b }).Where(h => h.a.ProductGroupId == d.ProductGroupId && h.a.IsMain == true).Select(h => h.b.LoadPath).FirstOrDefault()
                };
                showGroupShopCars.Add(showData);
            }

            showactivityShopCars = shopCars.Where(e => e.CartType == 1).ToList();

            foreach (var item in showactivityShopCars)
            {
                foreach (var activityCharge in item.ActivityCharges)
                {
                    // Each charge's Count is the number of sign-up details on the row that point
                    // to that charge.
                    activityCharge.Count = item.SignUpDetails.Where(e => e.ActivityChargeKey == activityCharge.ActivityChargeKey).Count();
                }
            }
        }

        /// <summary>
        /// Type 0 toggles single rows and whole groups of the cart area, Type 1 the activity area;
        /// each row goes through OnChange so the selection and local storage stay in step.
        /// </summary>
        protected async Task OnChangeAll(ChangeEventArgs e, int Type)
        {
            var tempSelectedList = new List<ShopCar>();
            switch (Type)
            {
                // 購物車
                case 0:
                    foreach (var item in showShopCars)
                    {
                        await OnChange(e, item.ShopCarKey, 0);
                    }

                    foreach (var item in showGroupShopCars)
                    {
                        await OnChange(e, item.ShopCarKey, 1);
                    }
                    tempSelectedList.AddRange(showShopCars);
                    tempSelectedList.AddRange(showGroupShopCars);

                    break;
                //報名區
                case 1:
                    foreach (var item in showactivityShopCars)
                    {
                        await OnChange(e, item.ShopCarKey, 2);
                    }
                    tempSelectedList.AddRange(showactivityShopCars);
                    break;
            }
            // Only shown keys are sent, so for a group just its representative row's checkbox
            // changes.
            await _jSRuntime.InvokeVoidAsync("shopCartChecked", tempSelectedList.Select(p => p.ShopCarKey).ToList(), (bool)e.Value);
        }


        /// <summary>
        /// Type 0 is a single product row, 1 a shown group row whose whole group is toggled, and 2
        /// an activity row.
        /// </summary>
        protected async Task OnChange(ChangeEventArgs e, int ShopCarKey, int Type)
        {
            // A set keeps keys unique when a row is ticked twice or a group is added again.
            HashSet<int> tempHashSet = new HashSet<int>(SelectedShopCart);
            List<int> myShopCarKey = new List<int>();
            // Ensures the JavaScript module is imported before any JavaScript call below.
            await Module;
            if (Type == 1)
            {
                myShopCarKey = shopCars.Join(shopCars, a => a.ShopCarGroupId, b => b.ShopCarGroupId, (a, b) => new { a, b })
                    .Where(a => a.a.ShopCarKey == ShopCarKey).Select(a => a.b.ShopCarKey).ToList();
            }
            if ((bool)e.Value)
            {
                if (Type == 1)
                {
                    foreach (var item in myShopCarKey)
                    {
                        tempHashSet.Add(item);
                    }
                }
                else
                {
                    tempHashSet.Add(ShopCarKey);
                }
            }
            else
            {
                if (Type == 1)
                {
                    foreach (var item in myShopCarKey)
                    {
                        tempHashSet.Remove(item);
                    }
                }
                else
                {
                    tempHashSet.Remove(ShopCarKey);
                }
            }
            // The new selection is stored at once so a later visit with IsAlreadySelected can
            // restore it.
            SelectedShopCart = tempHashSet.ToList();
            await this._localStorage.SetItemAsync<List<int>>(_cartState.ShopCartLocalStorgeKey, SelectedShopCart);
            switch (Type)
            {
                // 購物車
                case 0:
                case 1:
                    if ((bool)e.Value)
                    {
                        // Select-all is ticked once every type 0 row is selected, e.g. 5 product
                        // rows against 5 selected keys that match type 0 rows; group members count
                        // one by one on both sides.
                        int s1 = shopCars.Where(x => x.CartType == 0).Count();
                        int s2 = SelectedShopCart.Join(shopCars, a => new { a, Type = 0 }, b => new { a = b.ShopCarKey, Type = b.CartType }, (a, b) => a).Count();
                        if (s1 == s2)
                        {
                            await _jSRuntime.InvokeVoidAsync("shopCartCheckedAll", ProductAllId, true);
                        }

                    }
                    else
                    {
                        // Any untick clears select-all without counting.
                        await _jSRuntime.InvokeVoidAsync("shopCartCheckedAll", ProductAllId, false);
                    }

                    break;
                //報名區
                case 2:
                    if ((bool)e.Value)
                    {
                        int s1 = shopCars.Where(x => x.CartType == 1).Count();
                        // Same count as above for activity rows of type 1, which tick the activity
                        // select-all box.
                        int s2 = SelectedShopCart.Join(shopCars, a => new { a, Type = 1 }, b => new { a = b.ShopCarKey, Type = b.CartType }, (a, b) => a).Count();
                        if (s1 == s2)
                        {
                            await _jSRuntime.InvokeVoidAsync("shopCartCheckedAll", ActivityAllId, true);
                        }
                    }
                    else
                    {
                        await _jSRuntime.InvokeVoidAsync("shopCartCheckedAll", ActivityAllId, false);
                    }
                    break;
            }
        }

        public async ValueTask DisposeAsync()
        {
            // Nothing is disposed if the module was never imported.
            if (_module is not null)
            {
                await (await _module).DisposeAsync();
            }
        }
    }
}
