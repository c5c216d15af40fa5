using BrabeTia.Public.PublicApp;
using Microsoft.JSInterop;

namespace BrabeTia.Shares.Shared
{
    /// <summary>
    /// What AddCart and DirectBuy share: only a signed-in member has a cart, so anyone else is
    /// sent to the member sign-in and comes back to this page.
    /// </summary>
    public static class CartLines
    {
        public static async Task<bool> Add(PublicBase page, BrabeTia.Models.Products.Product data, decimal qty)
        {
            var user = await page._userService.getCurrentUserAsync();
            if (user?.MemberKey is not > 0)
            {
                page._navigation.NavigateTo("/public/login?returnUrl=" + Uri.EscapeDataString("/" + page._navigation.ToBaseRelativePath(page._navigation.Uri)), true);
                return false;
            }
            if (!page._cartState.Add(data, qty, user.MemberKey.Value))
            {
                page._toastService.ShowWarning("請先選擇組合內每項商品的顏色與尺寸");
                return false;
            }
            await page.JSRuntime.InvokeVoidAsync("loadheaderleft");
            await page.JSRuntime.InvokeVoidAsync("fbq", "track", "AddToCart");
            return true;
        }
    }
}
