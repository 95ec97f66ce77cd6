/*
 * Collects quad sprites, packs their textures into one shared texture, and points each packed
 * sprite at it with its own UV rectangle. In count mode a sheet is built when the sprite limit is
 * reached. In size mode, summed texture widths or heights are checked against a threshold, and
 * crossing it builds a sheet from the earlier sprites. The finalizer posts texture release back to
 * the thread that created the packer.
 */
using System;
using System.Threading;
using UnityEngine;
using System.Collections.Generic;

public class FCQuadSpritePacker
{
	public float _rows = 1;
	public float _cols = 1;

	public float _maxHeight;
	public float _maxWidth;

	public float _curHeight;
	public float _curWidth;

	public bool _variableWidth;
	public bool _variableHeight;

	public int _maxSprites;

	List<FCQuadSprite> _sprites = new List<FCQuadSprite>();
	Texture2D _packedTex;
	/// <summary>
	/// The field initializer runs during construction, so this holds the creating thread's context,
	/// or null if that thread has none.
	/// </summary>
	SynchronizationContext _mainContext = SynchronizationContext.Current;

	public FCQuadSpritePacker (float cols, float rows, bool variableWidth, bool variableHeight, float maxWidth = 0, float maxHeight = 0)
	{
		// A zero limit defaults to 1024 scaled by the global normalize factor.
		if (maxWidth == 0)
		{
			maxWidth = Brain.instance._normalizeFactor * 1024;
		}

		if (maxHeight == 0)
		{
			maxHeight = Brain.instance._normalizeFactor * 1024;
		}

		_maxWidth = maxWidth;
		_maxHeight = maxHeight;

		_cols = cols;
		_rows = rows;
		_variableWidth = variableWidth;
		_variableHeight = variableHeight;
	}

	public FCQuadSpritePacker (int maxSprites)
	{
		_maxSprites = maxSprites;
	}

	/// <summary>
	/// Runs on the finalizer thread, where calls to Unity objects may not be allowed, so the
	/// release is posted to the context of the thread that made the packer.
	/// </summary>
	~FCQuadSpritePacker()
	{
		if (_mainContext != null)
		{
			_mainContext.Post (state => ReleaseTextures (), null);
		}
	}

	void ReleaseTextures()
	{
		DestroyOriginalTextures ();

		if (_packedTex != null)
		{
			UnityEngine.Object.Destroy (_packedTex);
			_packedTex = null;
		}
	}

	public void AddSprite(FCQuadSprite sprite, bool forceBuild = false)
	{
		bool createdSheet = false;

		// The sprite is added first, so the sheet built at the limit includes it.
		if (_maxSprites > 0)
		{
			_sprites.Add (sprite);
			if (_sprites.Count >= _maxSprites)
			{
				BuildSheet (true);
				createdSheet = true;
				_sprites.Clear ();
			}
		}
		else
		{
			_curWidth += sprite._texWidth;
			_curHeight += sprite._texHeight;

			// Height is checked only when the width test fails. Each threshold is the max size
			// multiplied by the other axis count.
			if (_variableWidth && _curWidth >= (_maxWidth * _rows))
			{
				createdSheet = true;
			}
			else if (_variableHeight && _curHeight >= (_maxHeight * _cols))
			{
				createdSheet = true;
			}

			// Example: max width 1024, one row, widths 600 then 500. The sum reaches 1100, a sheet
			// is built from the first sprite alone, and the sum restarts at 500.
			if (createdSheet)
			{
				BuildSheet(true);
				_sprites.Clear ();
				_curWidth = sprite._texWidth;
				_curHeight = sprite._texHeight;
			}

			_sprites.Add (sprite);
		}

		// Builds a non-final sheet unless this call already built one.
		if (forceBuild && createdSheet == false)
		{
			BuildSheet (false);
		}
	}

	/// <summary>
	/// Destroys the original texture of each sprite still in the list.
	/// </summary>
	void DestroyOriginalTextures()
	{
		if (_sprites != null)
		{
			for (int i = 0; i < _sprites.Count; ++i)
			{
				if (_sprites[i]._tex != null)
				{
					UnityEngine.Object.Destroy (_sprites[i]._tex);
				}
			}
		}
	}

	public void BuildSheet(bool final = false)
	{
		if (_sprites.Count <= 0)
		{
			ZENLANIX.Debug.Log ("FCQuadSpritePacker: trying to build sheet but we only have " + _sprites.Count + " sprites.");
			return;
		}

		var textures = new Texture2D[_sprites.Count];
		for (int i = 0; i < _sprites.Count; ++i)
		{
			textures[i] = _sprites[i]._tex;
		}

		// Each side is 512 times the scale factor, and the format comes from the first sprite's
		// texture. This side length is also passed as the packing limit.
		_packedTex = new Texture2D(512 * Brain.instance._scaleFactor, 512 * Brain.instance._scaleFactor, textures[0].format, false);
		// Uses zero padding. The rects are fractions of the packed texture, and a final build
		// makes the texture unreadable.
		var rects = _packedTex.PackTextures (textures, 0, 512 * Brain.instance._scaleFactor, final);
		// A texture with HideAndDontSave is not unloaded automatically, so ReleaseTextures
		// destroys it.
		_packedTex.hideFlags = HideFlags.HideAndDontSave;

		if (rects == null)
		{
			ZENLANIX.Debug.Log ("texture packing failed");
		}
		else
		{
			// Every sprite shares the first sprite's material with its main texture replaced; the
			// first sprite's SetMaterial call uses different flags from the rest.
			var meshTex = _sprites[0]._mat;
			meshTex.mainTexture = _packedTex;

			_sprites[0].SetMaterial (meshTex, _packedTex, false, true);
			for (int i = 0; i < _sprites.Count; ++i)
			{
				if (i != 0)
				{
					_sprites[i].SetMaterial (meshTex, _packedTex, true, false);
				}

				// Builds the four UVs from the sprite's packed rect in the order (xMin,yMax),
				// (xMin,yMin), (xMax,yMax), (xMax,yMin).
				_sprites[i]._mesh.uv = new Vector2[] 
				{ 
					new Vector2(rects[i].xMin, rects[i].yMax), new Vector2(rects[i].xMin, rects[i].yMin), new Vector2(rects[i].xMax, rects[i].yMax), new Vector2(rects[i].xMax, rects[i].yMin)
				};
			}
		}

		ZENLANIX.Debug.Log ("build spritesheet: " + _sprites.Count + ", new size = " + _packedTex.width.ToString() + " x " + _packedTex.height.ToString());
	}
}
