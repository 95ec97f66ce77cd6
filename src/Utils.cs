using UnityEngine;

/// <summary>
/// Scene helpers shared by the views.
/// </summary>
public static class Utils
{
	/// <summary>
	/// A copy of the prefab placed under the parent, keeping the prefab's local position, rotation
	/// and scale.
	/// </summary>
	public static T InstantiateAsChild<T>(this T prefab, Transform parent) where T : Component
	{
		T instance = Object.Instantiate(prefab);
		Transform t = instance.transform;
		Transform p = prefab.transform;
		t.SetParent(parent, false);
		t.localPosition = p.localPosition;
		t.localRotation = p.localRotation;
		t.localScale = p.localScale;
		return instance;
	}

	/// <summary>
	/// Makes the target show what the source shows: same sprite and colour, and the same scale
	/// when copyScale is set.
	/// </summary>
	public static void CopyStyleSprite(tk2dSprite source, tk2dSprite target, bool copyScale)
	{
		if (source == null || target == null)
		{
			return;
		}
		target.SetSprite(source.Collection, source.spriteId);
		target.color = source.color;
		if (copyScale)
		{
			target.scale = source.scale;
		}
	}
}
