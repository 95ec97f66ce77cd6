using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A list that scrolls along x through any number of entries (_items) while showing them on a
/// fixed pool of _poolSize rows made from _itemPrefab under _scrollContent. Scrolling moves the
/// content; when the first visible step (_psi) changes, the rows that left one end are moved to
/// the other and given the entries that come into view. Subclasses lay entries out in steps of
/// _deltaBetweenItems from _startingPosition and may group several rows per step.
/// </summary>
public class ScrollableAreaWithPool<TItem, TData> : MonoBehaviour
    where TItem : ScrollableAreaPoolItem<TData>
    where TData : ScrollableAreaItem
{
    public TItem _itemPrefab;
    public Transform _scrollContent;
    public int _poolSize = 10;
    public float _deltaBetweenItems = 100f;
    public Vector3 _startingPosition;

    [HideInInspector]
    public List<TData> _items = new List<TData>();
    [HideInInspector]
    public List<TItem> _pool = new List<TItem>();
    [HideInInspector]
    public bool _isInitialized;
    /// <summary>How far the content is scrolled, in content units.</summary>
    [HideInInspector]
    public float _scrollPosition;

    private float _contentLength;
    private float _visibleAreaLength;
    private int _shownPsi;

    public float ContentLength
    {
        get { return _contentLength; }
        set
        {
            _contentLength = value;
            MoveContent(_scrollPosition);
        }
    }

    public float VisibleAreaLength
    {
        get { return _visibleAreaLength; }
        set
        {
            _visibleAreaLength = value;
            MoveContent(_scrollPosition);
        }
    }

    /// <summary>
    /// The scroll position as a share (0..1) of the content length. Setting it jumps there without
    /// recycling rows: the caller lays the rows out again for the new first step.
    /// </summary>
    public float Value
    {
        get { return _contentLength > 0f ? _scrollPosition / _contentLength : 0f; }
        set
        {
            MoveContent(value * _contentLength);
            _shownPsi = _psi;
        }
    }

    protected virtual void Awake()
    {
        if (_scrollContent == null)
            _scrollContent = transform;
        if (_itemPrefab == null)
            return;

        for (int i = 0; i < _poolSize; i++)
        {
            TItem item = Instantiate(_itemPrefab);
            item._t.SetParent(_scrollContent, false);
            item._t.localPosition = PositionAtIndex(i);
            item._go.SetActive(false);
            OnItemCreated(item);
            _pool.Add(item);
        }
        _isInitialized = true;
    }

    /// <summary>
    /// Removes every entry, hides the rows and scrolls back to the start.
    /// </summary>
    public virtual void Clear()
    {
        _items.Clear();
        _scrollPosition = 0f;
        _shownPsi = 0;
        for (int i = 0; i < _pool.Count; i++)
        {
            _pool[i]._t.localPosition = PositionAtIndex(i);
            _pool[i]._go.SetActive(false);
        }
        ContentLength = CalculateContentLength();
    }

    /// <summary>
    /// Appends an entry; while the list is at its start and a row is free, that row shows it and is
    /// returned (else null).
    /// </summary>
    public virtual TItem AddItem(TData data)
    {
        _items.Add(data);
        int index = _items.Count - 1;
        TItem item = null;
        if (_shownPsi == 0 && index < _pool.Count)
        {
            item = _pool[index];
            item._go.SetActive(true);
            item._t.localPosition = PositionAtIndex(index);
            item._data = data;
        }
        ContentLength = CalculateContentLength();
        return item;
    }

    protected virtual void OnItemCreated(TItem item)
    {
    }

    protected virtual Vector3 PositionAtIndex(int index)
    {
        return new Vector3(_startingPosition.x + _deltaBetweenItems * index, _startingPosition.y, _startingPosition.z);
    }

    protected virtual float CalculateContentLength()
    {
        return Mathf.Abs(_deltaBetweenItems) * _items.Count;
    }

    /// <summary>The content position of the entry at index.</summary>
    protected virtual float ValueAtIndex(int index)
    {
        return _startingPosition.x + _deltaBetweenItems * index;
    }

    /// <summary>The content position of the last entry.</summary>
    protected virtual float _valueExtremum
    {
        get { return ValueAtIndex(_items.Count - 1); }
    }

    /// <summary>The first visible step.</summary>
    protected virtual int _psi
    {
        get
        {
            int res = Mathf.FloorToInt(_scrollPosition / Mathf.Abs(_deltaBetweenItems));
            return Mathf.Clamp(res, 0, _items.Count);
        }
    }

    /// <summary>
    /// The entry index the i-th moved row takes when the list scrolled count steps to first step psi.
    /// </summary>
    protected virtual int Index(int i, int psi, int count)
    {
        return count > 0 ? psi + _pool.Count - 1 - i : psi + i;
    }

    /// <summary>
    /// The list scrolled forward to first step psi: the first row goes to the end and shows the
    /// entry that came into view there (or hides past the last entry).
    /// </summary>
    protected virtual void MoveFirstItemToEnd(int psi)
    {
        TItem item = _pool[0];
        int index = Index(0, psi, 1);
        _pool.RemoveAt(0);
        _pool.Add(item);
        item._t.localPosition = PositionAtIndex(index);
        if (index >= _items.Count)
        {
            item._go.SetActive(false);
        }
        else
        {
            item._go.SetActive(true);
            item._data = _items[index];
        }
    }

    /// <summary>
    /// The list scrolled back to first step psi: the last row goes to the front and shows that
    /// step's entry.
    /// </summary>
    protected virtual void MoveLastItemToBegining(int psi)
    {
        int last = _pool.Count - 1;
        TItem item = _pool[last];
        int index = Index(0, psi, -1);
        _pool.RemoveAt(last);
        _pool.Insert(0, item);
        item._t.localPosition = PositionAtIndex(index);
        item._go.SetActive(true);
        item._data = _items[index];
    }

    /// <summary>
    /// Runs after every scroll: recycles rows until they cover the visible steps.
    /// </summary>
    protected virtual void OnScrollMethod()
    {
        if (!_isInitialized || _pool.Count == 0)
            return;
        int psi = _psi;
        while (_shownPsi < psi)
        {
            _shownPsi++;
            MoveFirstItemToEnd(_shownPsi);
        }
        while (_shownPsi > psi)
        {
            _shownPsi--;
            MoveLastItemToBegining(_shownPsi);
        }
    }

    /// <summary>
    /// Scrolls to destination (content units) over time seconds, then calls onDone.
    /// </summary>
    public void ScrollTo(float destination, float time, Action onDone)
    {
        StopAllCoroutines();
        StartCoroutine(ScrollToCor(destination, time, onDone));
    }

    IEnumerator ScrollToCor(float destination, float time, Action onDone)
    {
        float start = _scrollPosition;
        float elapsed = 0f;
        while (elapsed < time)
        {
            SetScroll(Mathf.Lerp(start, destination, elapsed / time));
            yield return null;
            elapsed += Time.deltaTime;
        }
        SetScroll(destination);
        if (onDone != null)
            onDone();
    }

    void SetScroll(float position)
    {
        MoveContent(position);
        OnScrollMethod();
    }

    void MoveContent(float position)
    {
        _scrollPosition = Mathf.Clamp(position, 0f, Mathf.Max(0f, _contentLength - _visibleAreaLength));
        if (_scrollContent != null && _scrollContent != transform)
        {
            Vector3 p = _scrollContent.localPosition;
            _scrollContent.localPosition = new Vector3(-_scrollPosition, p.y, p.z);
        }
    }
}
