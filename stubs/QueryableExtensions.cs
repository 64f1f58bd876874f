// Stand-in for the maker's GALREVAN.Framework (stubs/): only the members this library calls.
using GALREVAN.Framework.Common;
using Microsoft.EntityFrameworkCore;
using System.Linq.Expressions;

namespace GALREVAN.Framework.DB.Extensions
{
    public static class QueryableExtensions
    {
        /// <summary>
        /// Orders by the property that sort names ('-' first for descending; empty keeps the query's order),
        /// then reads page currentPage of pageSize items in the database.
        /// </summary>
        public static async Task<Pagination<T>> GetPagedAsync<T>(this IQueryable<T> query, int currentPage, int pageSize, string? sort)
        {
            if (!string.IsNullOrWhiteSpace(sort))
            {
                var descending = sort.StartsWith('-');
                var parameter = Expression.Parameter(typeof(T), "x");
                var property = Expression.Property(parameter, sort.TrimStart('-'));
                var keySelector = Expression.Lambda(property, parameter);
                var call = Expression.Call(typeof(Queryable), descending ? nameof(Queryable.OrderByDescending) : nameof(Queryable.OrderBy),
                                           new[] { typeof(T), property.Type }, query.Expression, Expression.Quote(keySelector));
                query = query.Provider.CreateQuery<T>(call);
            }

            var content = await query.Skip((currentPage - 1) * pageSize).Take(pageSize).ToListAsync();
            return new Pagination<T> { Content = content };
        }
    }
}
