/*
 * Both methods sort with Sort, count the unsorted query for TotalItems, and then take one page.
 * The async method falls back to synchronous calls when the provider is not EF Core's.
 */
using System.Linq.Expressions;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Query;
using MudBlazor;

namespace BrabeTia.Exts
{
    /// <summary>
    /// Turns a query into one page of a server-side MudTable: sorted by the table's sort label when
    /// that names a property, then paged.
    /// </summary>
    public static class QueryableExtensions
    {
        /// <summary>
        /// Page is zero-based, so Page 2 with PageSize 10 skips 20 rows and returns rows 21 to 30.
        /// </summary>
        public static TableData<T> ToMudTableData<T>(this IQueryable<T> query, TableState state)
        {
            var sorted = Sort(query, state);
            return new TableData<T>
            {
                TotalItems = query.Count(),
                Items = sorted.Skip(state.Page * state.PageSize).Take(state.PageSize).ToList(),
            };
        }

        public static async Task<TableData<T>> ToMudTableDataAsync<T>(this IQueryable<T> query, TableState state)
        {
            var sorted = Sort(query, state);
            // CountAsync and ToListAsync need an IAsyncQueryProvider, which a list turned into a
            // query with AsQueryable does not have.
            var total = query.Provider is IAsyncQueryProvider ? await query.CountAsync() : query.Count();
            var page = sorted.Skip(state.Page * state.PageSize).Take(state.PageSize);
            return new TableData<T>
            {
                TotalItems = total,
                Items = page.Provider is IAsyncQueryProvider ? await page.ToListAsync() : page.ToList(),
            };
        }

        static IQueryable<T> Sort<T>(IQueryable<T> query, TableState state)
        {
            // GetProperty is case-sensitive, so the label must match a public property name
            // exactly; otherwise the rows stay in query order.
            var property = string.IsNullOrEmpty(state.SortLabel) || state.SortDirection == SortDirection.None
                ? null : typeof(T).GetProperty(state.SortLabel);
            if (property == null)
                return query;
            var row = Expression.Parameter(typeof(T), "e");
            var key = Expression.Lambda(Expression.Property(row, property), row);
            var method = state.SortDirection == SortDirection.Descending ? "OrderByDescending" : "OrderBy";
            // This builds a call to Queryable.OrderBy or OrderByDescending with T and the property
            // type as type arguments, so a provider such as EF can translate it.
            return query.Provider.CreateQuery<T>(Expression.Call(typeof(Queryable), method,
                new[] { typeof(T), property.PropertyType }, query.Expression, Expression.Quote(key)));
        }
    }
}
