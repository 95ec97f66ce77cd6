/*
 * Loads prefabs from asset bundle files in streaming assets through a single MonoBehaviour, which
 * runs one coroutine per request. Each bundle file is opened once and cached by bundle name. The
 * asset inside is then loaded asynchronously and handed to the caller's callback, optionally after
 * it is instantiated. Request objects are returned immediately and carry the Unity async
 * operation, so callers can poll it.
 */
using System;
using System.Collections;
using FC;
using UnityEngine;

public class AsynchronousBundleLoadingManager : MonoBehaviour
{
	private static AsynchronousBundleLoadingManager __instance;
	
	/// <summary>
	/// Built once when the type is first used. The getter below appends the "android/" subfolder
	/// that the bundles are stored under, and load requests go through it.
	/// </summary>
	private static readonly string ASYNCHRONOUS_ASSET_BUNDLE_DIRECTORY_PATH = Application.streamingAssetsPath + "/-assetBundledPrefabs/";

	public static AsynchronousBundleLoadingManager _instance { get { return __instance; } }

	public static void ManageSingleton()
	{
		if (__instance == null)
		{
			GameObject managingGameObj = new GameObject("_AsynchronousLoadingManager");
			// AddComponent runs Awake at once, and Awake already registers the instance and
			// creates the bundle cache.
			__instance = managingGameObj.AddComponent<AsynchronousBundleLoadingManager>();
		}
	}

	public static string GetAsynchronousAssetBundleDirectoryPath()
	{
		return ASYNCHRONOUS_ASSET_BUNDLE_DIRECTORY_PATH + "android/";
	}

	void Awake()
	{
		if (__instance == null)
		{
			__instance = this;
			// Only the instance that wins the singleton check gets the cache, and duplicates are
			// destroyed.
			_loadedBundles = new System.Collections.Generic.Dictionary<string, AssetBundle>();
		}

		else if (__instance != this)
		{
			Destroy(gameObject);
		}
	}

	public ComponentBundleLoadingRequest<T> RequestComponentLoad<T>(string assetBundleName, string assetName, bool instantiateOnCompletion = false, Action<T> callback = null)
	{
		ComponentBundleLoadingRequest<T> request = new ComponentBundleLoadingRequest<T>(GetAsynchronousAssetBundleDirectoryPath() + assetBundleName, assetName, instantiateOnCompletion, callback);
		request._bundleName = assetBundleName;
		// StartCoroutine runs the iterator up to its first yield before it returns, so
		// _assetBundleRequest is already set on the returned request.
		StartCoroutine(LoadingCoroutine(request));

		return request;
	}

	IEnumerator LoadingCoroutine<T>(ComponentBundleLoadingRequest<T> request)
	{
		AssetBundle bundle = null;

		// The key is the bundle name alone, so a later request for the same name reuses whichever
		// file was opened first, whatever its path.
		if ( !_loadedBundles.TryGetValue(request._bundleName, out bundle) )
		{
			// Opening the file is synchronous; only the asset load below is asynchronous.
			bundle = AssetBundle.CreateFromFile(request._path);
			_loadedBundles.Add(request._bundleName, bundle);
		}

		request._assetBundleRequest = bundle.LoadAssetAsync(request._name);

		yield return request._assetBundleRequest;

		if (request._assetBundleRequest.asset != null)
		{
			if (request._instantiateOnCompletion)
			{
				// The cast requires the asset to be a GameObject. With instantiation the component
				// comes from the clone; otherwise it comes from the prefab asset itself.
				var newGo = (GameObject)Instantiate(request._assetBundleRequest.asset);
				T requestedComponent = newGo.GetComponent<T>();

				if (requestedComponent != null && request._callback != null)
					request._callback(requestedComponent);
			}

			else
			{
				T requestedComponent = ((GameObject)request._assetBundleRequest.asset).GetComponent<T>();

				if (requestedComponent != null && request._callback != null)
					request._callback(requestedComponent);
			}
		}
	}

	public GameObjectBundleLoadingRequest RequestGameObjectLoad(string assetBundleName, string assetName, bool instantiateOnCompletion = false, Action<GameObject> callback = null)
	{
		// Unlike in RequestComponentLoad, this path is built from the base directory without the
		// android/ subfolder.
		GameObjectBundleLoadingRequest request = new GameObjectBundleLoadingRequest(ASYNCHRONOUS_ASSET_BUNDLE_DIRECTORY_PATH + assetBundleName, assetName, instantiateOnCompletion, callback);
		request._bundleName = assetBundleName;
		StartCoroutine(LoadingCoroutine(request));

		return request;
	}

	IEnumerator LoadingCoroutine(GameObjectBundleLoadingRequest request)
	{
		AssetBundle bundle = null;

		if ( !_loadedBundles.TryGetValue(request._bundleName, out bundle) )
		{
			bundle = AssetBundle.CreateFromFile(request._path);
			_loadedBundles.Add(request._bundleName, bundle);
		}

		request._assetBundleRequest = bundle.LoadAssetAsync(request._name);

		yield return request._assetBundleRequest;

		if (request._assetBundleRequest.asset != null)
		{
			// The callback receives the loaded prefab, not a clone, and the instance created below
			// is not passed back.
			if (request._callback != null)
				request._callback((GameObject)request._assetBundleRequest.asset);

			if (request._instantiateOnCompletion)
				Instantiate(request._assetBundleRequest.asset);
		}
	}

	System.Collections.Generic.Dictionary<string, AssetBundle> _loadedBundles;
}

/// <summary>
/// Holds the data for one request. The manager fills in _bundleName after construction, and the
/// coroutine fills in _assetBundleRequest.
/// </summary>
public class ComponentBundleLoadingRequest<T>
{
	public string _path = string.Empty;
	public string _bundleName = string.Empty;
	public string _name = string.Empty;
	public bool _instantiateOnCompletion = false;

	public AssetBundleRequest _assetBundleRequest;
	public Action<T> _callback = null;

	public ComponentBundleLoadingRequest(string path, string name, bool instantiateOnCompletion, Action<T> callback = null)
	{
		_path = path;
		_name = name;

		_assetBundleRequest = null;
		_callback = callback;

		_instantiateOnCompletion = instantiateOnCompletion;
	}
}

/// <summary>
/// Has the same shape as the component request, but its callback takes the GameObject asset.
/// </summary>
public class GameObjectBundleLoadingRequest
{
	public string _path = string.Empty;
	public string _bundleName = string.Empty;
	public string _name = string.Empty;
	public bool _instantiateOnCompletion = false;

	public AssetBundleRequest _assetBundleRequest;
	public Action<GameObject> _callback = null;

	public GameObjectBundleLoadingRequest(string path, string name, bool instantiateOnCompletion, Action<GameObject> callback = null)
	{
		_path = path;
		_name = name;

		_assetBundleRequest = null;
		_callback = callback;

		_instantiateOnCompletion = instantiateOnCompletion;
	}
}
