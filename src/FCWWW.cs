using System.Collections;
using UnityEngine;

/// <summary>
/// One web request run as a coroutine with two time limits: the request fails with "timeout" when
/// nothing has arrived after connectTimeout seconds, or when it is not finished after
/// totalTimeout seconds. A form or raw bytes make it a POST, neither a GET.
/// </summary>
public class FCWWW
{
	public const string TIMEOUT_ERROR = "timeout";

	/// <summary>
	/// Filled in when the request ends: the request itself, and its error (null when it worked).
	/// </summary>
	public class FCWWWResult
	{
		public WWW www;
		public string error;
	}

	public IEnumerator Post(FCWWWResult result, string url, WWWForm form, byte[] bytes, float connectTimeout, float totalTimeout)
	{
		WWW www;
		if (form != null)
		{
			www = new WWW(url, form);
		}
		else if (bytes != null)
		{
			www = new WWW(url, bytes);
		}
		else
		{
			www = new WWW(url);
		}
		result.www = www;
		result.error = null;

		float start = Time.realtimeSinceStartup;
		while (!www.isDone)
		{
			float elapsed = Time.realtimeSinceStartup - start;
			bool nothingYet = www.progress <= 0f && www.uploadProgress <= 0f;
			if (elapsed >= totalTimeout || (nothingYet && elapsed >= connectTimeout))
			{
				result.error = TIMEOUT_ERROR;
				yield break;
			}
			yield return null;
		}
		result.error = string.IsNullOrEmpty(www.error) ? null : www.error;
	}
}
