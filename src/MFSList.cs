/*
 * Pooled scrolling grid of selectable friends, four rows high, filled column by column. Pool items
 * are recycled one column at a time as the view scrolls. Every length, index and rebinding step
 * reads _datasList, so showing search results swaps the grid's whole source. The checked flag
 * lives on each MFSListUser and is copied onto a pool item whenever it is bound.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class MFSList : ScrollableAreaWithPool<MFSListItem, MFSListUser>
{
    /// <summary>
    /// Attached in OnItemCreated, so only items created after it is assigned will forward checkbox
    /// changes.
    /// </summary>
    public Action<MFSListItem> _onPoolItemCheckboxChanged;

    private bool _isSearchResultShown;

    //for search
    private List<MFSListUser> _searchResult = new List<MFSListUser>();

    /// <summary>
    /// Search results replace the full list while a search is shown, even when they are empty.
    /// </summary>
    private List<MFSListUser> _datasList
    {
        get
        {
            return _isSearchResultShown ? _searchResult : _items;
        }
    }

    protected override float CalculateContentLength()
    {
        // One step per column. For example, 10 items give CeilToInt(2.5) = 3 columns, so the
        // length is 3 * |delta|.
        float length = Mathf.Abs(_deltaBetweenItems) * Mathf.CeilToInt(_datasList.Count * 0.25f);
        return Mathf.Clamp(length, 0, float.MaxValue);
    }

    public override void Clear()
    {
        base.Clear();

        if (_pool.Count == 0)
            return;

        // Each pooled item is hidden with its checkbox set, matching the default that AddItem
        // gives new users.
        for (int i = 0; i < _poolSize; i++)
        {
            _pool[i]._isChecked = true;
            _pool[i]._go.SetActive(false);
        }
    }

    protected override void OnItemCreated(MFSListItem item)
    {
        if (_onPoolItemCheckboxChanged != null)
            item._onCheckboxChanged += _onPoolItemCheckboxChanged;
    }

    protected override Vector3 PositionAtIndex(int index)
    {
        // Column is index / 4 and row is index % 4, 76 units apart; index 6 lands at x = start.x +
        // delta, y = start.y - 152.
        float x = Mathf.RoundToInt((int)(index / 4)) * _deltaBetweenItems + _startingPosition.x;
        float y = _startingPosition.y - (index % 4) * 76;

        return new Vector3(x, y, 0);
    }

    public override MFSListItem AddItem(MFSListUser user)
    {
        user._isChecked = true;
        return base.AddItem(user);
    }

    public List<MFSListUser> GetCurrentItems()
    {
        // Returns a copy of the current source, so callers can change it without touching the
        // grid.
        List<MFSListUser> result = new List<MFSListUser>();

        List<MFSListUser> items = _datasList;
        for (int i = 0, j = _datasList.Count; i < j; i++)
        {
            result.Add(items[i]);
        }

        return result;
    }

    protected override void MoveFirstItemToEnd(int psi)
    {
        List<MFSListUser> items = _datasList;

        // psi counts columns, so it becomes an item offset; the four items leaving the pool's
        // front take the slots of the column just past the pool's end.
        psi *= 4;
        for (int i = 0; i < 4; i++)
        {
            var item = _pool[0];
            var index = _poolSize - 4 + i + psi;

            _pool.RemoveAt(0);
            _pool.Add(item);
            item._t.localPosition = PositionAtIndex(index);

            if (index >= items.Count)
            {
                item._go.SetActive(false);
            }
            else
            {
                item._data = items[index];
                item._isChecked = item._data._isChecked;
            }
        }
    }

    protected override void MoveLastItemToBegining(int psi)
    {
        List<MFSListUser> items = _datasList;

        psi *= 4;
        for (int i = 0; i < 4; i++)
        {
            var item = _pool[_poolSize - 1];
            // Inserting at the front in reverse makes psi 2 bind indices 8, 9, 10, 11 in pool
            // order; items is indexed without a range check, so that column must exist.
            var index = 3 - i;

            _pool.RemoveAt(_poolSize - 1);
            _pool.Insert(0, item);
            item._t.localPosition = PositionAtIndex(index + psi);
            item._data = items[index + psi];
            item._isChecked = item._data._isChecked;
            item._go.SetActive(true);
        }
    }

    protected override int _psi
    {
        get
        {
            var datasList = _isSearchResultShown ? _searchResult : _items;

            // Example: scroll 250 with delta 100 and 10 items gives floor(2.5) = 2, inside the
            // 0..3 clamp.
            int res = Mathf.FloorToInt(_scrollPosition / Mathf.Abs(_deltaBetweenItems));
            return Mathf.Clamp(res, 0, Mathf.CeilToInt(datasList.Count * 0.25f));
        }
    }

    protected override float _valueExtremum
    {
        get
        {
            var datasList = _isSearchResultShown ? _searchResult : _items;
            // Position of the last column; 10 items make 3 columns, so this is start.x + 2 *
            // delta.
            return _startingPosition.x + _deltaBetweenItems * (Mathf.CeilToInt(datasList.Count * 0.25f) - 1);
        }
    }

    protected override float ValueAtIndex(int index)
    {
        return _startingPosition.x + _deltaBetweenItems * index;
    }

    protected override int Index(int i, int psi, int count)
    {
        // With a pool of 12 (three columns) and count positive, psi 5 and i 0 give 5 - 0 + 3 - 1 =
        // 7.
        return psi - Math.Sign(count) * i + Mathf.RoundToInt(_poolSize * 0.25f) - (count > 0 ? 1 : 0);
    }

    void Reset()
    {
        // Rebinds the first pool items to the full list at their starting slots; extra pool items
        // keep their current active state.
        if (_isInitialized)
        {
            for (int i = 0, j = _items.Count; i < _poolSize && i < j; i++)
            {
                _pool[i]._go.SetActive(true);
                _pool[i]._data = _items[i];
                _pool[i]._t.localPosition = PositionAtIndex(i);
            }
        }
    }

    /// <summary>
    /// Takes the mini friends list and sets their _isChecked to certain value
    /// </summary>
    public void SetChecked(bool isChecked)
    {
        // Works on the full list even while search results are shown, then refreshes only the
        // first pool items, capped at the full list's count.
        List<MFSListUser> items = _items;

        for (int i = 0, j = items.Count; i < j; i++)
        {
            items[i]._isChecked = isChecked;
        }

        if (_isInitialized)
        {
            for (int i = 0, j = items.Count; i < _poolSize && i < j; i++)
            {
                _pool[i]._isChecked = isChecked;
            }
        }
    }

    public bool AreAllChecked()
    {
        List<MFSListUser> items = _datasList;
        for (int i = 0, j = items.Count; i < j; i++)
        {
            if (!items[i]._isChecked)
                return false;
        }
        return true;
    }

    public void Search(string searchText)
    {
        FC.Debug.Log(string.Format("MFSList.Search: start search with string <{0}>", searchText));

        if (string.IsNullOrEmpty(searchText))
        {
            FC.Debug.Log("MFSList.Search: searchText is empty, so I will cancel search");
            OnSearchCancell();
            return;
        }
        if (_items == null || _items.Count == 0 || _pool == null || _pool.Count == 0)
        {
            FC.Debug.Log("MFSList.Search: bailing out because we dont have any items to search through.");
            OnSearchCancell();
            return;
        }

        // Matching is a lowercase substring test on _name, so "an" finds any name containing it in
        // any case.
        searchText = searchText.ToLower();

        _searchResult = new List<MFSListUser>();

        for(int i = 0, j = _items.Count; i < j; i++)
        {
            if(_items[i]._name.ToLower().Contains(searchText))
            {
                _searchResult.Add(_items[i]);
            }
        }

        ShowSearchResult();
    }

    private void ShowSearchResult()
    {
        FC.Debug.Log(string.Format("MFSList.ShowSearchResult: searchResultsCnt({0}) poolCnt({1}) poolSize({2}) itemsCnt({3})",
            _searchResult.Count, _pool.Count, _poolSize, _items.Count));

        // Before initialization the results are stored but the flag stays false, so the grid keeps
        // showing the full list.
        if (!_isInitialized)
            return;

        _isSearchResultShown = true;

        ContentLength = CalculateContentLength();
        // Scroll returns to the start; all pool items are hidden, then up to the pool size are
        // shown for the results.
        Value = 0;

        for(int i = 0; i < _poolSize; i++)
        {
            _pool[i]._go.SetActive(false);
        }

        for (int i = 0, j = _searchResult.Count; i < j && i < _poolSize; i++)
        {
            _pool[i]._go.SetActive(true);
            _pool[i]._data = _searchResult[i];
            _pool[i]._t.localPosition = PositionAtIndex(i);
        }

        FC.Debug.Log("MFSList.ShowSearchResult: done!");
    }

    private void OnSearchCancell()
    {
        _isSearchResultShown = false;
        // With the flag cleared, _datasList falls back to _items before the length is recomputed.
        _searchResult.Clear();

        ContentLength = CalculateContentLength();
        Value = 0;

        Reset();
    }
}
