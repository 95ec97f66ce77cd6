// Stand-in for 2D Toolkit's tk2dCamera and tk2dCameraAnchor, headless: the camera reports the
// screen extents from the engine's Screen size and its zoom; anchors keep the camera they follow.
using UnityEngine;

public class tk2dCamera : MonoBehaviour
{
	public float ZoomFactor = 1f;

	/// <summary>The Unity camera on the same object.</summary>
	public Camera ScreenCamera { get { return GetComponent<Camera>(); } }

	/// <summary>The visible area in world units, centred on the camera: the screen in pixels divided by the zoom.</summary>
	public Rect ScreenExtents
	{
		get
		{
			float w = Screen.width / ZoomFactor;
			float h = Screen.height / ZoomFactor;
			return new Rect(-w / 2f, -h / 2f, w, h);
		}
	}
}

public class tk2dCameraAnchor : MonoBehaviour
{
	public Camera AnchorCamera;
}
