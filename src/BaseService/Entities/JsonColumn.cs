using Newtonsoft.Json;

namespace GALREVAN.BaseService.Entities;

/// <summary>
/// Reads and writes the object views of the entities' JSON text columns; null stays null.
/// </summary>
internal static class JsonColumn
{
    public static T? Read<T>(string? json) => json == null ? default : JsonConvert.DeserializeObject<T>(json);

    public static string? Write(object? value) => value == null ? null : JsonConvert.SerializeObject(value);
}
