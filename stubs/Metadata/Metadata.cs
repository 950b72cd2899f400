// Stand-in for the metadata module (GALREVAN.Metadata.Common): builds the SQL condition of the
// metadata queries over an entity's metadata JSON column, in SQLite's dialect (json_extract).
namespace GALREVAN.Metadata.Common.Extensions;

public class MetadataQueryModel
{
    public string Field { get; set; } = "";
    public string? Value { get; set; }
}

public static class MetadataQueryExtensions
{
    /// <summary>
    /// The column that holds the entity's metadata as a JSON object.
    /// </summary>
    public const string MetadataColumn = "MetadataJson";

    /// <summary>
    /// One parameterised condition per query, "the field of the metadata object equals the value",
    /// joined with AND.
    /// </summary>
    public static string BuildMetadataQuery<T>(this IEnumerable<MetadataQueryModel> queries, Dictionary<string, object> parameters)
    {
        return string.Join(" AND ", queries.Select((query, i) =>
        {
            parameters.TryAdd($"@MetadataPath{i}", "$." + query.Field);
            parameters.TryAdd($"@MetadataValue{i}", query.Value!);
            return $"json_extract([{MetadataColumn}], @MetadataPath{i}) = @MetadataValue{i}";
        }));
    }
}
