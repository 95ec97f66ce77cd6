/*
 * Measures theme loading by logging the frame count and real time at each stage: Awake start and
 * end, package downloaded, asset bundle loaded, and the end of that frame. The test type picks the
 * larger or smaller test theme. It also picks how the loaded bundle is exercised, either by
 * instantiating prefabs or by loading a scene additively.
 */
using System.Collections.Generic;
using System.Collections;
using UnityEngine;

public class FCLoadTimeTest : MonoBehaviour
{
    public enum LoadTimeTestType
    {
        PrefabRageSpline,
        PrefabTk2d,
        LoadSceneRageSpline,
        LoadSceneTk2d,
    }
    public GameObject _prefab;
    public LoadTimeTestType _type;
    public bool _loadScene = true;

    void Awake ()
    {
		FC.Debug.Log("LoadTimeTest " + _type.ToString() + " AwakeStart: " + Time.frameCount + ", " + Time.realtimeSinceStartup);
        DownloadRequestCallbackGroup cbGroup = new DownloadRequestCallbackGroup();
        cbGroup._successCb = PackageDownloaded;
        cbGroup._assetBundleLoadedCb = PackageLoaded;
		// Tk2d types download the big test theme, and RageSpline types download the small one.
		if(_type == LoadTimeTestType.LoadSceneTk2d || _type == LoadTimeTestType.PrefabTk2d)
			DownloadManager.instance.DownloadTheme("TestBig", DownloadRequestSource.LoadingScreen, cbGroup);
		else
   			DownloadManager.instance.DownloadTheme("TestSmall", DownloadRequestSource.LoadingScreen, cbGroup);
		FC.Debug.Log("LoadTimeTest " + _type.ToString() + " AwakeEnd: " + Time.frameCount + ", " + Time.realtimeSinceStartup);
    }

	IEnumerator EndOfFrame()
	{
		yield return new WaitForEndOfFrame();
		FC.Debug.Log("LoadTimeTest " + _type.ToString() + " EndOfFrame: " + Time.frameCount + ", " + Time.realtimeSinceStartup);
	}


    bool PackageDownloaded (DownloadRequest req)
    {
        FC.Debug.Log("LoadTimeTest " + _type.ToString() + " PackageDownloaded: " + Time.frameCount + ", " + Time.realtimeSinceStartup);
        // Starts loading the downloaded bundle; PackageLoaded is registered as the bundle-loaded
        // callback.
        req.LoadAssetBundle(DownloadRequestSource.LoadingScreen);
        return true;
    }

    void PackageLoaded (DownloadRequest req)
    {
		FC.Debug.Log("LoadTimeTest " + _type.ToString() + " PackageLoaded: " + Time.frameCount + ", " + Time.realtimeSinceStartup);
		if(_type == LoadTimeTestType.PrefabRageSpline || _type == LoadTimeTestType.PrefabTk2d)
		{
		    // Thirty copies are made, each given its index and placed at z 100.
		    for(int i = 0; i < 30; i++)
		    {
				GameObject go = Instantiate(_prefab) as GameObject;
				go.GetComponent<FCLoadTimeTestFullScreenWindow>()._i = i;
				go.transform.localPosition = new Vector3(0, 0, 100);
		    }
		}
		else if(_type == LoadTimeTestType.LoadSceneRageSpline)
			Application.LoadLevelAdditive("test-ragespline-inScene");
		else if(_type == LoadTimeTestType.LoadSceneTk2d)
			Application.LoadLevelAdditive("test-tk2d-inScene");



		// Logs again once the frame that handled the load reaches its end.
		StartCoroutine(EndOfFrame());
    }


}
