/*
 * Admin-only page that lists news items in a MudTable whose rows are loaded on the server. The
 * table calls ServerReload whenever it needs data. OnSearch and Delete change the stored search
 * text or the database and then ask the table to reload, so ServerReload always reads the current
 * state. Add leaves the page for the editor route.
 */
using BrabeTia.Exts;
using BrabeTia.Models.WebSites;
using BrabeTia.Shares;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc.ViewFeatures;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using MudBlazor;
using System.Linq;
using System.Data;
using System.Security.Policy;
using System;
using Microsoft.AspNetCore.Components;
using System.Collections.Generic;
using BrabeTia.Shares.Shared;
using MudBlazor;
using Z.EntityFramework.Plus;
using BrabeTia.Exts;
using MoreLinq;
using Z.EntityFramework.Plus;
using System.Collections.Generic;
using System;
using System.Collections.Generic;
using System;
using System.Threading.Tasks;

namespace BrabeTia.Public.Apps.Webmanagernet.Legacy
{
    [Authorize(Roles = "Admin")]
    [Layout(typeof(MainLayout))]
    [Microsoft.AspNetCore.Components.Route("/news")]
    public partial class News
    {
        /// <summary>
        /// Set by the table component; OnSearch and Delete use it to trigger ServerReload.
        /// </summary>
        MudTable<Models.WebSites.News> table;
        string searchString;

        async Task<TableData<Models.WebSites.News>> ServerReload(TableState state)
        {
            await Task.Run(() => { });

            // A left join (DefaultIfEmpty) keeps news without a matching tag, leaving NewsTageName
            // null for them.
            var q = (from a in _context.News
                    join b in _context.NewsTag
                    on a.NewsTagKey equals b.NewsTagKey into g
                    from p in g.DefaultIfEmpty()
                    select new Models.WebSites.News
                    {
                        NewsId = a.NewsId,
                        NewsTitle = a.NewsTitle,
                        NewsKey = a.NewsKey,
                        DataType = a.DataType,

                        NewsTageName = p.NewsTagName,
                        UploadEnd = a.UploadEnd,
                        UploadStart = a.UploadStart

                    }).AsQueryable();

            // The title filter is added only for a non-empty search, so a cleared search lists
            // every row again.
            if (!string.IsNullOrEmpty(searchString))
            {
                q = q.Where(e => e.NewsTitle.Contains(searchString));
            }

            
            // The table state is passed along with the query, so paging and sorting are applied to
            // the filtered query.
            return await q.ToMudTableDataAsync(state);
        }
        List<BreadcrumbItem> items = new List<BreadcrumbItem>();
        protected override void OnInitialized()
        {
            items = _commonService.GetBreadcrumbItem(65);
            base.OnInitialized();
        }
        async Task Add()
        {
            await Task.Run(() =>
            {
                // Each Add builds a route with a freshly generated Guid.
                _navigation.NavigateTo("/topic/data/0/" + Guid.NewGuid().ToString());
            });

        }
        void OnSearch(string text)
        {
            // Stored before reloading because ServerReload reads this field.
            searchString = text;
            table.ReloadServerData();
        }

        protected void Delete(Models.WebSites.News data)
        {

            // A separate context is created from the options and disposed once the deletes finish.
            using (var context = new Context.BrabeTiaContext(_dbOptions))
            {
                // These are batch deletes that run straight in the database, removing the news row
                // and its content rows by NewsKey.
                context.News.Where(e => e.NewsKey == data.NewsKey).Delete();
                context.NewItemContent.Where(e => e.NewsKey == data.NewsKey).Delete();

                context.SaveChanges();
            }

            // Reloads the table so the deleted row disappears.
            table.ReloadServerData();
        }
    }
}
