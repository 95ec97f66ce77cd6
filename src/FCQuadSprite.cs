using UnityEngine;

/// <summary>
/// A textured quad built in code (used for downloaded pictures): Create builds its mesh and
/// material, LoadTexture puts a texture on it at a given size, and SetMaterial lets a sprite packer
/// switch it to a shared sheet. The mesh, and the material when this sprite owns it, are destroyed
/// with the sprite.
/// </summary>
public class FCQuadSprite : MonoBehaviour
{
    public Transform _t;
    public GameObject _go;
    public Mesh _mesh;
    public Material _mat;
    public Texture2D _tex;
    public float _texWidth;
    public float _texHeight;

    private bool _ownsMaterial = true;

    protected virtual void Awake()
    {
        _t = transform;
        _go = gameObject;
    }

    /// <summary>
    /// Builds the quad (unit size, centred) and its own material; visible shows the renderer
    /// straight away, otherwise it stays hidden until a texture is loaded.
    /// </summary>
    public void Create(bool visible)
    {
        if (_t == null)
            Awake();

        if (_mesh == null)
        {
            _mesh = new Mesh();
            _mesh.vertices = new Vector3[]
            {
                new Vector3(-0.5f, 0.5f, 0f), new Vector3(-0.5f, -0.5f, 0f), new Vector3(0.5f, 0.5f, 0f), new Vector3(0.5f, -0.5f, 0f)
            };
            _mesh.uv = new Vector2[] { new Vector2(0f, 1f), new Vector2(0f, 0f), new Vector2(1f, 1f), new Vector2(1f, 0f) };
            _mesh.triangles = new int[] { 0, 2, 1, 2, 3, 1 };
            _mesh.RecalculateBounds();
        }

        MeshFilter filter = GetComponent<MeshFilter>();
        if (filter == null)
            filter = _go.AddComponent<MeshFilter>();
        filter.sharedMesh = _mesh;

        MeshRenderer meshRenderer = GetComponent<MeshRenderer>();
        if (meshRenderer == null)
            meshRenderer = _go.AddComponent<MeshRenderer>();
        if (_mat == null)
        {
            _mat = new Material(Shader.Find("Unlit/Transparent"));
            _ownsMaterial = true;
        }
        meshRenderer.sharedMaterial = _mat;
        meshRenderer.enabled = visible;
    }

    /// <summary>
    /// Shows tex on the quad, sized width x height.
    /// </summary>
    public void LoadTexture(Texture2D tex, float width, float height)
    {
        if (_mat == null)
            Create(false);

        _tex = tex;
        _texWidth = width;
        _texHeight = height;
        _mat.mainTexture = tex;

        Vector3 half = new Vector3(width * 0.5f, height * 0.5f, 0f);
        _mesh.vertices = new Vector3[]
        {
            new Vector3(-half.x, half.y, 0f), new Vector3(-half.x, -half.y, 0f), new Vector3(half.x, half.y, 0f), new Vector3(half.x, -half.y, 0f)
        };
        _mesh.RecalculateBounds();

        GetComponent<MeshRenderer>().enabled = true;
    }

    /// <summary>
    /// Switches to mat showing tex. destroyOldMaterial drops the material used so far (when this
    /// sprite owned it); ownsMaterial says whether this sprite destroys mat when it goes.
    /// </summary>
    public void SetMaterial(Material mat, Texture2D tex, bool destroyOldMaterial, bool ownsMaterial)
    {
        if (destroyOldMaterial && _ownsMaterial && _mat != null && _mat != mat)
            Destroy(_mat);

        _mat = mat;
        _tex = tex;
        _ownsMaterial = ownsMaterial;

        MeshRenderer meshRenderer = GetComponent<MeshRenderer>();
        if (meshRenderer != null)
            meshRenderer.sharedMaterial = mat;
    }

    protected virtual void OnDestroy()
    {
        if (_mesh != null)
            Destroy(_mesh);
        if (_ownsMaterial && _mat != null)
            Destroy(_mat);
    }
}
