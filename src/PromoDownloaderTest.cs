/*
 * A test component that downloads a promo from PromoURL when it starts, if LoadOnStart is set, and
 * each time LoadOnKey is pressed. The download success callback loads the asset bundle. The
 * bundle-loaded callback hands the bundle to PromoWindow and then unloads it.
 */
using System;
using UnityEngine;
using Object = UnityEngine.Object;

public class PromoDownloaderTest : MonoBehaviour
{
    public int Version;
    public string PromoURL = "";
    public bool LoadOnStart = false;
    public KeyCode LoadOnKey = KeyCode.P;

	void Start ()
	{
	    if (LoadOnStart)
	    {
	        DownloadPromo();
	    }
	}
	
	// Update is called once per frame
	void Update () 
    {
        if (Input.GetKeyDown(LoadOnKey))
	        DownloadPromo();
	}

    private void DownloadPromo()
    {
        DownloadRequestCallbackGroup reqGroup = new DownloadRequestCallbackGroup();
        reqGroup._successCb = OnPromoDownloaded;
        reqGroup._assetBundleLoadedCb = OnBundleLoaded;
        DownloadManager.instance.DownloadPromo(PromoURL, DownloadRequestSource.Promo, reqGroup);                    
    }

    public bool OnPromoDownloaded(DownloadRequest request)
    {
        Debug.Log("Attempted to downloaded promo " + request + " with path " + request._path);
        request.LoadAssetBundle(DownloadRequestSource.Promo);
        return true;
    }

    public void OnBundleLoaded(DownloadRequest request)
    {
        PromoWindow.instance.AddPromo(request._assetBundle);
        // Unload(false) frees the bundle but keeps the assets already loaded from it, which the
        // added promo still uses.
        request._assetBundle.Unload(false);
    }
}
