/*
 * Empty marker component, listed in the component menu under utilities.
 */
using UnityEngine;

[AddComponentMenu("tgLib/Utils/Sorting Layer Exposed")]
public class SortingLayerExposed : MonoBehaviour {
}
