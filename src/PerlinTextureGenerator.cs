/*
 * Fills a square greyscale texture with Perlin noise. Awake allocates a texture 256 × Brain's
 * scale factor on each side, plus a matching colour buffer. GenerateTexture must run after Awake:
 * it computes every pixel into that buffer and uploads it in one call.
 */
using UnityEngine;

public class PerlinTextureGenerator : MonoBehaviour
{
	public Texture2D _tex;
	[HideInInspector]
	public Color32[] _colors;
	public Vector2 _noiseOffset;
	public float _noiseScale = 10f;

	private void Awake()
	{
		this._tex = new Texture2D(Brain.instance._scaleFactor * 256, Brain.instance._scaleFactor * 256, TextureFormat.ARGB32, false);
		this._tex.hideFlags = (HideFlags.HideAndDontSave | HideFlags.NotEditable);
		this._colors = new Color32[this._tex.width * this._tex.height];
	}

	public void GenerateTexture()
	{
		for (int i = 0; i < this._tex.width; i++)
		{
			for (int j = 0; j < this._tex.height; j++)
			{
				// Example: width 256, scale 10, offset 0 and i = 128 give a sample coordinate of
				// 5.0. The offset pans the noise, and the scale sets how many noise cells span the
				// texture.
				float num = (this._noiseOffset.x + (float)i) / (float)this._tex.width * this._noiseScale;
				float num2 = (this._noiseOffset.y + (float)j) / (float)this._tex.height * this._noiseScale;
				float num3 = Mathf.PerlinNoise(num, num2);
				byte b = (byte)(num3 * 255f);
				// The noise value, scaled to 0–255, goes into all four channels, alpha included.
				// The row-major index j*width+i matches the order SetPixels32 expects.
				this._colors[j * this._tex.width + i] = new Color32(b, b, b, b);
			}
		}
		this._tex.SetPixels32(this._colors);
		this._tex.Apply(false, false);
	}
}
