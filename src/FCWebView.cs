/*
 * Keeps the latest instance in a static field and opens URLs in an Android web view.
 */
using UnityEngine;

public class FCWebView : ScriptableObject
{
	public static FCWebView instance;

	void Awake()
	{
		instance = this;
	}

	public void ShowWebView(string url)
	{
		EtceteraAndroid.showWebView (url);
	}
}
