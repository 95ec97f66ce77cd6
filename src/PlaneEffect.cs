/*
 * At Start, assigns the two generators' textures as the material's main texture and its _MaskTex.
 * Both textures are created in the generators' Awake, which runs before this.
 */
using UnityEngine;

public class PlaneEffect : MonoBehaviour
{
	public Mesh _mesh;
	public Vector3 _verts;
	public Material _mat;
	public PerlinTextureGenerator _p1;
	public PerlinTextureGenerator _p2;

	private void Start()
	{
		this._mat.mainTexture = this._p1._tex;
		this._mat.SetTexture("_MaskTex", this._p2._tex);
	}
}
