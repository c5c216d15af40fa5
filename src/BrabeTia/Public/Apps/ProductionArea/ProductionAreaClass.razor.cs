/*
 * Lists the production area classes of the current culture in a server-paged table, with search
 * values that can arrive in the route and a sort kept in the route parameters. Delete refuses a
 * class that still has child classes or items, asks for confirmation, removes the row and reloads
 * the table. Add opens the data page under a newly generated id.
 */
using BrabeTia.Context;
using BrabeTia.Exts;
using BrabeTia.Models.ProductionArea;
using BrabeTia.Models.ViewModel;
using BrabeTia.Shares.Shared;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.EntityFrameworkCore;
using MudBlazor;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using Z.EntityFramework.Plus;


namespace BrabeTia.Public.Apps.ProductionArea
{
	[Authorize(Roles = "Admin")]
    [Layout(typeof(MainLayout))]
	public partial class ProductionAreaClass : BaseComponent
	{
		[Parameter]
		public int CurrentPage { get; set; }

		[Parameter]
		public int SoryType { get; set; }

		[Parameter]
		public string SortLabel { get; set; } = "";

		[Parameter]
		public string searchString { get; set; }

		[Parameter]
		public string sDate { get; set; }

		[Parameter]
		public string eDate { get; set; }

		MudTable<BrabeTia.Models.ProductionArea.ProductionAreaClass> table;
		List<BreadcrumbItem> items = new List<BreadcrumbItem>();
		/// <summary>
		/// 表格讀取
		/// </summary>
		private async Task<TableData<BrabeTia.Models.ProductionArea.ProductionAreaClass>> ServerReload(TableState state)
		{
			//-排序
			IQueryable<BrabeTia.Models.ProductionArea.ProductionAreaClass> data =
			_context.ProductionAreaClass
				.Where(a => a.LCID == CultureInfo.CurrentCulture.LCID).AsQueryable();

			// A sort chosen in the table is copied to the parameters; otherwise a sort from the
			// route is applied to state; with neither, no order is set here.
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

            //-查詢
            if (searchBar.sDate.HasValue)
            {
				// Each date matches one day, not a range: sDate is compared with the creation day
				// and eDate with the last update day.
				data = data.Where(e => e.CreatedTime.HasValue && e.CreatedTime.Value.Date == searchBar.sDate.Value.Date);
			}
			if (searchBar.eDate.HasValue)
            {
				data = data.Where(e => e.LastUpdateTime.HasValue && e.LastUpdateTime.Value.Date == searchBar.eDate.Value.Date);
			}
			//-關鍵字
			if (!string.IsNullOrEmpty(searchBar.KeyWord))
            {
				data = data.Where(e => e.ProductionAreaClassName.Contains(searchBar.KeyWord));
			}			
			
			await Task.Run(() => { });

			// ToMudTableData gets the filtered query and the table state with its page and sort.
			return data.ToMudTableData(state);
		}

		protected override void OnInitialized()
        {
			//-建立麵包屑連結
			items = _commonService.GetBreadcrumbItem(83);

			if (!string.IsNullOrEmpty(searchString))
            {
				searchBar.KeyWord = searchString;
			}
			// "@" in a date parameter stands for no date; other values go through DateTime.Parse
			// with the current culture, which throws if they don't parse.
			if (!string.IsNullOrEmpty(sDate) && sDate!="@")
			{
				searchBar.sDate = DateTime.Parse(sDate);
			}
			if (!string.IsNullOrEmpty(eDate) && eDate != "@")
			{
				searchBar.eDate = DateTime.Parse(eDate);
			}
			base.OnInitialized();
        }

		/// <summary>
		/// 新增
		/// </summary>
		private async Task Add()
		{
			await Task.Run(() =>
			{
				_navigation.NavigateTo($"/productionareaclass/data/{Guid.NewGuid().ToString()}");
			});

		}
		/// <summary>
		/// 刪除
		/// </summary>
		protected async Task Delete(BrabeTia.Models.ProductionArea.ProductionAreaClass data)
		{
			// Child classes point to a parent through PProductionAreaClassKey, and items link
			// through ProductionAreaClassId; either one blocks the delete before any dialog.
			if (_context.ProductionAreaClass.Where(e => e.PProductionAreaClassKey== data.ProductionAreaClassKey).Any())
			{
				await _dialogService.ShowMessageBox("", "底下尚有分類，不可刪除", "OK");
				return;
			}
			if (_context.ProductionArea.Where(e => e.ProductionAreaClassId == data.ProductionAreaClassId).Any())
			{
				await _dialogService.ShowMessageBox("", "底下尚有項目，不可刪除", "OK");
				return;
			}
			////-跳出刪除視窗
			var result = await _dialogService.Show<DeleteConfirmDialog>().Result;
			if (result.Canceled)
			{
				return;
			}
			// The delete runs on its own context and is sent at once by Z.EntityFramework.Plus,
			// and the table then reloads from the database.
			using (BrabeTiaContext _context2 = new BrabeTiaContext(_dbOptions))
			{
				_context2.ProductionAreaClass.Where(e => e.ProductionAreaClassKey == data.ProductionAreaClassKey).Delete();
				_context2.SaveChanges();
			}
			await table.ReloadServerData();
		}

		protected void  StartSearch(ViewSearchBar data)
        {
			searchBar = data;
			table.ReloadServerData();
		}
	}
}
