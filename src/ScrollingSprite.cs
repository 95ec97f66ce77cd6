using UnityEngine;

/// <summary>
/// A reel's scrolling background: the theme's reel sprite tiled vertically, moved with the
/// symbols while the reel spins and wrapped so it never runs out.
/// </summary>
public class ScrollingSprite : MonoBehaviour
{
	private const int NUM_TILES = 3;

	private Sprite _skin;
	private Transform[] _tiles;
	private float _offset;

	public void ApplySkin(Sprite skin)
	{
		_skin = skin;
	}

	/// <summary>
	/// Builds the tiles of the current skin (again), stacked from the reel's centre.
	/// </summary>
	public void Create()
	{
		if (_tiles != null)
		{
			foreach (Transform tile in _tiles)
			{
				Destroy(tile.gameObject);
			}
		}
		_tiles = new Transform[NUM_TILES];
		for (int i = 0; i < NUM_TILES; i++)
		{
			GameObject go = new GameObject("reel_bg_" + i);
			go.layer = gameObject.layer;
			go.AddComponent<SpriteRenderer>().sprite = _skin;
			_tiles[i] = go.transform;
			_tiles[i].SetParent(transform, false);
		}
		_offset = 0f;
		ScrollBg(0f);
	}

	/// <summary>
	/// Moves the background by distance (negative: down), wrapping by one tile height.
	/// </summary>
	public void ScrollBg(float distance)
	{
		if (_tiles == null || _skin == null)
		{
			return;
		}
		float height = _skin.bounds.size.y;
		if (height <= 0f)
		{
			return;
		}
		_offset = (_offset + distance) % height;
		if (_offset < 0f)
		{
			_offset += height;
		}
		for (int i = 0; i < NUM_TILES; i++)
		{
			_tiles[i].localPosition = new Vector3(0f, _offset + (i - 1) * height, 0f);
		}
	}

	public void Show()
	{
		gameObject.SetActive(true);
	}

	public void Hide()
	{
		gameObject.SetActive(false);
	}
}
