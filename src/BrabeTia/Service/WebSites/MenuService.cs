/*
 * Reads every SiteMenu row in one untracked query and then builds the nested list in memory. Rows
 * under parent key 0 form the top level. The children of each entry are the rows whose
 * SiteMenuParaentKey equals its SiteMenuKey.
 */
using BrabeTia.Context;
using BrabeTia.Service.WebSites.InterFaces;
using Microsoft.EntityFrameworkCore;

namespace BrabeTia.Service.WebSites
{
    /// <summary>
    /// The site menu as list items, each entry with its sub-entries.
    /// </summary>
    public class MenuService(IDbContextFactory<BrabeTiaContext> dbContextFactory, IHtmlService htmlService) : IMenuService
    {
        public string GetMenu()
        {
            using var context = dbContextFactory.CreateDbContext();
            var menus = context.SiteMenu.AsNoTracking().ToList();
            string Items(int parent) => string.Concat(menus.Where(e => e.SiteMenuParaentKey == parent).Select(e =>
            {
                var children = Items(e.SiteMenuKey);
                // The link comes from IHtmlService.GetUrlByMenu and the text from LevelNo; an
                // entry without children gets no empty ul.
                return $"<li><a href=\"{htmlService.GetUrlByMenu(e)}\">{e.LevelNo}</a>{(children == "" ? "" : "<ul>" + children + "</ul>")}</li>";
            }));
            return Items(0);
        }
    }
}
