using audit.Model;
using Newtonsoft.Json.Linq;

namespace audit_logs.Utils
{
    public class JsonComparer
    {
        /// <summary>
        /// Compares only top-level properties; a change anywhere inside a nested object or array is
        /// recorded as one change to the whole top-level value.
        /// </summary>
        public List<AuditRecord.Change> GetDifferences(object originalJson, object modifiedJson)
        {
            var differences = new List<AuditRecord.Change>();

            // Convertir los objetos a JObject
            JObject original = originalJson is string originalText ? JObject.Parse(originalText) : JObject.FromObject(originalJson);
            // A string is parsed as JSON text and anything else is serialized, so the two sides
            // may come in different forms. Both must be JSON objects, or parsing throws.
            JObject modified = modifiedJson is string modifiedText ? JObject.Parse(modifiedText) : JObject.FromObject(modifiedJson);

            // Obtener las claves únicas de ambos JSON
            var allKeys = original.Properties().Select(p => p.Name)
                            .Union(modified.Properties().Select(p => p.Name))
                            .ToList();

            // Comparar cada propiedad
            foreach (var key in allKeys)
            {
                // Obtener los valores originales y modificados
                var originalValue = original[key];
                // A key missing on one side yields null, so added and removed properties show up
                // as differences.
                var modifiedValue = modified[key];

                // Si las propiedades no son iguales...
                if (!JToken.DeepEquals(originalValue, modifiedValue))
                {
                    // A missing side is stored as an empty string, so a removed property and one
                    // set to "" look the same. ValueType is left unset.
                    differences.Add(new AuditRecord.Change
                    {
                        Field = key,
                        OldValue = originalValue != null ? originalValue.ToString() : string.Empty,
                        NewValue = modifiedValue != null ? modifiedValue.ToString() : string.Empty
                    });
                }
            }

            return differences;
        }
    }
}
