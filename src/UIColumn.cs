using UnityEngine;

/// <summary>
/// A column of lobby tiles on a page (its children). It holds up to _maxItems tiles; a tall tile
/// (named "...-Tall" by UIPage) fills it alone.
/// </summary>
public class UIColumn : MonoBehaviour
{
    public int _maxItems = 2;

    private Transform _transform;

    public Transform _cachedTransform
    {
        get
        {
            if (_transform == null)
                _transform = transform;
            return _transform;
        }
    }

    public int _childs
    {
        get { return _cachedTransform.childCount; }
    }

    public bool _isFull
    {
        get
        {
            int count = _childs;
            if (count >= _maxItems)
                return true;
            for (int i = 0; i < count; i++)
            {
                if (_cachedTransform.GetChild(i).name.EndsWith("-Tall"))
                    return true;
            }
            return false;
        }
    }

    /// <summary>
    /// Shares the column's height among the tiles it holds.
    /// </summary>
    public void Resize()
    {
        Resize(_childs);
    }

    /// <summary>
    /// Shares the column's height among its first count tiles.
    /// </summary>
    public void Resize(int count)
    {
        RectTransform column = _cachedTransform as RectTransform;
        if (column == null || count <= 0)
            return;

        float height = column.sizeDelta.y / count;
        for (int i = 0; i < count && i < _childs; i++)
        {
            RectTransform tile = _cachedTransform.GetChild(i) as RectTransform;
            if (tile != null)
                tile.sizeDelta = new Vector2(tile.sizeDelta.x, height);
        }
    }
}
