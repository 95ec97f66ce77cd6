using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;

/// <summary>
/// Extension methods for text: emptiness, bytes, safe dictionary reads, and the exact text forms
/// that message hashes are built from (AppendSpecial), which the server must build the same way.
/// </summary>
public static class StringExtensions
{
	public static bool IsNotEmpty(this string text)
	{
		return !string.IsNullOrEmpty(text);
	}

	/// <summary>
	/// Keeps printable ASCII only.
	/// </summary>
	public static string CleanFromNonAscii(string text)
	{
		if (text == null)
		{
			return string.Empty;
		}
		var sb = new StringBuilder(text.Length);
		foreach (char c in text)
		{
			if (c >= ' ' && c <= '~')
			{
				sb.Append(c);
			}
		}
		return sb.ToString();
	}

	public static byte[] GetBytes(this string text)
	{
		return Encoding.UTF8.GetBytes(text);
	}

	/// <summary>
	/// The value under the key when it is there and of the type, else the type's default.
	/// </summary>
	public static T SafeGet<T>(this Dictionary<string, object> dict, string key)
	{
		object value;
		if (dict != null && key != null && dict.TryGetValue(key, out value) && value is T)
		{
			return (T)value;
		}
		return default(T);
	}

	/// <summary>
	/// A date as UTC "yyyy-MM-ddTHH:mm:ssZ" (local times are converted; whole seconds, so a JSON
	/// round trip keeps the same text).
	/// </summary>
	public static StringBuilder AppendSpecial(this StringBuilder sb, DateTime date)
	{
		if (date.Kind == DateTimeKind.Local)
		{
			date = date.ToUniversalTime();
		}
		return sb.Append(date.ToString("yyyy'-'MM'-'dd'T'HH':'mm':'ss'Z'", CultureInfo.InvariantCulture));
	}

	/// <summary>
	/// Items joined with "|", a missing item as nothing, a missing list as nothing.
	/// </summary>
	public static StringBuilder AppendSpecial(this StringBuilder sb, string[] items)
	{
		if (items != null)
		{
			sb.Append(string.Join("|", items.Select(x => x ?? string.Empty)));
		}
		return sb;
	}

	/// <summary>
	/// "key=value" pairs in ordinal key order, joined with "|".
	/// </summary>
	public static StringBuilder AppendSpecial(this StringBuilder sb, Dictionary<string, string> values)
	{
		if (values != null)
		{
			sb.Append(string.Join("|", values.OrderBy(kv => kv.Key, StringComparer.Ordinal).Select(kv => kv.Key + "=" + kv.Value)));
		}
		return sb;
	}
}
