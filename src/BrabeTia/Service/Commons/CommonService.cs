using BrabeTia.Context;
using Microsoft.EntityFrameworkCore;

namespace BrabeTia.Service.Commons
{
    public class CommonService(IDbContextFactory<BrabeTiaContext> dbContextFactory)
    {
        /// <summary>
        /// The breadcrumbs of a back-office page: its menu section, then the page, from the Program
        /// row with that key.
        /// </summary>
        public List<MudBlazor.BreadcrumbItem> GetBreadcrumbItem(int programKey)
        {
            using var context = dbContextFactory.CreateDbContext();
            var items = new List<MudBlazor.BreadcrumbItem>();
            var page = context.Program.FirstOrDefault(e => e.ProgramKey == programKey);
            if (page == null)
                return items;
            var section = context.Program.FirstOrDefault(e => e.ProgramId == page.PProgramId);
            if (section != null)
                items.Add(new MudBlazor.BreadcrumbItem(section.ProgramName, null, true));
            items.Add(new MudBlazor.BreadcrumbItem(page.ProgramName, page.ProgramUrl));
            return items;
        }
    }
}
