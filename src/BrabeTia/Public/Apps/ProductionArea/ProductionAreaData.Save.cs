/*
 * Saves a production area's rich-text description from an in-page editor. In one database context
 * it makes sure a ProductionArea row and a ProductionAreaDesc row exist for the component's Id,
 * creating and saving each one if it is missing. It then writes the editor HTML and the current
 * user's update stamp into the description. Any exception is logged and reported as failure in a
 * dialog.
 */
using BrabeTia.Context;
using BrabeTia.Models.ProductionArea;
using Microsoft.AspNetCore.Components;
using Z.EntityFramework.Plus;

namespace BrabeTia.Public.Apps.ProductionArea;

public partial class ProductionAreaData : BaseComponent
{
    private async Task save()
    {
        try
        {
            using BrabeTiaContext dataCenter = new BrabeTiaContext(_dbOptions);
            // If no user is returned, the first member access throws and the catch shows the
            // failure dialog.
            var user = _userService.getCurrentUser();
            var data = dataCenter.ProductionArea.Where(e => e.ProductionAreaId == Id).FirstOrDefault();
            if (data == null)
            {
                dataCenter.ProductionArea.Add(new Models.ProductionArea.ProductionArea
                {
                    ProductionAreaId = Id,
                    CreatedBy = user.UserInfoId,
                    CreatedTime = DateTime.Now,
                    LCID = System.Globalization.CultureInfo.CurrentCulture.LCID
                });
                dataCenter.SaveChanges();
                // Reads the row back after saving so that ProductionAreaKey holds the stored
                // value, which the new description copies below.
                data = dataCenter.ProductionArea.Where(e => e.ProductionAreaId == Id).FirstOrDefault();
            }

            // Calls a JavaScript function to read the editor's current HTML for the given element
            // id.
            var html = await _jSRuntime.InvokeAsync<string>("TinyMceGetValue", "ProductionAreaDescription");

            var saveData = dataCenter.ProductionAreaDesc.Where(e => e.ProductionAreaId == Id).FirstOrDefault();
            if (saveData == null)
            {
                saveData = new ProductionAreaDesc();
                saveData.ProductionAreaDescId = Guid.NewGuid();
                saveData.ProductionAreaKey = data.ProductionAreaKey;
                saveData.ProductionAreaId  = Id;
                dataCenter.ProductionAreaDesc.Add(saveData);
                dataCenter.SaveChanges();
            }

            // The batch Update issues a SQL UPDATE without loading entities, touching every
            // description row with this Id.
            dataCenter.ProductionAreaDesc.Where(e => e.ProductionAreaId == Id).Update(e => new ProductionAreaDesc
                                                                                                {
                                                                                                    HtmlContent = html,
                                                                                                    LastUpdateBy = user.UserInfoId,
                                                                                                    LastUpdateTime = DateTime.Now
                                                                                                });
            await dataCenter.SaveChangesAsync();

            await _dialogService.ShowMessageBox("", "完成", "OK");
        }
        catch (Exception ex)
        {
            Serilog.Log.Error(ex, "");
            await _dialogService.ShowMessageBox("", "失敗", "OK");
        }

        // Runs on both the success and failure paths so the component re-renders.
        StateHasChanged();
    }
}
