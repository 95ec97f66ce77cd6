// Stand-in for the 2D Toolkit (tk2d) sprite classes, headless: sprites keep the collection, sprite id,
// colour and scale the game sets and reads, and draw nothing.
using UnityEngine;

/// <summary>One sprite of a collection: its name and its untransformed size.</summary>
public class tk2dSpriteDefinition
{
	public string name;
	public Vector3 size;
}

/// <summary>A sprite collection: the definitions, looked up by index (sprite id) or by name.</summary>
public class tk2dSpriteCollectionData : MonoBehaviour
{
	public tk2dSpriteDefinition[] spriteDefinitions = new tk2dSpriteDefinition[0];

	/// <summary>The index of the definition with this name, or -1 when the collection has none.</summary>
	public int GetSpriteIdByName(string name)
	{
		for (int i = 0; i < spriteDefinitions.Length; i++)
		{
			if (spriteDefinitions[i] != null && spriteDefinitions[i].name == name)
				return i;
		}
		return -1;
	}
}

public class tk2dBaseSprite : MonoBehaviour
{
	public tk2dSpriteCollectionData Collection;
	public int spriteId;
	public Color color { get; set; } = Color.white;
	public Vector3 scale { get; set; } = Vector3.one;
	public int SortingOrder { get; set; }
	public bool SetUv2 { get; set; }

	public void SetSprite(tk2dSpriteCollectionData collection, int id)
	{
		Collection = collection;
		spriteId = id;
	}

	/// <summary>Shows the sprite of that name from the current collection; an unknown name changes nothing.</summary>
	public void SetSprite(string name)
	{
		int id = Collection.GetSpriteIdByName(name);
		if (id >= 0)
			spriteId = id;
	}

	/// <summary>The definition shown, or null when there is no collection or the id is out of range.</summary>
	public tk2dSpriteDefinition GetCurrentSpriteDef()
	{
		if (Collection == null || spriteId < 0 || spriteId >= Collection.spriteDefinitions.Length)
			return null;
		return Collection.spriteDefinitions[spriteId];
	}

	/// <summary>Local bounds: the definition's size times scale, centred on the origin (empty without a definition).</summary>
	public Bounds GetBounds()
	{
		tk2dSpriteDefinition def = GetCurrentSpriteDef();
		return new Bounds(Vector3.zero, def == null ? Vector3.zero : Vector3.Scale(def.size, scale));
	}
}

public class tk2dSprite : tk2dBaseSprite
{
}

public class tk2dSlicedSprite : tk2dBaseSprite
{
}

public class tk2dTiledSprite : tk2dBaseSprite
{
}

/// <summary>A library of animation clips.</summary>
public class tk2dSpriteAnimation : MonoBehaviour
{
}

/// <summary>Plays clips of its library: keeps which clip plays and whether it is playing.</summary>
public class tk2dSpriteAnimator : MonoBehaviour
{
	public tk2dSpriteAnimation Library;
	public string clipName;
	public bool IsPlaying { get; private set; }

	public void Play()
	{
		IsPlaying = true;
	}

	public void Play(string name)
	{
		clipName = name;
		IsPlaying = true;
	}

	public void Stop()
	{
		IsPlaying = false;
	}

	public void StopAndResetFrame()
	{
		IsPlaying = false;
	}
}

/// <summary>An asset-bundle entry that points at the real asset.</summary>
public class tk2dResource : ScriptableObject
{
	public Object objectReference;
}

public static class tk2dSystem
{
	/// <summary>The asset platform name, e.g. "1x" or "2x".</summary>
	public static string CurrentPlatform { get; set; } = "1x";
}

namespace tk2dRuntime.TileMap
{
	// Imported by SlotMachine, nothing of it is used; a type keeps the namespace visible.
	internal static class NamespaceMarker
	{
	}
}
