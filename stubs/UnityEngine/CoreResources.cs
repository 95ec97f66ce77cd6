// Stand-in for the Unity engine's asset loading (UnityEngine): Resources, TextAsset, AssetBundle, WWW and
// Caching, headless. Resources answers from objects the host registered, then files under
// EngineHost.ResourcesPath (as TextAssets), then blank placeholders for missing art. An asset bundle is a
// zip archive of named assets: entries are TextAssets, or the registered object of the same name (for
// prefabs). WWW does real HTTP (HttpClient) to this machine only and file:// reads in the background.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace UnityEngine
{
    public class TextAsset : Object
    {
        private byte[] _bytes;

        public TextAsset() : this("") { }
        public TextAsset(string text) { _bytes = Encoding.UTF8.GetBytes(text); }
        internal TextAsset(byte[] bytes, string name) { _bytes = bytes; this.name = name; }

        public byte[] bytes { get { return _bytes; } }
        public string text { get { return WWW.Decode(_bytes); } }
    }

    public sealed class ResourceRequest : AsyncOperation
    {
        internal Object _asset;
        public Object asset { get { return _asset; } }
    }

    public sealed class AssetBundleRequest : AsyncOperation
    {
        internal Object _asset;
        public Object asset { get { return _asset; } }
    }

    public static class Resources
    {
        internal static readonly Dictionary<string, Object> _loaded = new Dictionary<string, Object>(StringComparer.OrdinalIgnoreCase);

        internal static string Norm(string path) { return path.Replace('\\', '/').Trim('/'); }

        public static Object Load(string path) { return Load(path, typeof(Object)); }
        public static T Load<T>(string path) where T : Object { return (T)Load(path, typeof(T)); }

        public static Object Load(string path, Type type)
        {
            path = Norm(path);
            Object o;
            if (EngineHost._resources.TryGetValue(path, out o) && Object.Alive(o))
            {
                Object match = Match(o, type);
                if (match != null) return match;
            }
            string key = type.Name + ":" + path;
            if (_loaded.TryGetValue(key, out o)) return o;
            if (type.IsAssignableFrom(typeof(TextAsset))) o = ReadFile(path);
            else if (IsArt(type)) { o = (Object)Cloner.New(type); o.name = path; }
            if (o != null) _loaded[key] = o;
            return o;
        }

        /// <summary>
        /// The asset is loaded right away, before the request is returned, while Unity loads it in
        /// the background over later frames.
        /// </summary>
        public static ResourceRequest LoadAsync(string path) { return new ResourceRequest { _asset = Load(path) }; }

        public static void UnloadAsset(Object assetToUnload)
        {
            foreach (KeyValuePair<string, Object> kv in new List<KeyValuePair<string, Object>>(_loaded))
                if ((object)kv.Value == assetToUnload) _loaded.Remove(kv.Key);
        }

        /// <summary>
        /// Nothing is unloaded here: the cache in _loaded and every asset stay as they were, unlike
        /// Unity, which frees assets that nothing references.
        /// </summary>
        public static AsyncOperation UnloadUnusedAssets() { return new AsyncOperation(); }

        // A prefab asked for by one of its component types gives that component, as in Unity.
        internal static Object Match(Object o, Type type)
        {
            if (type.IsInstanceOfType(o)) return o;
            if (o is GameObject && typeof(Component).IsAssignableFrom(type)) return ((GameObject)o).GetComponent(type);
            return null;
        }

        // Unity drops the file's last extension from resource paths: "a/b" is a/b.txt, a/b.bytes, ...
        private static TextAsset ReadFile(string path)
        {
            string full = Path.Combine(EngineHost.ResourcesPath, path);
            string dir = Path.GetDirectoryName(full), name = Path.GetFileName(full);
            if (!Directory.Exists(dir)) return null;
            foreach (string f in Directory.GetFiles(dir))
                if (string.Equals(Path.GetFileNameWithoutExtension(f), name, StringComparison.OrdinalIgnoreCase))
                    return new TextAsset(File.ReadAllBytes(f), name);
            return null;
        }

        // Textures, sprites, audio clips, materials...: a missing one becomes a blank placeholder.
        private static bool IsArt(Type t)
        {
            return typeof(Object).IsAssignableFrom(t) && t != typeof(Object) && !t.IsAbstract && !typeof(GameObject).IsAssignableFrom(t)
                && !typeof(Component).IsAssignableFrom(t) && !typeof(TextAsset).IsAssignableFrom(t)
                && !typeof(ScriptableObject).IsAssignableFrom(t) && !typeof(AssetBundle).IsAssignableFrom(t);
        }
    }

    public sealed class AssetBundle : Object
    {
        private readonly List<string> _names = new List<string>();
        private readonly List<Object> _assets = new List<Object>();

        internal static AssetBundle FromBytes(byte[] data, string name)
        {
            if (data == null) return null;
            try
            {
                AssetBundle b = new AssetBundle { name = name };
                using (ZipArchive zip = new ZipArchive(new MemoryStream(data), ZipArchiveMode.Read))
                {
                    foreach (ZipArchiveEntry e in zip.Entries)
                    {
                        if (e.FullName.EndsWith("/")) continue;
                        string entry = e.FullName.ToLowerInvariant(), bare = Path.GetFileNameWithoutExtension(entry);
                        Object reg;
                        if (!EngineHost._resources.TryGetValue(Path.ChangeExtension(entry, null), out reg) && !EngineHost._resources.TryGetValue(bare, out reg))
                        {
                            MemoryStream ms = new MemoryStream();
                            using (Stream s = e.Open()) s.CopyTo(ms);
                            reg = new TextAsset(ms.ToArray(), bare);
                        }
                        b._names.Add(entry);
                        b._assets.Add(reg);
                    }
                }
                for (int i = 0; EngineHost.BundleAssetBuilder != null && i < b._assets.Count; i++)
                    if (b._assets[i] is TextAsset) b._assets[i] = EngineHost.BundleAssetBuilder(b._names[i], (TextAsset)b._assets[i], b) ?? b._assets[i];
                return b;
            }
            catch (InvalidDataException)
            {
                return null;
            }
        }

        public static AssetBundle CreateFromFile(string path)
        {
            return File.Exists(path) ? FromBytes(File.ReadAllBytes(path), Path.GetFileName(path)) : null;
        }

        /// <summary>
        /// Always null in this stub, whereas Unity gives the main asset that was set when the
        /// bundle was built.
        /// </summary>
        public Object mainAsset { get { return null; } }
        public string[] GetAllAssetNames() { return _names.ToArray(); }
        public Object[] LoadAllAssets() { return _assets.ToArray(); }
        public Object LoadAsset(string name) { return LoadAsset(name, typeof(Object)); }

        // By the entry's full path, its file name or its file name without extension (any case).
        public Object LoadAsset(string name, Type type)
        {
            name = name.ToLowerInvariant();
            for (int i = 0; i < _names.Count; i++)
            {
                string n = _names[i];
                if (n == name || Path.GetFileName(n) == name || Path.GetFileNameWithoutExtension(n) == name)
                {
                    Object m = Resources.Match(_assets[i], type);
                    if (m != null) return m;
                }
            }
            return null;
        }

        /// <summary>
        /// As with Resources.LoadAsync, the lookup runs at once, before the request exists, not in
        /// the background as in Unity.
        /// </summary>
        public AssetBundleRequest LoadAssetAsync(string name) { return new AssetBundleRequest { _asset = LoadAsset(name) }; }

        public void Unload(bool unloadAllLoadedObjects)
        {
            if (unloadAllLoadedObjects) foreach (Object o in _assets) if (o is TextAsset) o._destroyed = true;
            _names.Clear();
            _assets.Clear();
            _destroyed = true;
        }
    }

    // Fields sent url-encoded, as Unity does for a form without files.
    public class WWWForm
    {
        private readonly StringBuilder _data = new StringBuilder();

        public void AddField(string fieldName, string value)
        {
            if (_data.Length > 0) _data.Append('&');
            _data.Append(WWW.EscapeURL(fieldName)).Append('=').Append(WWW.EscapeURL(value));
        }

        public void AddField(string fieldName, int i) { AddField(fieldName, i.ToString()); }

        public byte[] data { get { return Encoding.UTF8.GetBytes(_data.ToString()); } }

        public Dictionary<string, string> headers
        {
            get { return new Dictionary<string, string> { { "Content-Type", "application/x-www-form-urlencoded" } }; }
        }
    }

    public static class Caching
    {
        /// <summary>
        /// Downloads are cached in memory only, keyed by URL and version, so the cache starts empty
        /// on every run; Unity keeps this cache on disk.
        /// </summary>
        internal static readonly Dictionary<string, byte[]> _cache = new Dictionary<string, byte[]>();

        public static bool CleanCache() { lock (_cache) _cache.Clear(); return true; }
    }

    // Keeps waiting (as a yield) until the request is done; then error is null on success, else a message.
    // Only this machine answers (the server stand-in); any other host is an error, as offline.
    public class WWW : CustomYieldInstruction
    {
        private static readonly HttpClient _http = new HttpClient();
        private readonly Task _task;
        private byte[] _bytes;
        private string _error;
        private Dictionary<string, string> _headers = new Dictionary<string, string>();
        private AssetBundle _bundle;
        private volatile bool _answering;

        public WWW(string url) : this(url, null, null) { }
        public WWW(string url, byte[] postData) : this(url, postData, null) { }
        public WWW(string url, WWWForm form) : this(url, form.data, form.headers) { }

        public WWW(string url, byte[] postData, Dictionary<string, string> headers)
        {
            this.url = url;
            _task = Task.Run(() => Fetch(url, postData, headers, null));
        }

        private WWW(string url, string cacheKey)
        {
            this.url = url;
            byte[] cached;
            lock (Caching._cache) Caching._cache.TryGetValue(cacheKey, out cached);
            _bytes = cached;
            _task = cached != null ? Task.CompletedTask : Task.Run(() => Fetch(url, null, null, cacheKey));
        }

        public static WWW LoadFromCacheOrDownload(string url, int version) { return new WWW(url, url + "#" + version); }

        private async Task Fetch(string url, byte[] postData, Dictionary<string, string> headers, string cacheKey)
        {
            try
            {
                if (url.StartsWith("file://", StringComparison.OrdinalIgnoreCase))
                {
                    string path = url.Substring(7);
                    if (File.Exists(path)) _bytes = await File.ReadAllBytesAsync(path);
                    else _error = "Couldn't open file " + path;
                }
                else if (!new Uri(url).IsLoopback)
                {
                    // Headless, the network is this machine: an outside service is unreachable.
                    _error = "Cannot resolve destination host";
                }
                else
                {
                    HttpRequestMessage req = new HttpRequestMessage(postData == null ? HttpMethod.Get : HttpMethod.Post, url);
                    if (postData != null) req.Content = new ByteArrayContent(postData);
                    if (headers != null)
                        foreach (KeyValuePair<string, string> h in headers)
                            if (!req.Headers.TryAddWithoutValidation(h.Key, h.Value) && req.Content != null)
                            {
                                req.Content.Headers.Remove(h.Key);
                                req.Content.Headers.TryAddWithoutValidation(h.Key, h.Value);
                            }
                    if (req.Content != null && req.Content.Headers.ContentType == null)
                        req.Content.Headers.TryAddWithoutValidation("Content-Type", "application/x-www-form-urlencoded");
                    using (HttpResponseMessage res = await _http.SendAsync(req, HttpCompletionOption.ResponseHeadersRead))
                    {
                        _answering = true;
                        Dictionary<string, string> got = new Dictionary<string, string>();
                        foreach (KeyValuePair<string, IEnumerable<string>> h in res.Headers) got[h.Key.ToUpperInvariant()] = string.Join(", ", h.Value);
                        foreach (KeyValuePair<string, IEnumerable<string>> h in res.Content.Headers) got[h.Key.ToUpperInvariant()] = string.Join(", ", h.Value);
                        _headers = got;
                        _bytes = await res.Content.ReadAsByteArrayAsync();
                        if (!res.IsSuccessStatusCode) _error = (int)res.StatusCode + " " + res.ReasonPhrase;
                    }
                }
                if (cacheKey != null && _error == null) lock (Caching._cache) Caching._cache[cacheKey] = _bytes;
            }
            catch (Exception e)
            {
                _error = e.Message;
            }
        }

        public string url { get; private set; }
        public bool isDone { get { return _task.IsCompleted; } }
        public override bool keepWaiting { get { return !isDone; } }
        // Headless there is no byte count: half way once the server has answered, whole when done.
        public float progress { get { return isDone ? 1f : _answering ? 0.5f : 0f; } }
        public float uploadProgress { get { return isDone || _answering ? 1f : 0f; } }
        public string error { get { return isDone ? _error : null; } }
        public byte[] bytes { get { return isDone ? _bytes : null; } }
        public string text { get { return isDone ? Decode(_bytes) : ""; } }
        public Dictionary<string, string> responseHeaders { get { return isDone ? _headers : new Dictionary<string, string>(); } }

        public Texture2D texture
        {
            get
            {
                Texture2D t = new Texture2D(2, 2, TextureFormat.ARGB32, false);
                LoadImageIntoTexture(t);
                return t;
            }
        }

        public void LoadImageIntoTexture(Texture2D tex) { if (bytes != null) tex.LoadImage(_bytes); }

        public AssetBundle assetBundle
        {
            get
            {
                if (_bundle == null && bytes != null) _bundle = AssetBundle.FromBytes(_bytes, Path.GetFileName(url.Split('?')[0]));
                return _bundle;
            }
        }

        public static string EscapeURL(string s) { return WebUtility.UrlEncode(s); }

        internal static string Decode(byte[] b)
        {
            if (b == null) return "";
            int skip = b.Length >= 3 && b[0] == 0xEF && b[1] == 0xBB && b[2] == 0xBF ? 3 : 0;
            return Encoding.UTF8.GetString(b, skip, b.Length - skip);
        }
    }
}
