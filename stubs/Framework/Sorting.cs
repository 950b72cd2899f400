// Stand-in for the maker's shared framework (GALREVAN.Framework.Common.Extensions): sorting an
// IQueryable by a "-Id,+Name" sort input.
using System.Linq.Expressions;

namespace GALREVAN.Framework.Common.Extensions;

public static class QueryableExtensions
{
    public static IQueryable<T> ApplySorting<T>(this IQueryable<T> query, string? sort)
    {
        var first = true;
        foreach (var (name, descending) in QueryUtils.ParseSort(sort))
        {
            var parameter = Expression.Parameter(typeof(T), "x");
            var property = Expression.Property(parameter, name);
            var keySelector = Expression.Lambda(property, parameter);
            var method = (first ? "OrderBy" : "ThenBy") + (descending ? "Descending" : "");
            query = query.Provider.CreateQuery<T>(Expression.Call(typeof(Queryable), method,
                [typeof(T), property.Type], query.Expression, Expression.Quote(keySelector)));
            first = false;
        }
        return query;
    }
}
