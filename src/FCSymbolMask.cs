using UnityEngine;

/// <summary>
/// A stencil mask: art drawn with it shows only where a mask of the same id was drawn. Ids are
/// bits (1..128): reel cells use the four bits of their reel pair (reels 0, 2, 4 bits 0-3; reels
/// 1, 3 bits 4-7), lobby cards one bit each. The id goes to the mask material's stencil reference.
/// </summary>
public class FCSymbolMask : MonoBehaviour
{
	/// <summary>
	/// The id matching every cell of the reel.
	/// </summary>
	public static int GetMaskIdForReel(int reelId)
	{
		return 15 << ((reelId % 2) * 4);
	}

	public void SetUniqueId(int uniqueId)
	{
		Renderer r = GetComponent<Renderer>();
		if (r != null)
		{
			r.material.SetFloat("_StencilRef", uniqueId);
		}
	}
}
