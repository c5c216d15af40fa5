/*
 * Shows breadcrumbs loaded from the common service with the same argument, 83, as the investors
 * list page.
 */
using MudBlazor;

namespace BrabeTia.Public.Apps.Investors;

public partial class InvestorsBannerManagement
{

    protected List <BreadcrumbItem> items = new List<BreadcrumbItem> { };
    protected MudTabs               tabs;

    protected override void OnInitialized()
    {
        base.OnInitialized();
        items = _commonService.GetBreadcrumbItem(83);
    }
}
