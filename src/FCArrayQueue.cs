/*
 * Fixed-capacity circular queue of class references backed by one array, a count, the oldest
 * item's slot and the next slot to write. Enqueue and Dequeue move their own index forward and
 * wrap it to zero at capacity. Reset sizes the array, and Restore rebuilds the indices by scanning
 * an existing array for non-null slots.
 */
using UnityEngine;

public class FCArrayQueue<T> where T : class
{
	int _maxSize;

	int _currentSize = 0;
	int _currentOldestIdx = 0;
	int _nextFreeIdx = 0;

	T[] _queue;

	public FCArrayQueue()
	{
	}

	public FCArrayQueue(int maxSize)
	{
		Reset (maxSize);
	}

	public T GetNewest()
	{
		if (_currentSize == 0)
		{
			return null;
		}

		// Adding _maxSize before subtracting one keeps the index non-negative; with capacity 4 and
		// _nextFreeIdx 0 the newest item is in slot 3.
		return _queue [(_nextFreeIdx + _maxSize - 1) % _maxSize];
	}

	public bool Enqueue(T obj)
	{
		// A full queue rejects the item instead of overwriting the oldest one.
		if (_currentSize >= _maxSize)
		{
			return false;
		}

		_currentSize++;
		_queue [_nextFreeIdx] = obj;

		_nextFreeIdx++;
		if (_nextFreeIdx >= _maxSize)
		{
			_nextFreeIdx = 0;
		}

		return true;
	}

	public T Dequeue()
	{
		var obj = _queue [_currentOldestIdx];

		_currentSize--;
		// Nulling the slot releases the reference and makes the slot count as empty for Restore.
		_queue [_currentOldestIdx] = null;

		_currentOldestIdx++;
		if (_currentOldestIdx >= _maxSize)
		{
			_currentOldestIdx = 0;
		}

		return obj;
	}

	public T Peek()
	{
		return _queue [_currentOldestIdx];
	}

	// dequeue twice, then return the second obj dequeued, then put the first obj back in the queue
	public T Dequeue2()
	{
		var obj1 = Dequeue ();

		// With A in slot 0 and B in slot 1, A is written into slot 1 and the oldest index moves
		// back to 1, so only B leaves the queue.
		var peekedIdx = _currentOldestIdx;

		var obj2 = Dequeue ();

		_queue [peekedIdx] = obj1;
		_currentSize++;
		_currentOldestIdx = peekedIdx;

		return obj2;
	}

	public T PeekN(int n)
	{
		// n is an offset from the oldest slot, and a single subtraction handles wrap: with
		// capacity 4, oldest 3 and n 2, the slot is 1.
		n = _currentOldestIdx + n;
		if (n >= _maxSize)
		{
			n -= _maxSize;
		}

		return _queue [n];
	}

	public int Count
	{
		get
		{
			return _currentSize;
		}
	}

	public T[] GetArray()
	{
		// Returns the backing array itself in slot order, not queue order.
		return _queue;
	}
	
	public string Serialize()
	{
		return JsonFx.Json.JsonWriter.Serialize(_queue);
	}

	public void Reset(int maxSize)
	{
		_maxSize = maxSize;
		_queue = new T[_maxSize];
		_currentSize = 0;
		_currentOldestIdx = 0;
		_nextFreeIdx = 0;
	}

	public void Restore(T[] newQueue)
	{
		if (newQueue != null)
		{
			_queue = newQueue;
			_maxSize = _queue.Length;
			_currentSize = 0;
			// -1 means no item has been seen yet; the scan sets the oldest slot to the first
			// non-null item and the next free slot to one past the last.
			_nextFreeIdx = -1;
			_currentOldestIdx = -1;

			for (int i = 0; i < _maxSize; ++i)
			{
				var item = _queue[i];
				if (item != null)
				{
					if (_currentOldestIdx == -1)
					{
						_currentOldestIdx = i;
					}

					_nextFreeIdx = i + 1;
					++_currentSize;
				}
			}

			if (_currentSize == 0)
			{
				_currentOldestIdx = 0;
				_nextFreeIdx = 0;
			}

			// If the last item is in the final slot, the next write wraps to slot 0.
			if (_nextFreeIdx >= _maxSize)
			{
				_nextFreeIdx = 0;
			}
		}
	}

	public override string ToString ()
	{
		return string.Format ("maxSize({0}) currentSize({1}) oldestIdx({2}) nextFreeIdx({3})", _maxSize, _currentSize, _currentOldestIdx, _nextFreeIdx);
	}
}
