using Newtonsoft.Json.Linq;

namespace audit_logs.Utils;

using Newtonsoft.Json.Linq;

public static class JsonClean
{
    /// <summary>
    /// Limpia propiedades específicas (_t, _v) de un JObject.
    /// </summary>
    public static JObject CleanJObject(JObject obj)
    {
        // Matched case-insensitively, so "_T" and "_V" are dropped too.
        List<string> propertiesToRemove = new() { "_t", "_v" };

        // Builds a new object so the input JObject is left unchanged.
        var newObj = new JObject();

        foreach (var prop in obj.Properties())
        {
            if (propertiesToRemove.Contains(prop.Name.ToLower())) continue;

            if (prop.Value is JObject nestedObj)
            {
                newObj[prop.Name] = CleanJObject(nestedObj);
            }
            else if (prop.Value is JArray nestedArray)
            {
                newObj[prop.Name] = CleanJArray(nestedArray);
            }
            else
            {
                // Scalars are reused rather than cleaned.
                newObj[prop.Name] = prop.Value;
            }
        }

        return newObj;
    }

    /// <summary>
    /// Limpia un JArray aplicando CleanJObject en objetos internos.
    /// </summary>
    public static JArray CleanJArray(JArray array)
    {
        // Arrays keep element order; only objects and nested arrays inside are cleaned.
        var newArray = new JArray();

        foreach (var item in array)
        {
            if (item is JObject obj)
            {
                newArray.Add(CleanJObject(obj));
            }
            else if (item is JArray subArray)
            {
                newArray.Add(CleanJArray(subArray));
            }
            else
            {
                newArray.Add(item);
            }
        }

        return newArray;
    }
}
