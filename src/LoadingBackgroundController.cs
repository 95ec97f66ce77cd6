/*
 * Shows a loading screen that survives the scene change, loads a scene asynchronously and mirrors
 * its progress on a slider. FadeBackground later fades the screen out, destroys it and asks
 * UiManager to unload assets.
 */
using System.Collections;
using FC;
using UnityEngine;
using UnityEngine.UI;

public class LoadingBackgroundController : MonoBehaviour
{
	public static LoadingBackgroundController _instance;

	public Image _loadingBG;
	public Slider _progressBar;
	public Image _progressBarBackground;
	public Image _progressBarFill;
	public float _fadeTime = 0.5f;
	public int _levelToLoad = 1;

	AsyncOperation _asyncOp = null;

	void Awake()
	{
		_instance = this;
		Brain._gameStartLoadingTime = Time.time;
	}

	void Start()
	{
		DontDestroyOnLoad(this);
		StartCoroutine(LoadALevel(_levelToLoad));
	}

	void Update()
	{
		if (_asyncOp != null && !_asyncOp.isDone && _progressBar != null)
		{
			SetProgress(_asyncOp.progress);
		}
	}

	IEnumerator LoadALevel(int levelIndex)
	{
		// Waiting until the end of the frame lets the loading screen render before the load
		// starts.
		yield return new WaitForEndOfFrame();
		this._asyncOp = Application.LoadLevelAsync(levelIndex);
		yield return this._asyncOp;
	}

	public void SetProgress(float progress)
	{
		if (_progressBar != null)
			_progressBar.value = progress;
	}

	public void FadeBackground()
	{
		StartCoroutine(FadeBackgroundCoroutine());
	}

	IEnumerator FadeBackgroundCoroutine()
	{
		if (_loadingBG != null)
		{
			while (_loadingBG.color.a > 0)
			{
				Color tempColor = _loadingBG.color;
				// Alpha drops by deltaTime / _fadeTime each frame. With 0.5 at 60 fps that is
				// about 0.033 per frame, so the fade takes roughly 30 frames. The bar images take
				// the background's whole colour, RGB included.
				tempColor.a -= 1.0f / _fadeTime * Time.deltaTime;
			
				_loadingBG.color = tempColor;
				_progressBarBackground.color = tempColor;
				_progressBarFill.color = tempColor;
			
				yield return new WaitForEndOfFrame();
			}
		}

		Destroy(gameObject);
		UiManager.instance.UnloadAssets(1f);

	}
}
