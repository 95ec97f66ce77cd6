// Stand-in for TextMesh Pro (TMPro): TextMeshPro (in the scene) and TextMeshProUGUI (on a canvas),
// headless: they keep the text, colour and font size the game sets and reads, and draw nothing.
using UnityEngine;

namespace TMPro
{
	public class TMP_Text : MonoBehaviour
	{
		public string text { get; set; } = string.Empty;
		public Color color { get; set; } = Color.white;
		public float fontSize { get; set; } = 36f;

		/// <summary>Rebuilds the text mesh now; there is no mesh here.</summary>
		public void ForceMeshUpdate()
		{
		}
	}

	public class TextMeshPro : TMP_Text
	{
	}

	public class TextMeshProUGUI : TMP_Text
	{
	}
}
