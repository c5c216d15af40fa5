/*
 * Lists investor rows for the current culture in a server-paged MudBlazor table, filtered by the
 * search bar. OnInitialized seeds the search bar from route parameters before the first load.
 * StartSearch, Delete and CopyCulture each change the search or the data, then call
 * ReloadServerData, which reruns ServerReload. SortLabel and SoryType hold the chosen sort between
 * loads.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.EntityFrameworkCore;
using Microsoft.JSInterop;
using MudBlazor;
using System.Globalization;
using Z.EntityFramework.Plus;
using BrabeTia.Exts;
using BrabeTia.Models.WebSites;

namespace BrabeTia.Public.Apps.Investors;

public partial class Investors
{
    #region 參數

    [Parameter] public string  SortLabel { get; set; } = "";
    [Parameter] public int     CurrentPage { get; set; }
    [Parameter] public int     SoryType { get; set; }
    [Parameter] public string? searchString     { get; set; }
    [Parameter] public string? sDate            { get; set; }
    [Parameter] public string? eDate            { get; set; }

    #endregion

    #region 功能方法

    MudTable<BrabeTia.Models.WebSites.Investors>? table;

    /// <summary>
    /// Filters are combined, so with sDate and a keyword both set, only rows created that day whose
    /// name contains the keyword remain.
    /// </summary>
    private async Task<TableData<BrabeTia.Models.WebSites.Investors>> ServerReload(TableState state)
    {
        IQueryable<BrabeTia.Models.WebSites.Investors> data = _context.Investors.Where(a => a.LCID == CultureInfo.CurrentCulture.LCID).AsQueryable();

        // A sort set on the table is copied into the parameters; otherwise a stored sort is pushed
        // back into the table state, so a load started from route parameters still sorts.
        if (!string.IsNullOrEmpty(state.SortLabel))
        {
            SortLabel = state.SortLabel;
            SoryType  = (int)state.SortDirection;
        }
        else if (!string.IsNullOrEmpty(SortLabel))
        {
            state.SortLabel     = SortLabel;
            state.SortDirection = (SortDirection)SoryType;
        }

       // Each date matches one calendar day, not a range: sDate is checked against creation time
       // and eDate against last-update time, and rows without that timestamp drop out.
       if (searchBar.sDate.HasValue)
       {
           data = data.Where(e => e.CreatedTime.HasValue && e.CreatedTime.Value.Date == searchBar.sDate.Value.Date);
       }

       if (searchBar.eDate.HasValue)
       {
           data = data.Where(e => e.LastUpdatedTime.HasValue && e.LastUpdatedTime.Value.Date == searchBar.eDate.Value.Date);
       }

       if (!string.IsNullOrEmpty(searchBar.KeyWord))
       {
           data = data.Where(e => e.InvestorsName.Contains(searchBar.KeyWord));
       }

       await Task.Run(() => { }); //模擬Delay
        return data.ToMudTableData(state);
    }


    protected override void OnInitialized()
    {
        items = _commonService.GetBreadcrumbItem(83);

        if (!string.IsNullOrEmpty(searchString))
        {
            searchBar.KeyWord = searchString;
        }
        // "@" stands for an empty date segment; any other text goes to DateTime.Parse, which
        // throws if it cannot read it.
        if (!string.IsNullOrEmpty(sDate) && sDate != "@")
        {
            searchBar.sDate = DateTime.Parse(sDate);
        }
        if (!string.IsNullOrEmpty(eDate) && eDate != "@")
        {
            searchBar.eDate = DateTime.Parse(eDate);
        }
        base.OnInitialized();
    }

    private async Task Add()
    {
        await Task.Run(() =>
        {
            _navigation.NavigateTo("/investors/data/" + Guid.NewGuid().ToString());
        });
    }

    protected async Task Delete(BrabeTia.Models.WebSites.Investors data)
    {
        var result = await _dialogService.Show<BrabeTia.Shares.Shared.DeleteConfirmDialog>().Result;
        if (result.Canceled) return;

        // A fresh context runs the batch Delete apart from the component's own context, and that
        // Delete sends its statement at once.
        using (var _db = new BrabeTia.Context.BrabeTiaContext(_dbOptions))
        {
            _db.Investors.Where(e => e.InvestorsKey == data.InvestorsKey).Delete();
            _db.SaveChanges();
        }
        await table!.ReloadServerData();
    }

    #endregion

    #region SearchBar

    protected void StartSearch(BrabeTia.Models.ViewModel.ViewSearchBar data)
    {
        searchBar = data;
        table!.ReloadServerData();
    }

    #endregion


    #region 全域變數

    private List<BreadcrumbItem> items = new List<BreadcrumbItem> { };
    private HashSet<BrabeTia.Models.WebSites.Investors> selectedItems1 = new HashSet<BrabeTia.Models.WebSites.Investors>();
    #endregion

    #region 複製語系
    protected async Task CopyCulture()
    {
        var option  = await _dialogService.Show<BrabeTia.Shares.Shared.CopyCultureDialog>().Result;
        if (!option.Canceled)
        {
            // The dialog's result data is read as the target culture, and the copy uses whichever
            // rows are selected in the table.
            var culture     = option.Data as CultureInfo;
            var resultModel = _copyCultureService.CopyInvestors(culture!, selectedItems1);
            await _dialogService.ShowMessageBox(resultModel.Header, resultModel.DefaultMessage, "OK", options: new DialogOptions { NoHeader = true });
            await table!.ReloadServerData();
        }
    }
    #endregion

}
