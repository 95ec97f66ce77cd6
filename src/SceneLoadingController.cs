/*
 * Starts an asynchronous load of the scene at build index _levelToLoad at the end of the first
 * frame and copies the operation's progress into the optional slider each frame.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;

public class SceneLoadingController : MonoBehaviour
{
	public int _levelToLoad = 1;
	
	public Slider _progressBar;
	
	private AsyncOperation _asyncOp;
	
	// Use this for initialization
	void Start ()
	{
		StartCoroutine(LoadALevel(_levelToLoad));
	}
	
	void Update()
	{
		if(_progressBar != null && _asyncOp != null)
		{
			_progressBar.value = _asyncOp.progress;
		}
	}
	
	IEnumerator LoadALevel(int levelIndex)
	{
		yield return new WaitForEndOfFrame();
		
		_asyncOp = Application.LoadLevelAsync(levelIndex);
		
		yield return _asyncOp;
	}
}
