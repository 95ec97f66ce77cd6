// Stand-in for the Unity engine's rendering types (UnityEngine), headless: renderers, meshes, materials,
// shaders, textures, sprites, cameras, lights, layers and gizmos keep the state the game sets and reads
// and draw nothing. Camera point conversions use the real projection; texture packing really packs.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// Rendering types are kept as plain managed state. Renderers and mesh filters swap in a
    /// private copy of a shared material or mesh on the first read of material or mesh. Texture2D
    /// owns a Color32 buffer, which PackTextures refills by shelf-packing the sources from tallest
    /// to shortest, shrinking them by 0.9 per attempt until they fit. Camera converts world,
    /// viewport and screen points from its transform, its projection settings and the static Screen
    /// size.
    /// </summary>
    public struct Bounds
    {
        public Vector3 center, extents;

        public Bounds(Vector3 center, Vector3 size) { this.center = center; extents = size * 0.5f; }

        public Vector3 size { get { return extents * 2f; } set { extents = value * 0.5f; } }
        public Vector3 min { get { return center - extents; } }
        public Vector3 max { get { return center + extents; } }

        public void Encapsulate(Vector3 p)
        {
            Vector3 lo = min, hi = max;
            lo = new Vector3(Math.Min(lo.x, p.x), Math.Min(lo.y, p.y), Math.Min(lo.z, p.z));
            hi = new Vector3(Math.Max(hi.x, p.x), Math.Max(hi.y, p.y), Math.Max(hi.z, p.z));
            center = (lo + hi) * 0.5f;
            extents = (hi - lo) * 0.5f;
        }
    }

    public class Renderer : Component
    {
        private Material _material;
        private bool _instanced;

        public bool enabled = true;
        public string sortingLayerName = "Default";
        public int sortingOrder;

        public Material sharedMaterial { get { return _material; } set { _material = value; _instanced = false; } }

        // Like Unity, the first read of material gives this renderer its own copy of the shared one.
        public Material material
        {
            get
            {
                if (!_instanced && _material != null)
                {
                    Material own = new Material(_material);
                    own.name = _material.name + " (Instance)";
                    _material = own;
                }
                _instanced = true;
                return _material;
            }
            set { _material = value; _instanced = true; }
        }
    }

    public class MeshRenderer : Renderer
    {
    }

    public class SpriteRenderer : Renderer
    {
        public Sprite sprite;
        public Color color = Color.white;
    }

    public class TrailRenderer : Renderer
    {
    }

    public class Mesh : Object
    {
        public Vector3[] vertices = new Vector3[0];
        public Vector2[] uv = new Vector2[0];
        public int[] triangles = new int[0];
        public Bounds bounds;

        public void Clear()
        {
            vertices = new Vector3[0]; uv = new Vector2[0]; triangles = new int[0];
            bounds = new Bounds();
        }

        public void RecalculateBounds()
        {
            if (vertices.Length == 0) { bounds = new Bounds(); return; }
            Bounds b = new Bounds(vertices[0], Vector3.zero);
            foreach (Vector3 v in vertices) b.Encapsulate(v);
            bounds = b;
        }
    }

    public class MeshFilter : Component
    {
        private Mesh _mesh;
        private bool _instanced;

        public Mesh sharedMesh { get { return _mesh; } set { _mesh = value; _instanced = false; } }

        // Like Unity, reading mesh gives this filter its own copy of a shared mesh (or a new empty one).
        public Mesh mesh
        {
            get
            {
                if (_mesh == null) { _mesh = new Mesh(); _instanced = true; }
                else if (!_instanced)
                {
                    Mesh s = _mesh;
                    _mesh = new Mesh();
                    _mesh.name = s.name + " Instance";
                    _mesh.vertices = (Vector3[])s.vertices.Clone(); _mesh.uv = (Vector2[])s.uv.Clone();
                    _mesh.triangles = (int[])s.triangles.Clone();
                    _mesh.bounds = s.bounds;
                    _instanced = true;
                }
                return _mesh;
            }
            set { _mesh = value; _instanced = true; }
        }
    }

    public class Shader : Object
    {
        private static readonly Dictionary<string, Shader> _shaders = new Dictionary<string, Shader>();

        // Headless there are no compiled shaders: each name maps to one shared Shader object.
        public static Shader Find(string name)
        {
            Shader s;
            // Unity gives null for a shader name it cannot find, but here any name, even one no
            // shader has, yields a Shader object.
            if (!_shaders.TryGetValue(name, out s))
            {
                s = new Shader();
                s.name = name;
                _shaders[name] = s;
            }
            return s;
        }
    }

    public class Material : Object
    {
        private Dictionary<string, float> _floats = new Dictionary<string, float>();
        private Dictionary<string, Texture> _textures = new Dictionary<string, Texture>();

        public Shader shader;
        /// <summary>
        /// This colour is held apart from the named properties, whereas Unity's material.color
        /// reads and writes the shader's main colour property.
        /// </summary>
        public Color color = Color.white;
        public Vector2 mainTextureOffset = Vector2.zero;
        public Vector2 mainTextureScale = new Vector2(1f, 1f);

        public Material(Shader shader) { this.shader = shader; name = ""; }

        public Material(Material source)
        {
            name = source.name;
            shader = source.shader;
            color = source.color;
            mainTextureOffset = source.mainTextureOffset;
            mainTextureScale = source.mainTextureScale;
            _floats = new Dictionary<string, float>(source._floats);
            _textures = new Dictionary<string, Texture>(source._textures);
        }

        public Texture mainTexture { get { Texture t; return _textures.TryGetValue("_MainTex", out t) ? t : null; } set { _textures["_MainTex"] = value; } }

        public void SetFloat(string name, float value) { _floats[name] = value; }
        public void SetTexture(string name, Texture value) { _textures[name] = value; }
    }

    public enum TextureFormat
    {
        Alpha8 = 1, ARGB4444 = 2, RGB24 = 3, RGBA32 = 4, ARGB32 = 5
    }

    public enum TextureWrapMode
    {
        Repeat = 0, Clamp = 1
    }

    public class Texture : Object
    {
        protected int _width, _height;

        public int width { get { return _width; } }
        public int height { get { return _height; } }
        public TextureWrapMode wrapMode;
    }

    // Keeps a real Color32 pixel buffer. LoadImage takes any bytes and decodes nothing: the texture keeps
    // its size and pixels (no job reads a loaded picture's size).
    public class Texture2D : Texture
    {
        private Color32[] _pixels;
        private bool _readable = true;

        public TextureFormat format;

        // Resources' blank placeholder art is made through this one.
        private Texture2D() : this(0, 0, TextureFormat.RGBA32, false) { }

        /// <summary>
        /// The mipmap argument is ignored and no mip levels exist, where Unity allocates a mip
        /// chain when it is true.
        /// </summary>
        public Texture2D(int width, int height, TextureFormat format, bool mipmap)
        {
            this.format = format;
            Resize(width, height);
        }

        private void Resize(int w, int h)
        {
            _width = Math.Max(w, 0);
            _height = Math.Max(h, 0);
            _pixels = new Color32[_width * _height];
        }

        public void SetPixels32(Color32[] colors)
        {
            if (!_readable) throw new InvalidOperationException("Texture '" + name + "' is not readable.");
            if (colors.Length != _pixels.Length) throw new ArgumentException("SetPixels32: array size does not match the texture");
            Array.Copy(colors, _pixels, colors.Length);
        }

        public void Apply(bool updateMipmaps = true, bool makeNoLongerReadable = false)
        {
            // Unity's Apply uploads the pixels to the GPU; here updateMipmaps is ignored and only
            // the readable flag can change.
            if (makeNoLongerReadable) _readable = false;
        }

        public bool LoadImage(byte[] data) { return data != null; }

        // Shelf-packs the textures into this one (power-of-two size up to maximumAtlasSize, shrinking them
        // when they do not fit) and returns each one's rectangle in UV space; null if one is not readable.
        public Rect[] PackTextures(Texture2D[] textures, int padding, int maximumAtlasSize, bool makeNoLongerReadable)
        {
            foreach (Texture2D t in textures) if (!t._readable) return null;
            int n = textures.Length;
            int[] order = new int[n];
            for (int i = 0; i < n; i++) order[i] = i;
            Array.Sort(order, (a, b) => textures[b].height.CompareTo(textures[a].height));
            int[] px = new int[n], py = new int[n], pw = new int[n], ph = new int[n];
            float scale = 1f;
            int size = 1, used = 0;
            for (bool packed = false; !packed; )
            {
                for (int i = 0; i < n; i++)
                {
                    pw[i] = Math.Max(1, (int)(textures[i].width * scale));
                    ph[i] = Math.Max(1, (int)(textures[i].height * scale));
                }
                for (size = 1; size <= maximumAtlasSize && !packed; size *= 2)
                {
                    packed = Shelf(order, pw, ph, px, py, padding, Math.Min(size, maximumAtlasSize), out used);
                    if (packed) break;
                }
                if (!packed) scale *= 0.9f;
            }
            int aw = size, ah = 1;
            while (ah < used) ah *= 2;
            Resize(aw, ah);
            Rect[] rects = new Rect[n];
            for (int i = 0; i < n; i++)
            {
                Texture2D t = textures[i];
                for (int y = 0; y < ph[i]; y++)
                {
                    for (int x = 0; x < pw[i]; x++)
                    {
                        int sx = Math.Min(t.width - 1, x * t.width / pw[i]), sy = Math.Min(t.height - 1, y * t.height / ph[i]);
                        _pixels[(py[i] + y) * aw + px[i] + x] = t._pixels[sy * t.width + sx];
                    }
                }
                rects[i] = new Rect((float)px[i] / aw, (float)py[i] / ah, (float)pw[i] / aw, (float)ph[i] / ah);
            }
            Apply(false, makeNoLongerReadable);
            return rects;
        }

        private static bool Shelf(int[] order, int[] w, int[] h, int[] x, int[] y, int pad, int size, out int usedHeight)
        {
            int cx = 0, cy = 0, row = 0;
            usedHeight = 0;
            foreach (int i in order)
            {
                if (w[i] > size) return false;
                if (cx + w[i] > size) { cx = 0; cy += row + pad; row = 0; }
                if (cy + h[i] > size) return false;
                x[i] = cx; y[i] = cy;
                cx += w[i] + pad;
                row = Math.Max(row, h[i]);
                usedHeight = Math.Max(usedHeight, cy + h[i]);
            }
            return true;
        }
    }

    public class Sprite : Object
    {
        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; }
        public Vector2 pivot { get; private set; }
        public float pixelsPerUnit { get; private set; } = 100f;

        public Bounds bounds
        {
            get
            {
                Vector2 c = (rect.size * 0.5f - pivot) / pixelsPerUnit;
                return new Bounds(c, new Vector3(rect.width / pixelsPerUnit, rect.height / pixelsPerUnit, 0f));
            }
        }

        // pivot is normalised (0..1) as in Unity; stored in pixels.
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit = 100f)
        {
            Sprite s = new Sprite();
            s.texture = texture;
            s.rect = rect;
            s.pivot = new Vector2(pivot.x * rect.width, pivot.y * rect.height);
            s.pixelsPerUnit = pixelsPerUnit;
            return s;
        }
    }

    public class SpriteMask : Renderer
    {
        public Sprite sprite;
    }

    // Unity's view space: camera at its transform, looking along its forward (+z local). Viewport
    // (0,0)-(1,1) spans the camera's rect of the screen; z is the distance in front of the camera.
    public class Camera : Behaviour
    {
        public float depth;
        public bool orthographic;
        public float orthographicSize = 5f;
        public float fieldOfView = 60f;
        public Rect rect = new Rect(0f, 0f, 1f, 1f);

        public int pixelWidth { get { return (int)(Screen.width * rect.width); } }
        public int pixelHeight { get { return (int)(Screen.height * rect.height); } }
        public float aspect { get { return pixelHeight > 0 ? (float)pixelWidth / pixelHeight : 1f; } }

        private float HalfHeight(float z)
        {
            return orthographic ? orthographicSize : z * (float)Math.Tan(fieldOfView * Mathf.Deg2Rad * 0.5f);
        }

        public Vector3 ViewportToWorldPoint(Vector3 v)
        {
            float hh = HalfHeight(v.z), hw = hh * aspect;
            Vector3 local = new Vector3((v.x * 2f - 1f) * hw, (v.y * 2f - 1f) * hh, v.z);
            return transform.position + transform.rotation * local;
        }

        public Vector3 WorldToViewportPoint(Vector3 p)
        {
            Vector3 local = Quaternion.Inverse(transform.rotation) * (p - transform.position);
            float hh = HalfHeight(local.z), hw = hh * aspect;
            if (hh == 0f) return new Vector3(0.5f, 0.5f, local.z);
            return new Vector3(local.x / hw * 0.5f + 0.5f, local.y / hh * 0.5f + 0.5f, local.z);
        }

        public Vector3 ScreenToWorldPoint(Vector3 s)
        {
            return ViewportToWorldPoint(new Vector3((s.x - rect.x * Screen.width) / pixelWidth, (s.y - rect.y * Screen.height) / pixelHeight, s.z));
        }

        public Vector3 WorldToScreenPoint(Vector3 p)
        {
            Vector3 v = WorldToViewportPoint(p);
            return new Vector3(v.x * pixelWidth + rect.x * Screen.width, v.y * pixelHeight + rect.y * Screen.height, v.z);
        }
    }

    public class Light : Behaviour
    {
        public Color color = Color.white;
        public float intensity = 1f;
    }

    public struct LayerMask
    {
        // Unity's built-in layers plus the user layers the game's files name.
        private static readonly string[] _names =
        {
            "Default", "TransparentFX", "Ignore Raycast", "", "Water", "UI", "", "",
            "Symbols", "svUI", "Reels", "ReelsOverlay", "OffScreenSymbols", "Treasure"
        };

        public int value;

        public static implicit operator int(LayerMask m) { return m.value; }
        public static implicit operator LayerMask(int v) { LayerMask m; m.value = v; return m; }

        public static int NameToLayer(string layerName)
        {
            if (string.IsNullOrEmpty(layerName)) return -1;
            return Array.IndexOf(_names, layerName);
        }

        public static string LayerToName(int layer)
        {
            return layer >= 0 && layer < _names.Length ? _names[layer] : "";
        }
    }

    public static class Gizmos
    {
        public static Color color = Color.white;
        public static void DrawLine(Vector3 from, Vector3 to) { }
        public static void DrawWireSphere(Vector3 center, float radius) { }
    }
}
