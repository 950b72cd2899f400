// Stand-in for the maker's shared framework (GALREVAN.Framework.Common): paging, mapping and sort
// helpers, only the members this module calls.
using System.Text.RegularExpressions;

namespace GALREVAN.Framework.Common;

public class Pagination<T>
{
    public Pagination()
    {
    }

    public Pagination(IEnumerable<T> content, int totalRecords, int currentPage, int pageSize)
    {
        Content = content.ToList();
        TotalRecords = totalRecords;
        CurrentPage = currentPage;
        PageSize = pageSize;
        NumberOfRecords = Content.Count();
        TotalPages = pageSize > 0 ? (totalRecords + pageSize - 1) / pageSize : 0;
    }

    public IEnumerable<T> Content { get; set; } = new List<T>();
    public int CurrentPage { get; set; }
    public int NumberOfRecords { get; set; }
    public int PageSize { get; set; }
    public int TotalPages { get; set; }
    public int TotalRecords { get; set; }
}

public static class AutoMapperUtils
{
    /// <summary>
    /// Copies every readable property of the source onto the writable property of the same name
    /// and a compatible type on a new destination.
    /// </summary>
    public static TDestination AutoMap<TSource, TDestination>(TSource source) where TDestination : new()
    {
        var destination = new TDestination();
        foreach (var from in typeof(TSource).GetProperties().Where(p => p.CanRead))
        {
            var to = typeof(TDestination).GetProperty(from.Name);
            if (to != null && to.CanWrite && to.PropertyType.IsAssignableFrom(from.PropertyType))
            {
                to.SetValue(destination, from.GetValue(source));
            }
        }
        return destination;
    }

    public static List<TDestination> AutoMap<TSource, TDestination>(this IEnumerable<TSource> source) where TDestination : new()
    {
        return source.Select(AutoMap<TSource, TDestination>).ToList();
    }
}

public static class QueryUtils
{
    /// <summary>
    /// "name,-date" gives "+name,-date": each comma-separated name keeps its sign, + where none is
    /// given. A blank input stays as it is.
    /// </summary>
    public static string FormatSortInput(string? sort)
    {
        if (string.IsNullOrWhiteSpace(sort))
        {
            return sort!;
        }
        var parts = sort.Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries)
            .Select(x => x.StartsWith('+') || x.StartsWith('-') ? x : "+" + x);
        return string.Join(",", parts);
    }

    /// <summary>
    /// Splits a sort input into (name, descending) pairs; names must be plain identifiers.
    /// </summary>
    public static IEnumerable<(string Name, bool Descending)> ParseSort(string? sort)
    {
        if (string.IsNullOrWhiteSpace(sort))
        {
            return [];
        }
        return FormatSortInput(sort).Split(',').Select(x =>
        {
            var name = x[1..];
            if (!Regex.IsMatch(name, "^[A-Za-z_][A-Za-z0-9_]*$"))
            {
                throw new ArgumentException($"Invalid sort field: {name}");
            }
            return (name, x[0] == '-');
        }).ToList();
    }
}

public static class EnumerableExtensions
{
    /// <summary>
    /// Runs the selector on each item in turn and returns the results in the same order.
    /// </summary>
    public static async Task<IEnumerable<TResult>> SelectAsync<TSource, TResult>(this IEnumerable<TSource> source, Func<TSource, Task<TResult>> selector)
    {
        var results = new List<TResult>();
        foreach (var item in source)
        {
            results.Add(await selector(item));
        }
        return results;
    }
}
