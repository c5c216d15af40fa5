using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.EntityFrameworkCore;
using Microsoft.JSInterop;
using MudBlazor;
using BrabeTia.Models.ProductionArea;
using BrabeTia.Shares.Shared;
using MoreLinq;
using BlazorContextMenu;

namespace BrabeTia.Public.Apps.ProductionArea
{
    public partial class ProductionAreaData : BaseComponent
    {
        // 表單物件
        private MudForm form;
        // 表單驗證物件
        private bool success;
        // 生產區域資料表格物件
        protected MudTable<ProductionAreaExtend> table2;
        // 選中的生產區域資料
        protected ProductionAreaExtend selectedData2 = new();
        // 產品與生產區域關聯資料表格物件
        protected MudTable<ProductToProductionArea> table3;
        // 生產區域資料標籤表格物件
        protected MudTable<ProductionAreaDataTag> table5;
        // 輸入框 1 的值
        protected string? value1;
        // 是否在空字串時重置值
        protected bool resetValueOnEmptyText;
        // 是否強制轉換文字
        protected bool coerceText;
        // 是否強制轉換值: the keyword list holds only keywords already used, so a new one is taken as typed.
        protected bool coerceValue = true;
        // 標籤頁物件
        protected MudTabs? tabs;
        // 基本資訊面板
        protected MudTabPanel? BasicPanel;
    }
}
