using UnityEngine;

/// <summary>
/// The mask over a reel's window, a unit quad (with its collider): it clips the symbols to the
/// window and, with its tk2dButton, takes the taps and drags on the reel. CreateMask sizes it to
/// the window.
/// </summary>
public class ReelMask : MonoBehaviour
{
	public void CreateMask(float width, float height)
	{
		transform.localScale = new Vector3(width, height, 1f);
	}
}
