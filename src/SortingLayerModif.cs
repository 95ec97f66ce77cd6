/*
 * Copies the chosen sorting layer and order to this object's renderer once at start, also in the
 * editor.
 */
using UnityEngine;

[ExecuteInEditMode]
public class SortingLayerModif : MonoBehaviour {
  public int sortingOrder = 0;
  public string sortingLayerName = "Default";

  void Start() {
    var renderer = GetComponent<Renderer>();
    if (renderer != null) {
      renderer.sortingLayerName = sortingLayerName;
      renderer.sortingOrder = sortingOrder;
    }
  }
}
