using BrabeTia.Models.Products;
using BrabeTia.Models.WebSites;
using Microsoft.AspNetCore.Components;
using Microsoft.EntityFrameworkCore;

namespace BrabeTia.Public.PublicApp.Products.Product;

public partial class ProductCombineData
{
    /// <summary>
    /// Loads the products of the bundle (data.ProductKey is its ProductGroupKey), each with its
    /// colours, sizes and first picture, and gives each one an empty choice in data.ProductDetails
    /// that the colour and size pickers fill in.
    /// </summary>
    protected override void OnInitialized()
    {
        Url = _settingService.GetSetting().domain + $"public/product/{data.ProductKey}/{data.CleanProductName}/0/1";
        SugesstPrice = data.SugesstPrice;
        StandardPrice = data.StandardPrice;
        using var context = _dbContextFactory.CreateDbContext();
        var group = context.ProductGroup.AsNoTracking().FirstOrDefault(e => e.ProductGroupKey == data.ProductKey);
        ProductGroupItems = group == null ? new() : context.ProductGroupItem.AsNoTracking().Where(e => e.ProductGroupId == group.ProductGroupId).OrderBy(e => e.SortBy).ToList();
        data.ProductDetails = new List<ProductDetail>();
        foreach (var item in ProductGroupItems)
        {
            item.ProductName = context.Product.Where(e => e.ProductKey == item.ProductKey).Select(e => e.ProductName).FirstOrDefault();
            item.SubSize = context.ProductDetail.AsNoTracking().Where(e => e.ProductKey == item.ProductKey).OrderBy(e => e.ProductDetailKey).ToList();
            item.SubColors = item.SubSize;
            item.image = new ResourceImagesFiles
            {
                LoadPath = context.ProductImage.Where(e => e.ProductKey == item.ProductKey).OrderBy(e => e.ProductImageKey).Select(e => e.LoadPath).FirstOrDefault()
            };
            data.ProductDetails.Add(new ProductDetail { ProductGroupItemKey = item.ProductGroupItemKey, ProductKey = item.ProductKey, ProductExtName = item.ProductName });
        }
    }

    /// <summary>
    /// Stores the picked colour on this bundle item's choice; a size the colour does not come in
    /// is dropped, so the size has to be picked again.
    /// </summary>
    protected void ChooseDetailColor(ChangeEventArgs eventArgs, ProductGroupItem item)
    {
        var tempDetail = GetProductDetail(item);
        tempDetail.CSSColor = eventArgs.Value.ToString();
        tempDetail.ColorDesc = item.SubColors.Where(e => e.CSSColor == tempDetail.CSSColor).Select(e => e.ColorDesc).FirstOrDefault();
        var size = IsStillStock(item, tempDetail.Size) ? tempDetail.Size : "";
        if (size == "")
        {
            tempDetail.ProductDetailKey = 0;
        }
        ChooseSize(new ChangeEventArgs { Value = size }, item);
    }
}
