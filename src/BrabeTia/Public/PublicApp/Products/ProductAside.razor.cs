/*
 * Declares the parameters of a product sidebar component: the list of product classes its parent
 * passes in, an integer class key and an injected navigation manager.
 */
using BrabeTia.Common;
using BrabeTia.Models.Products;
using BrabeTia.Service.WebSites.InterFaces;
using Microsoft.AspNetCore.Components;
using System.Collections.Generic;

namespace BrabeTia.Public.PublicApp.Products
{
    public partial class ProductAside
    {
        /// <summary>
        /// 產品分類集合
        /// </summary>
        [Parameter]
        public List<ProductClass> productClasses { get; set; } = new List<ProductClass>();
        [Parameter]
        public int ProductClassKey { get; set; }
        [Inject]
        private NavigationManager _navigation { get; set; }

    }
}
