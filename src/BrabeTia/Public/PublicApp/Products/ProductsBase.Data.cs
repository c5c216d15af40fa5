/*
 * Loads everything a product page shows into data, productSeo, productClass, pproductClass and
 * relatedata, using one context. A plain product is read from its own tables with its
 * descriptions, SEO, class and related items. A bundle is mapped field by field from its
 * ProductGroup row into a Product with empty details and descriptions. Either way, the chosen main
 * picture is then passed to _productImageState.
 */
namespace BrabeTia.Public.PublicApp.Products
{
    using BrabeTia.Common;
    using BrabeTia.Models.Products;
    using BrabeTia.Models.WebSites;
    using Microsoft.EntityFrameworkCore;
    using System.Collections.Generic;
    using System.Linq;

    public partial class ProductsBase
    {
        /// <summary>
        /// Loads the product of ProductKey, or with Group set the bundle of that ProductGroupKey,
        /// with its pictures, details, descriptions, SEO, class and related products. An unknown
        /// key leaves an inactive empty product.
        /// </summary>
        protected void SetData()
        {
            using var context = _dbContextFactory.CreateDbContext();
            // Group 0 means a single product; any other value treats ProductKey as a
            // ProductGroupKey.
            if (Group == 0)
            {
                // An unknown key gives a new Product instead of null, so the lookups below still
                // run, using its default key.
                data = context.Product.AsNoTracking().FirstOrDefault(e => e.ProductKey == ProductKey) ?? new BrabeTia.Models.Products.Product();
                data.Images = Images(context, data.ProductKey);
                // The detail asked for in the address comes first, so the page starts on it.
                data.ProductDetails = context.ProductDetail.AsNoTracking().Where(e => e.ProductKey == data.ProductKey).OrderBy(e => e.ProductDetailKey).ToList()
                    .OrderBy(e => e.ProductDetailKey == ProductDetailKey ? 0 : 1).ToList();
                data.ProductDescs = context.ProductDesc.AsNoTracking().Where(e => e.ProductKey == data.ProductKey).ToList();
                productSeo = context.ProductSeo.AsNoTracking().FirstOrDefault(e => e.ProductKey == data.ProductKey);
                // Class links go by ProductId, while pictures, details and descriptions go by
                // ProductKey.
                var classIds = context.ProductToClass.Where(e => e.ProductId == data.ProductId).Select(e => e.ProductClassId).ToList();
                // Among the product's active classes, the default class Constants.預設產品分類 sorts
                // last, and ties go by SortBy. For example, with the default class and class B, B
                // is chosen. With no active class the result is null.
                productClass = context.ProductClass.AsNoTracking().Where(e => classIds.Contains(e.ProductClassId) && e.IsActive)
                    .OrderBy(e => e.ProductClassId == Constants.預設產品分類 ? 1 : 0).ThenBy(e => e.SortBy).FirstOrDefault();
                // The parent class is read only when the chosen class has a ParaentId; otherwise
                // it stays null.
                pproductClass = productClass?.ParaentId == null ? null : context.ProductClass.AsNoTracking().FirstOrDefault(e => e.ProductClassId == productClass.ParaentId);
                // Up to eight other active products of the same class, highest key first. With no
                // class the list is empty and no query runs.
                relatedata = productClass == null ? new List<BrabeTia.Models.Products.Product>() : (from a in context.Product
                              join b in context.ProductToClass on a.ProductId equals b.ProductId
                              where a.IsActive && a.ProductKey != data.ProductKey && b.ProductClassId == productClass.ProductClassId
                              orderby a.ProductKey descending
                              select a).AsNoTracking().Take(8).ToList();
                foreach (var item in relatedata)
                {
                    // One picture query per related product.
                    item.Images = Images(context, item.ProductKey);
                }
            }
            else
            {
                // A missing group becomes an empty ProductGroup, so the mapping below still builds
                // a Product, inactive by default.
                var productGroup = context.ProductGroup.AsNoTracking().FirstOrDefault(e => e.ProductGroupKey == ProductKey) ?? new ProductGroup();
                // Group pictures come through ResourceImagesFiles, with the IsMain ones first, and
                // keep their own Title. CleanProductName simply reuses the group name.
                data = new BrabeTia.Models.Products.Product
                {
                    ProductKey = productGroup.ProductGroupKey,
                    ProductNo = productGroup.ProductGroupNo,
                    ProductName = productGroup.ProductGroupName,
                    CleanProductName = productGroup.ProductGroupName,
                    IsActive = productGroup.IsActive,
                    SugesstPrice = productGroup.SugesstPrice,
                    StandardPrice = productGroup.StandardPrice,
                    Images = (from a in context.ProductGroupImage
                              join b in context.ResourceImagesFiles on a.ResourceImagesFilesId equals b.ResourceImagesFilesId
                              where a.ProductGroupId == productGroup.ProductGroupId
                              orderby a.IsMain descending, a.ProductGroupImageKey
                              select new ResourceImagesFiles { LoadPath = b.LoadPath, Alt = b.Alt, Title = b.Title, IsMain = a.IsMain, ImageType = 1 }).ToList(),
                    ProductDetails = new List<ProductDetail>(),
                    ProductDescs = new List<ProductDesc>(),
                };
            }
            // Prefers a picture flagged IsMain, else the first one. With no pictures, an empty
            // path and alt are passed.
            var main = data.Images.FirstOrDefault(e => e.IsMain) ?? data.Images.FirstOrDefault();
            _productImageState.SetPath(main?.LoadPath ?? "", main?.Alt ?? "");
        }

        /// <summary>
        /// The product's pictures in their order, the first one the main picture.
        /// </summary>
        static List<ResourceImagesFiles> Images(BrabeTia.Context.BrabeTiaContext context, int productKey)
            => context.ProductImage.Where(e => e.ProductKey == productKey).OrderBy(e => e.ProductImageKey).ToList()
                .Select((e, i) => new ResourceImagesFiles { LoadPath = e.LoadPath, Alt = e.Alt, Title = e.Alt, IsMain = i == 0, ImageType = 1 }).ToList();
    }
}
