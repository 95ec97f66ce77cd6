/*
 * Keeps a shared list of loaded asset bundles for lookups and bulk unloading. The static helpers
 * all work on Instance, which each constructor call replaces, so a manager must be constructed
 * before they are used. Bundles that Unity has since destroyed compare equal to null and are
 * pruned when the list is read.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using FC;
using UnityEngine;

public sealed class AssetBundleManager
{
	private List<AssetBundle> _assetBundles;

	public AssetBundleManager ()
	{
		_assetBundles = new List<AssetBundle>();

		Instance = this;
	}

	public static AssetBundleManager Instance = null;

	public static void addBundle(AssetBundle bundle)
	{
		if (!Instance._assetBundles.Contains(bundle))
		{
			Instance._assetBundles.Add(bundle);
		}
	}

	public static void removeBundle(AssetBundle bundle)
	{
		Instance._assetBundles.Remove(bundle);
	}

	public static void removeAllBundles()
	{
		for (int i=0; i<Instance._assetBundles.Count; i++)
		{
			if (Instance._assetBundles[i] != null)
			{
				// Unload(true) also destroys the objects already loaded from the bundle.
				Instance._assetBundles[i].Unload(true);
			}
		}

		Instance._assetBundles.Clear();
		UiManager.instance.UnloadAssets();
	}

	public string GetBundleNames()
	{
		// happens after loading different scenes.. we don't remove them on exit right now
		this._assetBundles.RemoveAll(loadedBundle => loadedBundle == null);

		StringBuilder sb=new StringBuilder();

		for (int i=0, c=this._assetBundles.Count; i<c; i++)
		{
			AssetBundle bundle = this._assetBundles[i];
			sb.Append(bundle.mainAsset != null ? bundle.mainAsset.name : bundle.name);
			if (i < c-1)
			{
				sb.Append(", ");
			}
		}
		return sb.ToString();
	}

	public T getTk2dResourceForGuid<T>(string path) where T : UnityEngine.Object
	{
		Type tk2DResourceType = typeof(tk2dResource);
		for (int i = 0; i < _assetBundles.Count; i++)
		{
			AssetBundle theBundle = _assetBundles[i];
			if (theBundle==null) // happens after loading different scenes.. we don't remove them on exit right now
			{
				_assetBundles.RemoveAt(i);
				// Setting -1 makes the loop increment restart the scan at index 0 after the
				// removal.
				i = -1;
				continue;
			}
			tk2dResource loadedResource = theBundle.LoadAsset(path, tk2DResourceType) as tk2dResource;
			if (loadedResource != null)
			{
				if (loadedResource.objectReference == null)
				{
					FC.Debug.LogError("resource has a null object reference: " + path);
				}
				else
				{
					// The as cast yields null when the referenced object is not a T. A resource
					// with a null objectReference only logs, and the scan moves on to the next
					// bundle.
					return loadedResource.objectReference as T;
				}
			}
		}

		return null;
	}
}
