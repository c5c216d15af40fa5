/*
 * Shows promotions in a MudBlazor table whose rows are loaded page by page from the database, with
 * filtering and remembered sorting. StartSearch stores the search bar values and reloads the
 * table, and ServerReload then reads those values to build the query. ServerReload also copies the
 * table's sort choice into the SortLabel and SoryType parameters, and writes it back into the
 * table when the table has none. Delete asks for confirmation, removes the promotion and its rows
 * in the related tables by PromotionKey, and then reloads the table.
 */
using BrabeTia.Context;
using BrabeTia.Exts;
using BrabeTia.Models.Orders;
using BrabeTia.Models.ViewModel;
using BrabeTia.Shares.Shared;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.EntityFrameworkCore;
using Microsoft.JSInterop;
using MudBlazor;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Z.EntityFramework.Plus;
namespace BrabeTia.Public.Apps.Orders
{

    public partial class PromotionListBase: BaseComponent ,IDisposable
    {
        [Parameter] public int CurrentPage { get; set; } = 0;
        /// <summary>
        /// Holds the integer value of MudBlazor's SortDirection, so it can be passed as a parameter
        /// and converted back when the sort is restored.
        /// </summary>
        [Parameter] public int SoryType { get; set; } = 0;
        [Parameter]public string SortLabel { get; set; } = "";
        protected string ShipName { get; set; } = "";
        protected int StatusCode { get; set; } = 0;
        protected int PickType { get; set; } = 0;
        protected List<BreadcrumbItem> items = new List<BreadcrumbItem>();
        protected MudTable<BrabeTia.Models.Orders.Promotion> table;
        protected string searchString;
        protected List<int> PrintIds { get; set; } = new List<int>();
        private Task<IJSObjectReference> _module;
        /// <summary>
        /// The ??= keeps the first import task, so the script module is imported once and every
        /// later access awaits the same task.
        /// </summary>
        private Task<IJSObjectReference> Module =>
        _module ??= _jSRuntime.InvokeAsync<IJSObjectReference>(
            "import", "/uploads/js/adminfunctions.js").AsTask();
        //搜尋欄位
        protected void StartSearch(ViewSearchBar data)
        {
            // ServerReload reads these filters, so they must be stored before the reload is
            // started.
            searchBar = data;
            table.ReloadServerData();
        }
        protected async Task<TableData<Models.Orders.Promotion>> ServerReload(TableState state)
        {

            using (var db = _dbContextFactory.CreateDbContext())
            {
                // The context is disposed at the end of the using block, so the query must run
                // before the method returns.
                var data = db.Promotion
                          .AsQueryable();

                // Only these columns are projected into new Promotion objects, so other properties
                // of the returned rows keep their default values.
                data = data.OrderBy(a => a.ExcuteSeq).Select(a => new BrabeTia.Models.Orders.Promotion()
                {
                    SDate = a.SDate,
                    EDate = a.EDate,
                    PromotionName = a.PromotionName,
                    PromotionId = a.PromotionId,
                    PromotionKey = a.PromotionKey,
                    TargetNumber = a.TargetNumber,
                    ExcuteSeq = a.ExcuteSeq,
                    CouponType = a.CouponType,
                    CouponTypeName = a.CouponTypeName,
                    IsCoupon = a.IsCoupon,
                    CreatedTime = a.CreatedTime,
                    LastUpdateTime = a.LastUpdateTime
                }).AsQueryable();
                if (string.IsNullOrEmpty(state.SortLabel))
                {
                    // The result ordered by SDate descending replaces the earlier ExcuteSeq
                    // ordering as the primary sort when the table gives no sort label.
                    data = data.OrderByDescending(e => e.SDate);
                }
                // A sort chosen in the table is saved to the parameters. With no table sort, the
                // saved sort is written back into the state, so the user's choice is restored.
                if (!string.IsNullOrEmpty(state.SortLabel))
                {
                    SortLabel = state.SortLabel;
                    SoryType = (int)state.SortDirection;
                }
                else if (!string.IsNullOrEmpty(SortLabel))
                {
                    state.SortLabel = SortLabel;
                    state.SortDirection = (SortDirection)SoryType;
                }
                if (searchBar.sDate.HasValue)
                {
                    // This matches only rows created on that calendar day, not a range that starts
                    // on it.
                    data = data.Where(e => e.CreatedTime.HasValue && e.CreatedTime.Value.Date == searchBar.sDate.Value.Date);
                }
                if (searchBar.eDate.HasValue)
                {
                    // The end date is compared in the same way, but against LastUpdateTime.
                    data = data.Where(e => e.LastUpdateTime.HasValue && e.LastUpdateTime.Value.Date == searchBar.eDate.Value.Date);
                }
                if (!string.IsNullOrEmpty(searchBar.KeyWord))
                {
                    data = data.Where(e => e.PromotionName.Contains(searchBar.KeyWord));
                }
                await Task.Run(() =>
                {
                });
                return await data.ToMudTableDataAsync(state);
            }
        }

        protected async Task Add()
        {
            await Task.Run(() =>
            {
                // A fresh Guid in the route gives the edit page a new key to create a promotion
                // under.
                _navigation.NavigateTo($"/promotionlist/data/{Guid.NewGuid()}");
            });
        }

        protected void OnSearch(string text)
        {
            searchString = text;
            table.ReloadServerData();
        }

        protected async Task Delete(BrabeTia.Models.Orders.Promotion data)
        {
            var dialog = await _dialogService.Show<DeleteConfirmDialog>().Result;
            if (!dialog.Canceled)
            {
                // Each Z.EntityFramework.Plus Delete runs its own batch statement right away,
                // removing all rows that share the promotion's key from the main table and from
                // the five related tables.
                using (var context = new BrabeTiaContext(_dbOptions))
                {
                    context.Promotion
                            .Where(e => e.PromotionKey == data.PromotionKey)
                            .Delete();
                    context.PromotionPair
                            .Where(e => e.PromotionKey == data.PromotionKey)
                            .Delete();
                    context.PromotionExcludes
                            .Where(e => e.PromotionKey == data.PromotionKey)
                            .Delete();
                    context.PromotionConflict
                            .Where(e => e.PromotionKey == data.PromotionKey)
                            .Delete();
                    context.PromotinToProductGroup
                    .Where(e => e.PromotionKey == data.PromotionKey)
                    .Delete();
                    context.PromotionDetail
                    .Where(e => e.PromotionKey == data.PromotionKey)
                    .Delete();
                    context.SaveChanges();
                }
                // The reload runs only after a confirmed delete, so the deleted row leaves the
                // table at once.
                await table.ReloadServerData();
            }
        }
        public void Dispose()
        {
        }
        protected override void OnInitialized()
        {
            items = _commonService.GetBreadcrumbItem(100);
            base.OnInitialized();
        }
    }


}
