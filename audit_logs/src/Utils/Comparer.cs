using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace audit_logs.Utils;

/// <summary>
/// Compares two JSON snapshots leaf by leaf and lists where they differ, for JsonComparer.
/// </summary>
public static class Comparer
{
    /// <summary>
    /// Keys that are type markers, not data: the ones JsonClean drops.
    /// </summary>
    public static readonly string[] keysToOmit = JsonClean.KeysToOmit;

    /// <summary>
    /// Each side is JSON text, the text "null", null, or an object (serialized with Newtonsoft
    /// first). Objects are compared key by key and arrays index by index; every other value is
    /// one difference where it is not equal on both sides.
    /// </summary>
    public static ComparisonResult Compare(object? oldJson, object? newJson)
    {
        List<Difference> differences = [];
        CompareTokens(ToToken(oldJson), ToToken(newJson), "", differences);
        return new ComparisonResult(differences.Count == 0, differences);
    }

    private static JToken? ToToken(object? json)
    {
        if (json is null) return null;
        // Dates stay text, as they were written.
        var settings = new JsonSerializerSettings { DateParseHandling = DateParseHandling.None };
        var token = json is string text
            ? JsonConvert.DeserializeObject<JToken>(text, settings)
            : JsonConvert.DeserializeObject<JToken>(JsonConvert.SerializeObject(json), settings);
        return token is null || token.Type == JTokenType.Null ? null : token;
    }

    private static void CompareTokens(JToken? oldToken, JToken? newToken, string path, List<Difference> differences)
    {
        if (oldToken is JObject oldObject && newToken is JObject newObject)
        {
            var keys = oldObject.Properties().Select(p => p.Name)
                .Union(newObject.Properties().Select(p => p.Name));
            foreach (var key in keys)
                CompareTokens(oldObject[key], newObject[key], Join(path, key), differences);
            return;
        }

        if (oldToken is JArray oldArray && newToken is JArray newArray)
        {
            // An array index is a path segment of its own.
            for (var i = 0; i < Math.Max(oldArray.Count, newArray.Count); i++)
                CompareTokens(i < oldArray.Count ? oldArray[i] : null, i < newArray.Count ? newArray[i] : null, Join(path, i.ToString()), differences);
            return;
        }

        if (IsMissing(oldToken) && IsMissing(newToken)) return;
        if (oldToken is not null && newToken is not null && JToken.DeepEquals(oldToken, newToken)) return;

        differences.Add(new Difference(path, AsString(oldToken), AsString(newToken)));
    }

    private static bool IsMissing(JToken? token) => token is null || token.Type == JTokenType.Null;

    private static string Join(string path, string segment) => path == "" ? segment : $"{path}.{segment}";

    /// <summary>
    /// A string's own text, a number's or boolean's text, an array's or object's JSON; null for a
    /// missing or null value.
    /// </summary>
    private static string? AsString(JToken? token) => token switch
    {
        null => null,
        { Type: JTokenType.Null } => null,
        JValue { Type: JTokenType.String } value => (string?)value,
        _ => token.ToString(Formatting.None)
    };

    public sealed record ComparisonResult(bool AreEqual, List<Difference> Differences);

    public sealed record Difference(string PropertyName, string? Value1AsString, string? Value2AsString);
}
