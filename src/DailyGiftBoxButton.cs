/*
 * On click, plays the UI click sound and opens the gift box window, passing this object's
 * transform, which is cached in Start.
 */
using UnityEngine;
using FC;

public class DailyGiftBoxButton : MonoBehaviour
{
    Transform _displayButton;

	void Start() => _displayButton = transform;

    public void ClickGiftBoxButton()
	{
        AudioPlayer.instance.PlaySoundEffect(AudioPlayer.instance._globalAudio._uiButtonClick);
        UiManager.instance.ShowGiftBoxWindow(_displayButton);
	}
}
