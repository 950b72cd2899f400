// Stand-in for the maker's shared framework (GALREVAN.Framework.DB.Extensions): paging over EF
// queries and over plain SQL run through Dapper. The SQL helpers write SQLite's dialect (LIMIT and
// OFFSET), and on SQLite they accept the T-SQL spellings that the given conditions use: N'...'
// literals and + joining strings.
using System.Data;
using System.Data.Common;
using System.Text;
using Dapper;
using GALREVAN.Framework.Common;
using GALREVAN.Framework.Common.Extensions;
using GALREVAN.Framework.Entities;
using Microsoft.EntityFrameworkCore;

namespace GALREVAN.Framework.DB.Extensions;

public static class QueryablePagingExtensions
{
    /// <summary>
    /// One page of the ids with the total count. A blank sort keeps the query's own order.
    /// </summary>
    public static async Task<Pagination<Guid>> GetIdsPagedAsync<T>(this IQueryable<T> query, int currentPage, int pageSize, string? sort) where T : BaseIdEntity
    {
        if (!string.IsNullOrWhiteSpace(sort))
        {
            query = query.ApplySorting(sort);
        }
        var total = await query.CountAsync();
        var ids = await query.Skip((currentPage - 1) * pageSize).Take(pageSize).Select(x => x.Id).ToListAsync();
        return new Pagination<Guid>(ids, total, currentPage, pageSize);
    }
}

public static class DapperPagingExtensions
{
    static DapperPagingExtensions()
    {
        SqlMapper.AddTypeHandler(new GuidTypeHandler());
    }

    public static async Task<Pagination<T>> GetPagedAsync<T>(this DbConnection connection, string table, string columns,
        string condition, Dictionary<string, object> parameters, int currentPage, int pageSize, string? sort)
    {
        var content = await connection.GetListAsync<T>(table, columns, condition, parameters, currentPage, pageSize, sort);
        var total = await connection.ExecuteScalarAsync<int>(
            $"SELECT COUNT(1) FROM [{table}] WHERE {ToDialect(connection, condition)}", new DynamicParameters(parameters));
        return new Pagination<T>(content, total, currentPage, pageSize);
    }

    public static async Task<IEnumerable<T>> GetListAsync<T>(this DbConnection connection, string table, string columns,
        string condition, Dictionary<string, object> parameters, int currentPage, int pageSize, string? sort)
    {
        var orderBy = string.Join(", ", QueryUtils.ParseSort(sort).Select(x => $"[{x.Name}] {(x.Descending ? "DESC" : "ASC")}"));
        var sql = $"SELECT {columns} FROM [{table}] WHERE {ToDialect(connection, condition)}"
                  + (orderBy.Length > 0 ? $" ORDER BY {orderBy}" : "")
                  + " LIMIT @PagingTake OFFSET @PagingSkip";
        var dynamicParameters = new DynamicParameters(parameters);
        dynamicParameters.Add("@PagingTake", pageSize);
        dynamicParameters.Add("@PagingSkip", (currentPage - 1) * pageSize);
        return await connection.QueryAsync<T>(sql, dynamicParameters);
    }

    /// <summary>
    /// On SQLite, outside string literals, N'...' becomes '...' and + becomes ||.
    /// </summary>
    private static string ToDialect(DbConnection connection, string condition)
    {
        if (!connection.GetType().Name.StartsWith("Sqlite"))
        {
            return condition;
        }
        var result = new StringBuilder();
        var inLiteral = false;
        for (var i = 0; i < condition.Length; i++)
        {
            var c = condition[i];
            if (c == '\'')
            {
                inLiteral = !inLiteral;
            }
            else if (!inLiteral && c == '+')
            {
                result.Append("||");
                continue;
            }
            else if (!inLiteral && c == 'N' && i + 1 < condition.Length && condition[i + 1] == '\''
                     && (i == 0 || !char.IsLetterOrDigit(condition[i - 1]) && condition[i - 1] != '_'))
            {
                continue;
            }
            result.Append(c);
        }
        return result.ToString();
    }

    /// <summary>
    /// Binds a Guid as Dapper does, and reads it back from the text column SQLite keeps it in.
    /// </summary>
    private class GuidTypeHandler : SqlMapper.TypeHandler<Guid>
    {
        public override void SetValue(IDbDataParameter parameter, Guid value)
        {
            parameter.DbType = DbType.Guid;
            parameter.Value = value;
        }

        public override Guid Parse(object value)
        {
            return value is Guid guid ? guid : Guid.Parse(value.ToString()!);
        }
    }
}

public static class DapperDbContextExtensions
{
    /// <summary>
    /// "([A] LIKE N'%' + @p + '%' OR [B] LIKE N'%' + @p + '%')" for fields A and B.
    /// </summary>
    public static string BuildContainsQueryString(IEnumerable<string> fields, string parameterName)
    {
        return "(" + string.Join(" OR ", fields.Select(x => $"[{x}] LIKE N'%' + {parameterName} + '%'")) + ")";
    }
}
