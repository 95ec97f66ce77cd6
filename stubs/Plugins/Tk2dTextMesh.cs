// Stand-in for 2D Toolkit's tk2dTextMesh, headless: keeps the text, colours and scale the game sets
// and reads; no font is loaded and no mesh is built.
using UnityEngine;

public class tk2dTextMesh : MonoBehaviour
{
	public string text { get; set; } = string.Empty;
	public Color color { get; set; } = Color.white;
	/// <summary>The gradient's second colour.</summary>
	public Color color2 { get; set; } = Color.white;
	public Vector3 scale { get; set; } = Vector3.one;

	/// <summary>Applies pending changes to the mesh; there is no mesh here.</summary>
	public void Commit()
	{
	}

	/// <summary>Fits the mesh to its box; there is no mesh here.</summary>
	public void Resize()
	{
	}

	/// <summary>
	/// Estimated local bounds of the string as drawn from the bottom-left: with no font, every
	/// character cell counts as one unit square, scaled by scale.
	/// </summary>
	public Bounds GetEstimatedMeshBoundsForString(string str)
	{
		string[] lines = (str ?? string.Empty).Split('\n');
		int longest = 0;
		foreach (string line in lines)
			longest = Mathf.Max(longest, line.Length);
		Vector3 size = new Vector3(longest * scale.x, lines.Length * scale.y, 0f);
		return new Bounds(size * 0.5f, size);
	}
}
