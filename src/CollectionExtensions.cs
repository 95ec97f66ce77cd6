using System;
using System.Collections.Generic;
using System.Text;

/// <summary>
/// Extension methods for lists and sequences that the game's files use in place of LINQ.
/// </summary>
public static class CollectionExtensions
{
	public static void Map<T>(this IEnumerable<T> items, Action<T> action)
	{
		foreach (T item in items)
		{
			action(item);
		}
	}

	public static List<TResult> Map<T, TResult>(this IEnumerable<T> items, Func<T, TResult> func)
	{
		var result = new List<TResult>();
		foreach (T item in items)
		{
			result.Add(func(item));
		}
		return result;
	}

	public static UnityEngine.Vector3 Map(this UnityEngine.Vector3 value, Func<UnityEngine.Vector3, UnityEngine.Vector3> func)
	{
		return func(value);
	}

	public static List<T> Filter<T>(this IEnumerable<T> items, Func<T, bool> keep)
	{
		var result = new List<T>();
		foreach (T item in items)
		{
			if (keep(item))
			{
				result.Add(item);
			}
		}
		return result;
	}

	/// <summary>
	/// The items, or an empty list when there are none.
	/// </summary>
	public static List<T> NullSafe<T>(this IEnumerable<T> items)
	{
		return items == null ? new List<T>() : new List<T>(items);
	}

	/// <summary>
	/// A new sequence with the item added at the end.
	/// </summary>
	public static IEnumerable<T> Add<T>(this IEnumerable<T> items, T item)
	{
		List<T> result = items.NullSafe();
		result.Add(item);
		return result;
	}

	public static int Count<T>(this IEnumerable<T> items)
	{
		var collection = items as ICollection<T>;
		if (collection != null)
		{
			return collection.Count;
		}
		int count = 0;
		foreach (T item in items)
		{
			count++;
		}
		return count;
	}

	public static bool IsAny<T>(this IEnumerable<T> items, Func<T, bool> match)
	{
		foreach (T item in items)
		{
			if (match(item))
			{
				return true;
			}
		}
		return false;
	}

	public static bool ContainsAll<T>(this IEnumerable<T> items, IEnumerable<T> wanted)
	{
		var have = new HashSet<T>(items);
		foreach (T item in wanted)
		{
			if (!have.Contains(item))
			{
				return false;
			}
		}
		return true;
	}

	/// <summary>
	/// The last count items, in order.
	/// </summary>
	public static List<T> TakeLast<T>(this List<T> items, int count)
	{
		count = Math.Max(0, Math.Min(count, items.Count));
		return items.GetRange(items.Count - count, count);
	}

	public static string ToFancyString<T>(this IEnumerable<T> items, string separator, string prefix, string suffix)
	{
		var sb = new StringBuilder();
		bool first = true;
		foreach (T item in items)
		{
			if (!first)
			{
				sb.Append(separator);
			}
			first = false;
			sb.Append(prefix).Append(item).Append(suffix);
		}
		return sb.ToString();
	}
}
