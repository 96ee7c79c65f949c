using Xunit;
using audit_logs.Utils;
using Newtonsoft.Json.Linq;

namespace audit_test.Utils
{
    public class JsonCleanTests
    {
        /// <summary>
        /// Type markers (_t, _v, in any case) and null values go at every depth, in objects and
        /// in arrays; everything else stays.
        /// </summary>
        [Fact]
        public void CleanJObject_DropsTypeMarkersAndNullsAtEveryDepth()
        {
            var json = JObject.Parse("{\"_t\":\"Supplier\",\"Name\":\"Acme\",\"Note\":null,\"Bank\":{\"_V\":1,\"Code\":\"B1\"},\"Items\":[{\"_t\":\"Item\",\"Qty\":2},null,\"x\"]}");

            var cleaned = JsonClean.CleanJObject(json);

            Assert.Equal("{\"Name\":\"Acme\",\"Bank\":{\"Code\":\"B1\"},\"Items\":[{\"Qty\":2},\"x\"]}", cleaned.ToString(Newtonsoft.Json.Formatting.None));
        }
    }
}
