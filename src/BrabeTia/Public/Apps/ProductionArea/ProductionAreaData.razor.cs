/*
 * An admin-only Blazor page for editing one production area, chosen by the route Id, across tabs:
 * basic fields, a rich-text description held in a TinyMCE editor through JS interop, an image
 * gallery, linked products and keyword tags. OnInitialized loads the area, or builds an unsaved
 * one in memory, and SaveBasic writes it and swaps `data` for the stored row. The image, product
 * and tag tables filter on `data.ProductionAreaKey`, so they depend on that first save, which
 * TabChange, AddProduct and AddKeyWord check for. New rows for sorted lists go after the current
 * highest SortBy plus 10. The Z.EntityFramework.Plus Update and Delete calls run as direct
 * statements against the database.
 */
using BrabeTia.Context;
using BrabeTia.Models.ProductionArea;
using BrabeTia.Models.WebSites;
using BrabeTia.Shares.Shared;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.EntityFrameworkCore;
using Microsoft.JSInterop;
using MudBlazor;
using Serilog;
using System.Globalization;
using Z.EntityFramework.Plus;
using ProductionAreaModel = BrabeTia.Models.ProductionArea.ProductionArea;

namespace BrabeTia.Public.Apps.ProductionArea;

[Layout(typeof(MainLayout))]
[Route("/productionarea/data/{Id:guid}")]
[Route("/productionarea/data/{Id:guid}/{CurrentPage:int}")]
[Route("/productionarea/data/{Id:guid}/{CurrentPage:int}/{SoryType:int}")]
[Route("/productionarea/data/{Id:guid}/{CurrentPage:int}/{SoryType:int}/{SortLabel}")]
[Route("/productionarea/data/{Id:guid}/{CurrentPage:int}/{SoryType:int}/{SortLabel}/{searchString}")]
[Route("/productionarea/data/{Id:guid}/{CurrentPage:int}/{SoryType:int}/{SortLabel}/{searchString}/{ClassId}")]
[Authorize(Roles = "Admin")]

public partial class ProductionAreaData : BaseComponent
{
    /// <summary>
    /// Route parameters: each longer route fills more of these from URL segments, and any segment
    /// left out keeps the default given here.
    /// </summary>
    [Parameter]
    public Guid Id { get; set; } = Guid.Empty;
    [Parameter]
    public int CurrentPage { get; set; } = 0;
    [Parameter]
    public int SoryType { get; set; } = 0;
    [Parameter]
    public string SortLabel { get; set; } = "";
    [Parameter]
    public string? searchString { get; set; }
    [Parameter]
    public string? ClassId { get; set; }

    /// <summary>
    /// Breadcrumb trail for the page header, filled once in OnInitialized.
    /// </summary>
    List<BreadcrumbItem> items = new List<BreadcrumbItem>();
    /// <summary>
    /// The area being edited, bound to the basic form; its key is the filter for the image, product
    /// and tag tables.
    /// </summary>
    protected ProductionAreaModel data { get; set; } = new ProductionAreaModel();
    /// <summary>
    /// Stored description HTML, set by GetDesc before it is pushed into the editor.
    /// </summary>
    protected string HtmlContent = "";
    string[] errors = Array.Empty<string>();
    protected string SearchProductNo { get; set; } = "";
    /// <summary>
    /// The product link row being edited in the product table; SaveProduct writes its SortBy back.
    /// </summary>
    protected ProductToProductionArea selectedData3 { get; set; } = new ProductToProductionArea();
    /// <summary>
    /// Keyword list for the tag autocomplete, loaded once on init and filtered by Search1.
    /// </summary>
    protected string[] states = Array.Empty<string>();

    /// <summary>
    /// Loads the breadcrumb, the area and the keyword list with one short-lived context, then falls
    /// back to an unsaved model when the Id has no row.
    /// </summary>
    protected override void OnInitialized()
    {
        using (var _DBContext = _dbContextFactory.CreateDbContext())
        {
            items = _commonService.GetBreadcrumbItem(83);
            data = _DBContext.ProductionArea.Where(e => e.ProductionAreaId == Id)
                                             .FirstOrDefault();
            states = _optionsService.GetKeyWords();

            // For a new area, SortBy is the highest SortBy among areas of the current culture plus
            // 10, e.g. highest 30 gives 40, and no areas gives 0 + 10 = 10. The new model is not
            // saved here.
            if (data == null)
            {
                var SortBy = _DBContext.ProductionArea.Where(a => a.LCID == CultureInfo.CurrentCulture.LCID)
                                                       .OrderByDescending(a => a.SortBy)
                                                       .Select(a => a.SortBy)
                                                       .FirstOrDefault() + 10;
                data = new ProductionAreaModel
                {
                    ProductionAreaId = Id,
                    LCID = CultureInfo.CurrentCulture.LCID,
                    SortBy = SortBy
                };
            }
            base.OnInitialized();
        }
    }



    /// <summary>
    /// Previews the editor content in a confirm dialog: reads the HTML from TinyMCE, wraps it (or
    /// shows a placeholder when empty) and, if the user confirms, writes the same unwrapped text
    /// back into the editor. Nothing is saved.
    /// </summary>
    async Task OnSend()
    {
        using (var context = new BrabeTiaContext(_dbOptions))
        {
            var html = "";

            // Pulls the current HTML of the editor with id "ProductionAreaDescription" through JS
            // interop.
            var text = await _jSRuntime.InvokeAsync<string>("GetTinyMceContent", "ProductionAreaDescription");

            if (string.IsNullOrEmpty(text))
            {
                html = "<div>尚無內容</div>";
            }
            else
            {
                html = @"
                    <div class='summerNote'>" + text + @"</div>";
            }

            var user = _userService.getCurrentUser();

            var parameters = new DialogParameters();
            parameters.Add("content", html);

            DialogOptions options = new DialogOptions()
            {
                BackdropClick = false,
                CloseOnEscapeKey = true,
                MaxWidth = MaxWidth.ExtraExtraLarge,
            };


            var dialog = _dialogService.Show<YesOrNoDialog>(("內容預覽"), parameters, options);
            var result = await dialog.Result;


            // Only a confirmed dialog sets the content back; cancelling leaves the editor
            // untouched.
            if (!result.Canceled)
            {
                await _jSRuntime.InvokeVoidAsync("TinyMceSetContent", "ProductionAreaDescription", text);
            }
        }
    }

    /// <summary>
    /// Saves the basic fields of the area (name, sort, class, location, intro), creating its row
    /// on the first save.
    /// </summary>
    protected async Task SaveBasic()
    {
        await form.Validate();
        // A new context per save; the row is looked up again by Id so a first save inserts and
        // later saves update the same row.
        using var context = _dbContextFactory.CreateDbContext();
        var user = _userService.getCurrentUser();
        var row = context.ProductionArea.FirstOrDefault(e => e.ProductionAreaId == Id);
        if (row == null)
        {
            // Creator and creation time are set only on insert; later saves keep them.
            row = new ProductionAreaModel { ProductionAreaId = Id, LCID = data.LCID, CreatedBy = user.UserInfoId, CreatedTime = DateTime.Now };
            context.ProductionArea.Add(row);
        }
        row.ProductionAreaName = data.ProductionAreaName;
        row.SortBy = data.SortBy;
        row.ProductionAreaClassKey = data.ProductionAreaClassKey;
        // The class id is resolved from the chosen class key; an unknown key stores the default
        // id.
        row.ProductionAreaClassId = context.ProductionAreaClass.Where(e => e.ProductionAreaClassKey == data.ProductionAreaClassKey)
            .Select(e => e.ProductionAreaClassId).FirstOrDefault();
        row.ProductionAreaLocationDescription = data.ProductionAreaLocationDescription;
        row.ProductionAreaDescription = data.ProductionAreaDescription;
        row.LastUpdateTime = DateTime.Now;
        context.SaveChanges();
        // Replacing `data` with the saved row gives the page the stored key, which AddProduct and
        // the table loaders rely on.
        data = row;
        await _dialogService.ShowMessageBox("", "已儲存", "OK");
    }

    /// <summary>
    /// Loads the saved description into the editor: reads stored HTML (null or empty becomes ""),
    /// re-renders, then tears down and reloads TinyMCE before setting content, so the editor is
    /// rebuilt on the freshly rendered element.
    /// </summary>
    protected async Task GetDesc()
    {
        HtmlContent = _context.ProductionAreaDesc.Where(e => e.ProductionAreaId == Id)
                                                 .Select(e => e.HtmlContent)
                                                 .FirstOrDefault();
        if (String.IsNullOrEmpty(HtmlContent))
        {
            HtmlContent = "";
        }

        // The short delay plus StateHasChanged lets the tab's markup render before the JS calls
        // look for the editor element.
        await Task.Delay(1);
        StateHasChanged();


        await _jSRuntime.InvokeVoidAsync("TinyMceUnLoad");
        await _jSRuntime.InvokeVoidAsync("TinyMceLoader");
        await _jSRuntime.InvokeVoidAsync("TinyMceSetContent", "ProductionAreaDescription", HtmlContent);
    }

    /// <summary>
    /// Saves the editor content as the area's description: wraps it in the QA markup, inserts a
    /// ProductionAreaDesc row if none exists for this Id, otherwise overwrites every matching row,
    /// then shows a success dialog.
    /// </summary>
    protected async Task OnSave1()
    {
        using (var context = new BrabeTiaContext(_dbOptions))
        {
            var html = "";

            var text = await _jSRuntime.InvokeAsync<string>("GetTinyMceContent", "ProductionAreaDescription");

            if (string.IsNullOrEmpty(text))
            {
                html = @"<div class='summerNote'>
                        <div class='QALabel mb-2'>QA</div>
                        <div class='text-secondary'></div>
                    </div>";
            }
            else
            {
                html = @"
            <div class='summerNote'>
                <div class='QALabel mb-2'>QA</div>
                <div class='text-secondary'>" + text + "</div></div>";
            }


            var user = _userService.getCurrentUser();
            // The area key is read from the database, so it is the default when the basic data has
            // not been saved.
            var ProductionAreaKey = await _context.ProductionArea.Where(e => e.ProductionAreaId == Id).Select(e => e.ProductionAreaKey).FirstOrDefaultAsync();

            if (await context.ProductionAreaDesc.Where(e => e.ProductionAreaId == Id).CountAsync() <= 0)
            {
                await context.ProductionAreaDesc.AddAsync(new ProductionAreaDesc
                {
                    ProductionAreaKey = ProductionAreaKey,
                    ProductionAreaId = Id,
                    HtmlContent = html
                });
                // Only the insert path needs SaveChangesAsync; the batch UpdateAsync below writes
                // straight to the database.
                await context.SaveChangesAsync();
            }
            else
            {
                var re = await context.ProductionAreaDesc.Where(e => e.ProductionAreaId == Id)
                                 .UpdateAsync(e => new ProductionAreaDesc
                                 {
                                     ProductionAreaKey = ProductionAreaKey,
                                     ProductionAreaId = Id,
                                     HtmlContent = html
                                 });
            }



            var parameters = new DialogParameters();
            parameters.Add("content", "");

            DialogOptions options = new DialogOptions()
            {
                BackdropClick = false,
                CloseOnEscapeKey = true,
                MaxWidth = MaxWidth.ExtraExtraLarge,
            };

            var dialog = _dialogService.Show<SaveSuccessDialog>(("儲存成功"), parameters, options);
            var result = await dialog.Result;

        }
    }


    /// <summary>
    /// Opens the file picker for images (multi-select) and appends each chosen file as an image
    /// extension row (ExntendType 1) of this area.
    /// </summary>
    protected async Task OpenImageDiag()
    {
        var parameters = new DialogParameters();
        parameters.Add("FileType", "image");
        parameters.Add("FromType", 8);
        parameters.Add("IsMultiSelect", true);

        var dialog = _dialogService.Show<FileDialog>(("選擇圖片"), parameters, new DialogOptions { CloseButton = true });
        var result = await dialog.Result;


        if (!result.Canceled)
        {
            // The dialog returns the picked items as a list of Folders; each FolderKey is stored
            // as the image file key.
            List<Folders>? FoldersList = result.Data as List<Folders>;

            using (var context = new BrabeTiaContext(_dbOptions))
            {

                var ProKey = await _context.ProductionArea.Where(e => e.ProductionAreaId == Id)
                                                         .Select(e => e.ProductionAreaKey)
                                                         .FirstOrDefaultAsync();
                // Numbering starts after the highest existing image SortBy, stepping 10 per file:
                // highest 20 with three picks gives 30, 40 and 50, keeping their picking order.
                var SortBy = await _context.ProductionAreaExtend.Where(e => e.ProductionAreaId == Id && e.ExntendType == 1)
                                                    .OrderByDescending(e => e.SortBy)
                                                    .Select(e => e.SortBy)
                                                    .FirstOrDefaultAsync() + 10;
                foreach (var item in FoldersList)
                {
                    context.ProductionAreaExtend.Add(new ProductionAreaExtend
                    {
                        ResourceImagesFilesKey = item.FolderKey,
                        ProductionAreaId = Id,
                        ProductionAreaExtendId = Guid.NewGuid(),
                        ProductionAreaKey = ProKey,
                        ExntendType = 1,
                        SortBy = SortBy
                    });
                    SortBy = SortBy + 10;
                }

                // All picked images are inserted in one SaveChangesAsync.
                await context.SaveChangesAsync();
            }

        }
        // The gallery table reloads whether or not the dialog was cancelled.
        await table2.ReloadServerData();
    }



    /// <summary>
    /// Loads every image row of this area in SortBy order, untracked and with its file; paging and
    /// sorting in the table state are not applied, so TotalItems is the full count.
    /// </summary>
    protected async Task<TableData<ProductionAreaExtend>> ServerReload(TableState state)
    {
        var re = await _context.ProductionAreaExtend.AsNoTracking().Include(e => e.ResourceImagesFiles)
                                    .Where(e => e.ProductionAreaKey == data.ProductionAreaKey && e.ExntendType == 1)
                                    .OrderBy(e => e.SortBy)
                                   .ToListAsync();
        // The image's own path, name, Title and Alt show in the row and its editor.
        re.ForEach(e => (e.PureLoadPath, e.PureFileName, e.Extenstion, e.Title, e.Alt) = (e.ResourceImagesFiles.PureLoadPath, e.ResourceImagesFiles.PureFileName, e.ResourceImagesFiles.Extenstion, e.ResourceImagesFiles.Title, e.ResourceImagesFiles.Alt));


        return new TableData<ProductionAreaExtend>() { TotalItems = re.Count, Items = re };
    }

    /// <summary>
    /// Saves the edited image row: its SortBy goes to the extension row, while Title and Alt go to
    /// the shared image file row, so they change for that file wherever it is linked.
    /// </summary>
    protected async Task SaveOne2(MouseEventArgs mouseEventArgs)
    {
        using (var context = new BrabeTiaContext(_dbOptions))
        {
            var user = _userService.getCurrentUser();

            context.ProductionAreaExtend.Where(e => e.ProductionAreaExtendKey == selectedData2.ProductionAreaExtendKey)
                .Update(e => new ProductionAreaExtend { 
                    SortBy = selectedData2.SortBy
                });

            context.ResourceImagesFiles.Where(e => e.ResourceImagesFilesKey == selectedData2.ResourceImagesFilesKey)
               .Update(e => new ResourceImagesFiles
               {
                   Title = selectedData2.Title,
                   Alt = selectedData2.Alt
               });

            await context.SaveChangesAsync();
        }

        await table2.ReloadServerData();
    }


    /// <summary>
    /// Deletes one image link (not the image file itself) by key; errors are logged and the finally
    /// block reloads the table even after a failure.
    /// </summary>
    protected void Delete2(ProductionAreaExtend data)
    {
        try
        {
            using (var context = new BrabeTiaContext(_dbOptions))
            {

                var s = context.ProductionAreaExtend.Where(e => e.ProductionAreaExtendKey == data.ProductionAreaExtendKey)
                                                    .Delete();
                context.SaveChanges();
            }


        }
        catch (Exception ex)
        {
            Log.Error(ex, "");
        }
        finally
        {
            table2.ReloadServerData();
        }
    }

    /// <summary>
    /// Links a product to this area by product number, matched only within the current culture; an
    /// unknown number or an unsaved area (key 0) shows a message and adds nothing.
    /// </summary>
    protected async Task AddProduct(string ProductNo)
    {
        var user = _userService.getCurrentUser();
        using var context = _dbContextFactory.CreateDbContext();
        var mData = context.Product.Where(e => e.ProductNo == ProductNo
                                                  && e.LCID == CultureInfo.CurrentCulture.LCID)
                                      .FirstOrDefault();

        if (mData != null)
        {
            if (data.ProductionAreaKey == 0)
            {
                await _dialogService.ShowMessageBox("", "請先儲存後再新增", yesText: "OK");
            }
            else
            {
                // The new link goes after the area's highest product SortBy plus 10; with no links
                // it gets 10.
                var SortBy = context.ProductToProductionArea.Where(e => e.ProductionAreaKey == data.ProductionAreaKey)
                                                              .OrderByDescending(e => e.SortBy)
                                                              .Select(e => e.SortBy)
                                                              .FirstOrDefault() + 10;


                // The product name is copied into the link row at add time.
                context.ProductToProductionArea.Add(new ProductToProductionArea
                {
                    CreatedBy = user.UserInfoId,
                    CreatedTime = DateTime.Now,
                    LastUpdateTime = DateTime.Now,
                    LastUpdateBy = user.UserInfoId,
                    SortBy = SortBy,
                    ProductKey = mData.ProductKey,
                    ProductName = mData.ProductName,
                    ProductionAreaKey = data.ProductionAreaKey
                });
                context.SaveChanges();
                await table3.ReloadServerData();
            }
        }
        else
        {
            await _dialogService.ShowMessageBox("", "查無品項", yesText: "OK");
        }

    }


    /// <summary>
    /// Loads all product links of the area with each product and its images, in SortBy order, using
    /// a context that lives only for this call.
    /// </summary>
    protected async Task<TableData<ProductToProductionArea>> ServerReload3(TableState state)
    {
        using var context = _dbContextFactory.CreateDbContext();
        var re = await context.ProductToProductionArea.Include(e => e.Product)
                                   .ThenInclude(e => e.ProductImg)
                                    .Where(e => e.ProductionAreaKey == data.ProductionAreaKey)
                                    .OrderBy(e => e.SortBy).ToListAsync();
        return new TableData<ProductToProductionArea>() { TotalItems = re.Count, Items = re };

    }


    /// <summary>
    /// Writes the edited SortBy and the update audit fields of the selected product link, then
    /// reloads the product table.
    /// </summary>
    protected async Task SaveProduct(MouseEventArgs mouseEventArgs)
    {
        using (var context = new BrabeTiaContext(_dbOptions))
        {
            var user = _userService.getCurrentUser();
            await context.ProductToProductionArea.Where(e => e.ProductToProductionAreaKey == selectedData3.ProductToProductionAreaKey)
                .UpdateAsync(e => new ProductToProductionArea { 
                    LastUpdateTime = DateTime.Now,
                    LastUpdateBy = user.UserInfoId,
                    SortBy = selectedData3.SortBy
                });

            await context.SaveChangesAsync();
        }
        await table3.ReloadServerData();
    }

    /// <summary>
    /// Removes one product link by key with a batch delete and refreshes the product table.
    /// </summary>
    protected void DelProduct(ProductToProductionArea data)
    {
        using (var context = _dbContextFactory.CreateDbContext())
        {
            var s = context.ProductToProductionArea.Where(e => e.ProductToProductionAreaKey == data.ProductToProductionAreaKey).Delete();
            context.SaveChanges();
            table3.ReloadServerData();
        }
    }

    /// <summary>
    /// Autocomplete source for tags: empty input returns the whole list, otherwise a
    /// case-insensitive substring match, e.g. "tea" matches "Green Tea".
    /// </summary>
    protected async Task<IEnumerable<string>> Search1(string value)
    {
        await Task.Delay(5);
        if (string.IsNullOrEmpty(value))
            return states;

        return states.Where(x => x.Contains(value, StringComparison.InvariantCultureIgnoreCase));
    }

    /// <summary>
    /// Adds the tag text in `value1` to this area after checking the area row exists; a tag name
    /// already on the area is not added again, yet the success message still shows.
    /// </summary>
    protected async Task AddKeyWord()
    {
        using (var context = new BrabeTiaContext(_dbOptions))
        {
            try
            {
                // The existence check reads the database, not `data`, so an area built in
                // OnInitialized but never saved is refused.
                if (!context.ProductionArea.Where(e => e.ProductionAreaId == Id).Any())
                {
                    await _dialogService.ShowMessageBox("", "請先儲存主檔後再加入", yesText: "OK");
                    return;
                }

                var user = _userService.getCurrentUser();

                var mData = _context.ProductionArea.Where(e => e.ProductionAreaId == Id)
                                                    .FirstOrDefault();

                if (context.ProductionAreaDataTag.Where(e => e.ProductionAreaKey == mData.ProductionAreaKey &&
                                                              e.ProductionAreaTagName == value1)
                                                      .Count() <= 0)
                {
                    context.ProductionAreaDataTag.Add(new ProductionAreaDataTag
                    {
                        ProductionAreaKey = mData.ProductionAreaKey,
                        ProductionAreaTagName = value1
                    });
                }
                await context.SaveChangesAsync();

                await table5.ReloadServerData();
                await _dialogService.ShowMessageBox("", "加入成功", yesText: "OK");
            }
            catch (Exception ex)
            {
                Log.Error(ex, "");
                await _dialogService.ShowMessageBox("", "失敗", yesText: "OK");
            }
        }
    }

    /// <summary>
    /// Loads all tags of the area with no ordering; the table state is not used.
    /// </summary>
    protected async Task<TableData<ProductionAreaDataTag>> ServerReload5(TableState state)
    {
        var re = await _context.ProductionAreaDataTag.Where(e => e.ProductionAreaKey == data.ProductionAreaKey)
                                   .ToListAsync();
        return new TableData<ProductionAreaDataTag>() { TotalItems = re.Count, Items = re };
    }

    /// <summary>
    /// Deletes one tag by key and refreshes the tag table.
    /// </summary>
    protected void Delete5(ProductionAreaDataTag data)
    {
        using (var context = new BrabeTiaContext(_dbOptions))
        {
            var s = context.ProductionAreaDataTag.Where(e => e.ProductionAreaDataTagKey == data.ProductionAreaDataTagKey)
                                    .Delete();
            context.SaveChanges();
        }

        table5.ReloadServerData();
    }


    /// <summary>
    /// Runs on tab switches: leaving the basic tab while the area has no saved row shows a message
    /// and switches back without running the tab logic.
    /// </summary>
    protected async Task TabChange(int i)
    {
        if (!tabs.ActivePanel.Equals(BasicPanel))
        {
            if (!_context.ProductionArea.Where(e => e.ProductionAreaId == Id).Any())
            {
                await _dialogService.ShowMessageBox("", "請先儲存基本資料再做其他動作", yesText: "OK");
                tabs.ActivatePanel(BasicPanel, false);
                return;
            }
        }
        // Tab 1 loads the description into TinyMCE; any other tab unloads the editor so it can be
        // rebuilt when tab 1 is shown again.
        if (i == 1)
        {
            await GetDesc();
        }
        else
        {
            await _jSRuntime.InvokeVoidAsync("TinyMceUnLoad");
        }
    }

}
