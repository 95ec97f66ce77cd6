/*
 * Loads prefabs asynchronously from Resources under LoadableAssets/ through a single
 * MonoBehaviour, running one coroutine per request. The caller gets a request object straight
 * away, with its ResourceRequest already set because StartCoroutine runs up to the first yield.
 * The callback fires only once the asset has loaded and is non-null.
 */
using System;
using System.Collections;
using FC;
using UnityEngine;

public class AsynchronousLoadingManager : MonoBehaviour
{
	private static AsynchronousLoadingManager __instance;

	private static readonly string ASYNCHRONOUS_RESOURCE_DIRECTORY_PATH = "LoadableAssets/";

	public static AsynchronousLoadingManager _instance { get { return __instance; } }

	public static void ManageSingleton()
	{
		if (__instance == null)
		{
			GameObject managingGameObj = new GameObject("_AsynchronousLoadingManager");
			// AddComponent triggers Awake synchronously, and Awake already assigns __instance.
			__instance = managingGameObj.AddComponent<AsynchronousLoadingManager>();
		}
	}

	void Awake()
	{
		if (__instance == null)
			__instance = this;

		else if (__instance != this)
		{
			// A second manager, such as one placed in a later scene, is destroyed, so requests run
			// on the first registered one.
			Destroy(gameObject);
		}
	}

	public ComponentLoadingRequest<T> RequestComponentLoad<T>(string resourceName, bool instantiateOnCompletion = false, Action<T> callback = null)
	{
		// resourceName is relative to LoadableAssets/, so Foo resolves to LoadableAssets/Foo.
		ComponentLoadingRequest<T> request = new ComponentLoadingRequest<T>(ASYNCHRONOUS_RESOURCE_DIRECTORY_PATH + resourceName, instantiateOnCompletion, callback);
		StartCoroutine(LoadingCoroutine(request));

		return request;
	}

	IEnumerator LoadingCoroutine<T>(ComponentLoadingRequest<T> request)
	{
		request._resourceRequest = Resources.LoadAsync(request._path);

		yield return request._resourceRequest;

		if (request._resourceRequest.asset != null)
		{
			if (request._instantiateOnCompletion)
			{
				var newGo = (GameObject)Instantiate(request._resourceRequest.asset);
				T requestedComponent = newGo.GetComponent<T>();

				// The callback is skipped when the clone has no T component, but the clone is
				// still created.
				if (requestedComponent != null && request._callback != null)
					request._callback(requestedComponent);
			}

			else
			{
				// The asset must be a GameObject for this cast, and the component read here
				// belongs to the prefab, not to a scene instance.
				T requestedComponent = ((GameObject)request._resourceRequest.asset).GetComponent<T>();

				if (requestedComponent != null && request._callback != null)
					request._callback(requestedComponent);
			}
		}
	}

	public GameObjectLoadingRequest RequestGameObjectLoad(string resourceName, bool instantiateOnCompletion = false, Action<GameObject> callback = null)
	{
		GameObjectLoadingRequest request = new GameObjectLoadingRequest(ASYNCHRONOUS_RESOURCE_DIRECTORY_PATH + resourceName, instantiateOnCompletion, callback);
		StartCoroutine(LoadingCoroutine(request));

		return request;
	}

	IEnumerator LoadingCoroutine(GameObjectLoadingRequest request)
	{
		request._resourceRequest = Resources.LoadAsync(request._path);

		yield return request._resourceRequest;

		if (request._resourceRequest.asset != null)
		{
			if (request._callback != null)
				request._callback((GameObject)request._resourceRequest.asset);

			if (request._instantiateOnCompletion)
				Instantiate(request._resourceRequest.asset);
		}
	}
}


/// <summary>
/// Holds data shared between the caller and the coroutine, which fills in _resourceRequest.
/// </summary>
public class ComponentLoadingRequest<T>
{
	public string _path = "";
	public bool _instantiateOnCompletion = false;

	public ResourceRequest _resourceRequest;
	public Action<T> _callback = null;

	public ComponentLoadingRequest(string path, bool instantiateOnCompletion, Action<T> callback = null)
	{
		_path = path;

		_resourceRequest = null;
		_callback = callback;

		_instantiateOnCompletion = instantiateOnCompletion;
	}
}

public class GameObjectLoadingRequest
{
	public string _path = string.Empty;
	public bool _instantiateOnCompletion = false;

	public ResourceRequest _resourceRequest;
	public Action<GameObject> _callback = null;

	public GameObjectLoadingRequest(string path, bool instantiateOnCompletion, Action<GameObject> callback = null)
	{
		_path = path;

		_resourceRequest = null;
		_callback = callback;

		_instantiateOnCompletion = instantiateOnCompletion;
	}
}
