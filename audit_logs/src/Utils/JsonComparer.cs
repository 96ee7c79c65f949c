/*
 * Lists field-level differences between an original and a modified object for an audit entry.
 * GetDifferences hands both objects to Comparer.Compare, and CompareJsonObjects turns each
 * reported difference into an AuditRecord.Change. Identifiers, type markers, omitted keys and
 * one-sided values are dropped. Numeric segments are removed from paths, and JSON array or object
 * values are rewritten in MongoDB JSON form.
 */
using audit.Model;
using MongoDB.Bson;
using MongoDB.Bson.Serialization;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace audit_logs.Utils;
public class JsonComparer
{

    public List<AuditRecord.Change> GetDifferences(object originalJson, object modifiedJson)
    {
        List<AuditRecord.Change> differences = [];

        // Comparar los dos objetos JSON
        CompareJsonObjects(originalJson, modifiedJson, null, differences, "");

        return differences;
    }

    private static void CompareJsonObjects(object oldJson, object newJson, object? parentKey, List<AuditRecord.Change> differences, string path)
    {
        var comparisonResult = Comparer.Compare(oldJson, newJson);

        foreach (var difference in comparisonResult.Differences)
        {
            // GetDifferences passes an empty path, so top-level names stand alone.
            string? fieldPath = path != "" ? $"{path}.{difference.PropertyName}" : difference.PropertyName;

            // When the whole comparison is equal, nothing is recorded.
            if (comparisonResult.AreEqual) continue;

            // This is an exact, case-sensitive match made before ModifierPath, so only a top-level
            // ID or _t is dropped here; Id at any depth is caught further down.
            if (fieldPath.Equals("ID") || fieldPath.Equals("_t"))  continue;

            fieldPath = fieldPath is not null ? Helpers.ModifierPath(fieldPath) : null;
            
            // Skips a difference where one side is null or empty and the other is not, so values
            // that appear or disappear are not recorded; a difference with both sides empty still
            // passes.
            if(IsNull(difference)) continue;

            // A path segment listed in Comparer.keysToOmit drops the change, at any depth.
            if (fieldPath is not null && fieldPath.Split('.').Any((x) => Array.Exists(Comparer.keysToOmit, key=> key.Equals(x))))
                continue;

            if (fieldPath is not null && (fieldPath.Split('.').Last().Equals("$type")
            || (fieldPath.Split('.').Last().Equals("Id"))

            ))
                continue;

            // Si encontramos una diferencia, agregamos ese cambio
            // Arrays and objects are stored as cleaned JSON, strings and numbers as their own text.
            differences.Add(new AuditRecord.Change
            {
                Field = fieldPath,
                OldValue = Helpers.TryParseToBsonArrayString(difference.Value1AsString) ?? difference.Value1AsString,
                NewValue = Helpers.TryParseToBsonArrayString(difference.Value2AsString) ?? difference.Value2AsString
            });
        }


    }

    private sealed class Helpers
    {
        /// <summary>
        /// Items.0.Name gives Items.Name, and -1 is removed too because it parses as an int.
        /// Tags[Color].Value gives Color.Value, since a segment holding brackets is replaced by its
        /// inner text.
        /// </summary>
        public static string? ModifierPath(string? path)
        {
            if (path is null) return null;
            // Divide la ruta en segmentos por el punto
            var segments = path.Split('.');
            List<string?> modifiedSegments = [];

            foreach (var segment in segments)
            {
                // Si el segmento es un número entero, lo remueve
                if (int.TryParse(segment, out _))
                {
                    continue;
                }
                if (segment.Contains('[') && segment.Contains(']'))
                {
                    var content = segment[(segment.IndexOf('[') + 1)..segment.IndexOf(']')];
                    modifiedSegments.Add(content);
                }
                else
                {
                    modifiedSegments.Add(segment); // Si no es un número, lo mantiene
                }
            }

            return string.Join(".", modifiedSegments.ToArray());
        }

        /// <summary>
        /// Returns null for anything that is not JSON text of an array or object: plain text fails
        /// to parse, and 5 parses to a scalar. The caller then keeps the raw string. A failure in
        /// cleaning or in BSON conversion also gives null.
        /// </summary>
        public static string? TryParseToBsonArrayString(string? input)
        {

            if (input is null) return null;

            object obj;
            try
            {
                obj = JsonConvert.DeserializeObject(input);
            }
            catch (Exception)
            {
                return null;
            }

            try
            {
                JToken jToken = JToken.FromObject(obj);
                if (jToken is JArray jArray)
                {
                    jArray = JsonClean.CleanJArray(jArray);

                    // Parsed into BSON so the stored value uses MongoDB JSON form.
                    return BsonSerializer.Deserialize<BsonArray>(jArray.ToString()).ToJson();
                }
                else if (jToken is JObject jObject)
                {
                    jObject = JsonClean.CleanJObject(jObject);

                    return BsonDocument.Parse(jObject.ToString()).ToJson();
                }
                return null;
            }
            catch (Exception)
            {
                return null;
            }
        }
    }

    /// <summary>
    /// Declared dynamic, so its members are resolved at run time. It returns true for a null
    /// difference, or when exactly one of the two string values is null or empty.
    /// </summary>
    private static bool IsNull(dynamic? obj)
    {
        if (obj is null) return true;
        if (!(Equals("", obj.Value1AsString) || obj.Value1AsString is null)
         && ((Equals("", obj.Value2AsString) || obj.Value2AsString is null))
         )
            return true;
        if ((Equals("", obj.Value1AsString) || obj.Value1AsString is null)
         && (!(Equals("", obj.Value2AsString) || obj.Value2AsString is null))
         )
            return true;
        return false;
    }

}
