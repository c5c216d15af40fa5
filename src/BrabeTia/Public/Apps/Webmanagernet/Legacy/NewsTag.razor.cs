/*
 * Lists tags for a server-paged table, optionally limited to the children of one parent tag.
 * ServerReload builds the query, left-joins each tag to its parent for the parent's name, applies
 * the search text and sort, and returns one page through ToMudTableDataAsync. The sort label and
 * direction are kept in parameters, so a table state without a sort gets the last one back.
 * OnSearch and Delete change the data and then ask the table to reload. OnInitialized looks up the
 * parent's name and loads the breadcrumbs.
 */
using System.Threading.Tasks;
using MudBlazor;
using System.Collections.Generic;
using BrabeTia.Exts;
using Z.EntityFramework.Plus;
using System;
using Microsoft.AspNetCore.Components;
using Microsoft.EntityFrameworkCore;
using System.Linq;
using BrabeTia.Models.WebSites;

namespace BrabeTia.Public.Apps.Webmanagernet.Legacy
{
    public partial class NewsTag
    {

        [Parameter]
        public int CurrentPage { get; set; }

        [Parameter]
        public string SortLabel { get; set; } = "";

        [Parameter]
        public int SoryType { get; set; }

        private List<BreadcrumbItem> items = new List<BreadcrumbItem>();

        [Parameter]
        public string ParaentId { get; set; } = Guid.Empty.ToString();
        private string ParaentName { get; set; } = "";

        private async Task<TableData<BrabeTia.Models.WebSites.NewsTag>> ServerReload(TableState state)
        {
            var data = _context.NewsTag.AsQueryable();
            // Filter by parent only when a non-default id is given; Guid.Parse throws if the text
            // is not a valid GUID.
            if (!string.IsNullOrEmpty(ParaentId) && ParaentId != Guid.Empty.ToString())
            {
                var pid = Guid.Parse(ParaentId);
                data = data.Where(e => e.ParaentId == pid);
            }
            // Left join on ParaentId, so each tag carries its parent's name in PNewsTagName, and
            // tags with no matching parent are still listed.
            data = data.GroupJoin(_context.NewsTag, a => a.ParaentId, b => (Guid?)b.NewsTagId, (a, g) => new { a, g }).SelectMany(g => g.g.DefaultIfEmpty(), (a, p) => new BrabeTia.Models.WebSites.NewsTag
            {
                DataType = a.a.DataType,
                SortBy = a.a.SortBy,
                LCID = a.a.LCID,
                FooterKey = a.a.FooterKey,
                NewsTagId = a.a.NewsTagId,
                NewsTagName = a.a.NewsTagName,
                PNewsTagName = p.NewsTagName,
                NewsTagKey = a.a.NewsTagKey,
                ParaentId = a.a.ParaentId
            });

            // A sort chosen in the table is stored in the parameters. With none, the stored sort
            // is written back, so SoryType 1 becomes SortDirection 1.
            if (!string.IsNullOrEmpty(state.SortLabel))
            {
                SortLabel = state.SortLabel;
                SoryType = (int)state.SortDirection;
            }
            else
            {
                if (!string.IsNullOrEmpty(SortLabel))
                {
                    state.SortLabel = SortLabel;
                    state.SortDirection = (SortDirection)SoryType;
                }
            }

            // This runs after the join, so it matches the child tag's own name.
            if (!string.IsNullOrEmpty(searchString))
            {
                data = data.Where(e => e.NewsTagName.Contains(searchString));
            }

            await Task.Run(() => { });

            return await data.ToMudTableDataAsync(state);
        }

        protected override void OnInitialized()
        {
            if (!string.IsNullOrEmpty(ParaentId) && ParaentId != Guid.Empty.ToString())
            {
                var pid = Guid.Parse(ParaentId);
                // FirstOrDefault leaves the name null when no tag has this id.
                ParaentName = _context.NewsTag.Where(e => e.NewsTagId == pid).AsNoTracking().Select(e => e.NewsTagName).FirstOrDefault();
            }

            items = _commonService.GetBreadcrumbItem(65);

            base.OnInitialized();
        }

        private async Task Add()
        {

            // Each call builds a route with a fresh GUID.
            await Task.Run(() => { _navigation.NavigateTo("/topictag/data/0/" + Guid.NewGuid().ToString(), forceLoad: false); });
        }

        private string searchString;

        private MudTable<BrabeTia.Models.WebSites.NewsTag> table;

        private void OnSearch(string text)
        {
            searchString = text;
            table.ReloadServerData();
        }

        protected void Delete(BrabeTia.Models.WebSites.NewsTag data)
        {
            using (var _ctx = new BrabeTia.Context.BrabeTiaContext(_dbOptions))
            {
                // Deletes, in the database, every row sharing this NewsTagKey, using a context
                // created just for this call.
                _ctx.NewsTag.Where(e => e.NewsTagKey == data.NewsTagKey).Delete();
                _ctx.SaveChanges();
            }
            table.ReloadServerData();
        }
    }
}
