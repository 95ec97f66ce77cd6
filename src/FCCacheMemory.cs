/*
 * Keeps up to maxSize keyed objects in a fixed array plus a key lookup, evicting the least
 * recently accessed ones in batches of purgeAmount. _cacheIdx is the next slot Add overwrites:
 * slots below it are protected, and slots from it upward are eviction candidates. When the index
 * passes the end, the array is sorted by most recent access first and the index rewinds to maxSize
 * - purgeAmount, so the next adds overwrite the oldest entries. Get moves a hit below the index to
 * protect it. The removal callback runs on each evicted or deleted object.
 */
using System.Collections.Generic;
using System;

public class FCCacheMemory<T> where T : class
{
    int _maxSize;
    int _purgeAmount;

    FCLRUCacheObject<T>[] _cache;
    Dictionary<string, FCLRUCacheObject<T>> _cacheDict;
    int _cacheIdx;

    Action<T> _objectRemovedCallback;

    public FCCacheMemory(int maxSize, int purgeAmount, System.Action<T> objectRemovedCallback = null)
    {
        if(purgeAmount <= 0)
        {
            throw new System.InvalidOperationException("purgeAmount must be greater than 0");
        }
        if(maxSize <= 0)
        {
            throw new System.InvalidOperationException("maxSize must be greater than 0");
        }

        _cache = new FCLRUCacheObject<T>[maxSize];
        _cacheDict = new Dictionary<string, FCLRUCacheObject<T>>(maxSize);
        _maxSize = maxSize;
        _purgeAmount = purgeAmount;
        _objectRemovedCallback = objectRemovedCallback;
    }

    void IncrementCacheIndex()
    {
        _cacheIdx++;
        if(_cacheIdx >= _maxSize)
        {
            // The sort puts nulls first, then orders by descending last access, so the oldest
            // entries land at the end. With 60 slots and a purge of 10, slots 50-59 become the
            // next to be overwritten, and each _idx is renumbered to match.
            Array.Sort(_cache, FCLRUCacheObject<T>.Sort);
            _cacheIdx = _maxSize - _purgeAmount;
            for(int i = 0; i < _maxSize; i++)
            {
                _cache[i]._idx = i;
            }
        }
    }

    public void Add(string key, T obj, string debug = null)
    {
        FCLRUCacheObject<T> curObj = _cache[_cacheIdx];
        if(curObj != null)
        {
            FCLRUCacheObject<T> mapped;
            // The key is dropped only if it still maps to this slot's entry, not to a newer object
            // stored under the same key.
            if(_cacheDict.TryGetValue(curObj._key, out mapped) && mapped == curObj)
                _cacheDict.Remove(curObj._key);
            if(_objectRemovedCallback != null)
                _objectRemovedCallback(curObj._obj);
        }

        FCLRUCacheObject<T> newObj = new FCLRUCacheObject<T>(key, obj, _cacheIdx);
        _cache[_cacheIdx] = newObj;
        newObj._idx = _cacheIdx;
        IncrementCacheIndex();

        // Dictionary.Add throws if the key is already mapped, so a key must not be added while it
        // is still cached.
        _cacheDict.Add(key, newObj);
    }

    public bool Access(string key)
    {
        return Get(key) != null;
    }

    public T Get(string key)
    {
        FCLRUCacheObject<T> obj = null;
        if(_cacheDict.TryGetValue(key, out obj))
        {
            obj.Access();

            // A hit above the index is swapped into the index slot, and the index then moves past
            // it. For example, with the index at 52 and a hit at 57, the two swap, leaving the hit
            // protected at 52 and the index at 53.
            if(obj._idx > _cacheIdx)
            {
                FCLRUCacheObject<T> swapObj = _cache[_cacheIdx];
                _cache[obj._idx] = swapObj;
                swapObj._idx = obj._idx;

                _cache[_cacheIdx] = obj;
                obj._idx = _cacheIdx;

                IncrementCacheIndex();
            }
            else if(obj._idx == _cacheIdx)
            {
                IncrementCacheIndex();
            }
            return obj._obj;
        }

        return null;
    }

    public void Delete(string key)
    {
        FCLRUCacheObject<T> obj = null;
        if(_cacheDict.TryGetValue(key, out obj))
        {
            _cacheDict.Remove(key);
            if(_objectRemovedCallback != null)
                _objectRemovedCallback(obj._obj);
        }
    }

    public event Action<string> _usageStarted;
    public event Action<string> _usageEnded;
    
    public void UsageStarted(string usingName)
    {
        if(_usageStarted != null)
            _usageStarted(usingName);
    }
    public void UsageEnded(string usingName)
    {
        if(_usageEnded != null)
            _usageEnded(usingName);
    }
}

public class FCLRUCacheObject<T> where T : class
{
    public string _key;
    public DateTime _lastAccess;
    public T _obj;
    public int _idx;

    public FCLRUCacheObject(string key, T obj, int idx)
    {
        _key = key;
        _obj = obj;
        _lastAccess = DateTime.UtcNow;
        _idx = idx;
    }

    public void Access()
    {
        _lastAccess = DateTime.UtcNow;
    }

    public static int Sort(FCLRUCacheObject<T> a, FCLRUCacheObject<T> b)
    {
        if (a == null && b == null)
            return 0;

        if (a == null && b != null)
            return -1;

        if (b == null && a != null)
            return 1;

        // Comparing b to a gives descending order, most recent access first.
        return b._lastAccess.CompareTo(a._lastAccess);
    }
}
