using UnityEngine;

/// <summary>
/// Helpers for building the lobby's UI hierarchy.
/// </summary>
public static class UITools
{
    /// <summary>
    /// Instantiates prefab under parent, keeping the prefab's local placement and taking the
    /// parent's layer.
    /// </summary>
    public static GameObject AddChild(Transform parent, GameObject prefab)
    {
        GameObject go = prefab.transform.InstantiateAsChild(parent).gameObject;
        go.layer = parent.gameObject.layer;
        return go;
    }

    /// <summary>
    /// The first T on go or on one of its parents, or null.
    /// </summary>
    public static T FindInParents<T>(GameObject go) where T : Component
    {
        if (go == null)
            return null;
        for (Transform t = go.transform; t != null; t = t.parent)
        {
            T comp = t.GetComponent<T>();
            if (comp != null)
                return comp;
        }
        return null;
    }
}
