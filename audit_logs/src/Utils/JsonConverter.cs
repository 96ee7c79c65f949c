/*
 * Serializes an object with Newtonsoft, ignoring reference loops, and re-emits it through
 * BsonDocument as MongoDB JSON text. Null gives null, and only values that serialize to a JSON
 * object can be parsed.
 */
using MongoDB.Bson;
using Newtonsoft.Json;

namespace audit_logs.Utils;
public static class JsonConverter
{
    public static string? ConvertObjectToJson(object obj)
    {
        if (obj == null) return null;

        

        var settings = new JsonSerializerSettings
        {
            ReferenceLoopHandling = ReferenceLoopHandling.Ignore
        };

        var json = JsonConvert.SerializeObject(obj, settings);

        // Convertir el JSON a BsonDocument
        var bsonDoc = MongoDB.Bson.BsonDocument.Parse(json);

        return bsonDoc.ToJson();
    }

}
