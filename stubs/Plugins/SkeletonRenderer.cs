// Stand-in for Spine's SkeletonRenderer (the game uses it from the global namespace), headless: it
// keeps its mask settings and renders nothing.
using UnityEngine;

public class SkeletonRenderer : MonoBehaviour
{
	public bool useMaskMaterial;
	public bool runOnRenderMaskedObjectCallback;
}
