/*
 * Handles clicks on a lobby theme tile and carries it through to loading the slot machine. A click
 * passes a chain of checks (mouse button, tuning data, lock, pending download, lobby and UI
 * manager state, a dynamic-tuning promo) before anything happens. A theme that is ready starts the
 * entry coroutine at once; one that needs downloading registers this tile's callbacks, and
 * DownloadSucceed starts the same coroutine later. The stored coroutine reference lets only one
 * entry run at a time, and OnDisable stops and clears it.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

[RequireComponent(typeof(Button))]
public class UITile : UITileBase
{

	#region REGIST DOWNLOAD
		
	private bool _skipEnteringSound = false;

	/// <summary>
	/// After the base setup, a download already under way for this theme gets its callback group
	/// pointed at this tile's success, status and error handlers.
	/// </summary>
	public override void Set(Tile data, ThemeSelectorCard cardPrefab)
	{
		base.Set(data, cardPrefab);

		DownloadRequest currentDownload = DownloadManager.instance.IsThemeDownloading(data.theme);
		
		if(currentDownload!=null)
		{
			if(callbacks==null) callbacks = new DownloadRequestCallbackGroup ();
			callbacks._successCb = DownloadSucceed;
			callbacks._statusCb 	= DownloadStatus;
			callbacks._errorCb 	= DownloadError;
		}
	}

	public override void OnPointerClick(PointerEventData eventData)
	{
		// Only right clicks are dropped here; a null eventData, as sent by OnUnlock in the base
		// class, passes through.
		if( eventData != null && eventData.button == PointerEventData.InputButton.Right)
		{
			return;
		}

    if (TuningDataManager.instance == null || !TuningDataManager.instance._tuningDataDownloaded)
    {     
        Brain.instance.ShowDownloadingAndErrorDialog(DownloadingAndErrorDialog.DialogState.DownloadingTuningData, "trying to enter slot machine without tuning data");
        return;
    }

		// A locked tile plays its lock animation and may open the key window below, but the
		// combined guard then stops the click.
		if (_isLocked)
		{
			_animator.SetTrigger(_lockAnim);
		}

        if (_waitingForDownload)
        {
            ShowStatus();
        }

        if (_isLocked && _themeConfig._tagType != ThemeSelectorTags.TagType.ComingSoon && KeyManagerUI.instance != null)
        {
            KeyManagerUI.instance.ShowWindow(_themeConfig, _cardPrefab, this);
        }

        // Any of these ends the click after the feedback above, so a locked or still-downloading
        // tile never reaches the download or entry step.
        if (_waitingForDownload || _isLocked || !UiManager.instance.CanLeaveLobby() || !base.gameObject.activeInHierarchy || UILobby.instance._locked || UiManager.instance._currentFullScreenWindow != null ||  UiManager.instance._inStateTransition )
        {
            FC.Debug.Log("--------- 1 Tile Click waiting: " + _waitingForDownload + " / leave: " + UiManager.instance.CanLeaveLobby() + " / isLocked " + _isLocked +  " / in trans: " + UiManager.instance._inStateTransition + " / seeking: " + UILobby.instance._locked + " / _currentFullScreenWindow: " + (UiManager.instance._currentFullScreenWindow != null));
            return;
        }

        // Block theme join
        if(DynamicTuningManager.instance != null && DynamicTuningManager.instance.ConditionallyDisplayJoinThemePromo(_themeConfig._id))
        {
            FC.Debug.Log("DynamicTuningManager prevented joining of theme!");
            return;
        }

		AudioPlayer.instance.PlaySoundEffect(AudioPlayer.instance._globalAudio._uiButtonClick);

		// Entry starts straight away when the theme is already downloaded or needs no download;
		// otherwise it waits for DownloadSucceed.
		if (DownloadManager.instance.IsThemeDownloaded(_themeConfig._id) || !_themeConfig._Download)
		{
			PlayButtonClickedDownload();
			// StartCoroutine runs the coroutine up to its first yield before returning, so the
			// sound choice was already made with the earlier flag value; resetting it here affects
			// only later entries.
			_skipEnteringSound = false;
		}
		else
		{
			// Mark as waiting feedback...
			_waitingForDownload = true;

			// Add callbacks
			if(callbacks==null) callbacks = new DownloadRequestCallbackGroup ();
			callbacks._successCb = DownloadSucceed;
			callbacks._statusCb 	= DownloadStatus;
			callbacks._errorCb 	= DownloadError;

			DownloadManager.instance.DownloadTheme(_themeConfig._id, DownloadRequestSource.ThemeSelector,  callbacks);
		}
	}

	private bool DownloadSucceed(DownloadRequest req)
	{
		// The callback can arrive after the tile is destroyed; Unity's overloaded equality reports
		// destroyed objects as null, so this returns without touching them.
		if (this == null || gameObject == null)
		{
			return true;
		}

		// Set before the call because the coroutine reads it before its first yield: the tile then
		// plays the unlock sound and waits 1.5 seconds instead of the theme enter sound.
		_skipEnteringSound = true;
		_waitingForDownload = false;

		PlayButtonClickedDownload();

		return true;
	}
	#endregion

	#region JOIN THEME

	IEnumerator _playButtonClickedDownloadCor = null;

	private bool PlayButtonClickedDownload()
	{
		// While an entry coroutine is pending, further clicks and download callbacks return
		// without starting a second one.
		if(_playButtonClickedDownloadCor!=null){
			return true;
		}

		_playButtonClickedDownloadCor = PlayButtonClickedDownloadCor();
		StartCoroutine(_playButtonClickedDownloadCor);
		return true;
	}

	IEnumerator PlayButtonClickedDownloadCor(){
		_waitingForDownload = false;

		// Play button clicked animation
		ThemeSelectorObjectAnimator anim = GetComponent<ThemeSelectorObjectAnimator>();
		
		if (anim != null)
		{
			anim.PlayShortAnimation();
			
			if (!_skipEnteringSound)
			{
				AudioPlayer.instance.PlaySoundEffect(AudioPlayer.instance._globalAudio._themeEnterSound);
				
				yield return new WaitForSeconds(anim._animationTime);
			}
			else
			{
				AudioPlayer.instance.PlaySoundEffect(AudioPlayer.instance._globalAudio._unlockUnlock);
				
				yield return new WaitForSeconds(1.5f);
			}
		}
		else
		{
			// Without the animator component the coroutine waits only one frame before the common
			// 0.7 second pause.
			yield return 1;
		}
		
		// Animation ended...
		yield return new WaitForSeconds(0.7f);
		// Cleared so the tile can be clicked again later.
		_playButtonClickedDownloadCor = null;

		// Anyway, we're done...
        if (enabled && gameObject.activeInHierarchy)
        {
			// Reached only if the tile is still enabled and active after the waits.
			HideStatus();
			UiManager.instance.HideLobbyAndLoadSlotMachine(_themeConfig);
		}
	}

	/// <summary>
	/// The base OnDisable takes the tile out of the lobby list.
	/// </summary>
	protected override void OnDisable()
	{
		base.OnDisable();
		// A tile hidden during the wait loses its coroutine, so it can be clicked again later.
		if (_playButtonClickedDownloadCor != null)
		{
			StopCoroutine(_playButtonClickedDownloadCor);
			_playButtonClickedDownloadCor = null;
		}
	}
	#endregion
}
