using Newtonsoft.Json;

namespace audit_logs.Utils
{
    public static class JsonConverter
    {
        public static string ConvertObjectToJson(object obj)
        {
            // Indented output; GetDifferences parses it back, so the formatting doesn't affect the
            // diff.
            return JsonConvert.SerializeObject(obj, Formatting.Indented);
        }
    }
}
