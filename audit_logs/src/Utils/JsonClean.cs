using Newtonsoft.Json.Linq;

namespace audit_logs.Utils
{
    public static class JsonClean
    {
        /// <summary>
        /// The type markers dropped at every depth; Comparer omits the same keys.
        /// </summary>
        public static readonly string[] KeysToOmit = ["_t", "_v"];

        /// <summary>
        /// Limpia propiedades específicas (_t, _v) de un JObject.
        /// Removes those keys and null-valued properties at every depth and edits the object in
        /// place; the same instance is returned.
        /// </summary>
        public static JObject CleanJObject(JObject obj)
        {
            // Names are collected first and removed after the loop, because taking a property off
            // while enumerating Properties() would break the enumeration.
            var propertiesToRemove = new List<string>();

            foreach (var property in obj.Properties())
            {
                // Matched case-insensitively, so "_T" and "_V" are dropped too.
                if (KeysToOmit.Contains(property.Name.ToLower()))
                {
                    propertiesToRemove.Add(property.Name);
                    continue;
                }

                // Dependiendo del tipo de la propiedad
                switch (property.Value.Type)
                {
                    case JTokenType.Object:
                        // Si es un objeto JSON, limpiar el objeto recursivamente
                        CleanJObject((JObject)property.Value);
                        break;

                    case JTokenType.Array:
                        // Si es un array JSON, limpiar los elementos del array recursivamente
                        CleanJArray((JArray)property.Value);
                        break;

                    case JTokenType.Null:
                        // Si es un valor null, agregar a la lista para eliminar después
                        propertiesToRemove.Add(property.Name);
                        break;
                }
            }

            // Eliminar las propiedades nulas del objeto actual
            foreach (var propertyName in propertiesToRemove)
            {
                obj.Property(propertyName).Remove();
            }

            return obj;
        }

        /// <summary>
        /// Limpia un JArray aplicando CleanJObject en objetos internos.
        /// </summary>
        public static JArray CleanJArray(JArray array)
        {
            // Walks backwards so removing a null element doesn't shift the indexes still to be
            // visited.
            for (int i = array.Count - 1; i >= 0; i--)
            {
                // Dependiendo del tipo de cada elemento en el array
                switch (array[i].Type)
                {
                    case JTokenType.Object:
                        // Si es un objeto JSON, limpiar el objeto recursivamente
                        CleanJObject((JObject)array[i]);
                        break;

                    case JTokenType.Array:
                        // Si es un array JSON anidado, limpiar recursivamente este array
                        CleanJArray((JArray)array[i]);
                        break;

                    case JTokenType.Null:
                        // Si es un valor null dentro del array, eliminar el elemento
                        array[i].Remove();
                        break;
                }
            }

            return array;
        }
    }
}
