// Stand-in for MiniJSON as bundled by the Facebook SDK (Facebook.MiniJSON.Json) and the Helpshift SDK
// (HSMiniJSON.Json): Newtonsoft.Json parses, and the tree comes back as MiniJSON's plain objects.
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Facebook.MiniJSON
{
    public static class Json
    {
        /// <summary>
        /// Dictionary&lt;string, object&gt;, List&lt;object&gt;, string, long, double, bool or null;
        /// null also for null or malformed text.
        /// </summary>
        public static object Deserialize(string json)
        {
            try
            {
                return json == null ? null : Plain(JsonConvert.DeserializeObject<JToken>(json, new JsonSerializerSettings { DateParseHandling = DateParseHandling.None }));
            }
            catch (JsonException)
            {
                return null;
            }
        }

        static object Plain(JToken t)
        {
            if (t is JObject o) return o.Properties().ToDictionary(p => p.Name, p => Plain(p.Value));
            if (t is JArray a) return a.Select(Plain).ToList();
            return ((JValue)t)?.Value;
        }
    }
}

namespace HSMiniJSON
{
    public static class Json
    {
        public static object Deserialize(string json) { return Facebook.MiniJSON.Json.Deserialize(json); }
    }
}
