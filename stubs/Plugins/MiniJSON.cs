// Stand-in for MiniJSON as bundled by the Facebook SDK (Facebook.MiniJSON.Json) and the Helpshift SDK
// (HSMiniJSON.Json): both go through the shared parser and writer in JsonText.cs.

namespace Facebook.MiniJSON
{
    public static class Json
    {
        public static object Deserialize(string json) { return StubJson.MiniJson.Deserialize(json); }

        public static string Serialize(object obj) { return StubJson.MiniJson.Serialize(obj); }
    }
}

namespace HSMiniJSON
{
    public static class Json
    {
        public static object Deserialize(string json) { return StubJson.MiniJson.Deserialize(json); }

        public static string Serialize(object obj) { return StubJson.MiniJson.Serialize(obj); }
    }
}
