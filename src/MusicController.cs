/*
 * Central music player that tracks the current clip and the one before it, and controls volume
 * fades through AudioPlayer. Play switches clips and cancels any pending fade. FadeMusic runs a
 * delayed fade in a coroutine, subject to a priority check against the last Play or fade. A static
 * instance is set in Awake so other scripts can reach it.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Collections;

using FC;

public class MusicController : MonoBehaviour
{
    public enum MusicType
    {
        Normal,
        Bonus,
        FreeSpins
    }

    FCMusicClip _freeSpinsMusic = null;
    FCMusicClip _currentMusic = null;
    /// <summary>
    /// The clip that was current before the last Play call; PlaySavedMusic and ResumeMusic fall
    /// back to it.
    /// </summary>
    FCMusicClip _savedMusic = null;

    /// <summary>
    /// The pending fade coroutine, kept so a new Play or fade can stop it first.
    /// </summary>
    IEnumerator _fadeMusicCor = null;

    SlotMachine _slotMachine;

    public static MusicController instance;

    public event Action<float, float, float> OnFadeMusic;

    /// <summary>
    /// Lower numbers win: a fade is refused when its priority is greater than this value.
    /// </summary>
    private int _priority;
    public bool _musicFaded { get; private set; }

    public bool _musicFadedVolume { get; private set; }

    void Awake()
    {
        instance = this;

        _slotMachine = SlotMachine.instance;
    }

    public void SetSlotMachineRef(SlotMachine sm)
    {
        _slotMachine = sm;
    }

    public void SetFreeSpinsMusic(FCMusicClip music)
    {
        _freeSpinsMusic = music;
    }

    public void PlayFreeSpinsMusic(float delay = 0)
    {
        if (_freeSpinsMusic != null)
        {
            Play(_freeSpinsMusic, delay: delay);
        }
    }

    public void PlayMusic(float delay = 0, bool forcePlay = false)
    {
        // Plays the theme's music, which needs both the slot machine and its theme config.
        if (_slotMachine != null && _slotMachine._themeConfig != null)
        {
            Play(_slotMachine._themeConfig._music, forcePlay, delay);
        }
    }

    public void PlayBonusMusic(FCMusicClip bonusGameMusic, float delay = 0)
    {
        if (bonusGameMusic != null)
        {
            Play(bonusGameMusic, forcePlay: true, delay: delay);
        }
    }

    public void PlaySavedMusic()
    {
        // Play records the current clip as saved, and the next line then clears it, so the saved
        // slot is empty afterwards.
        Play(_savedMusic);
        _savedMusic = null;
    }

    public void ResumeMusic()
    {
        if (_currentMusic != null)
        {
            Play(_currentMusic);
        }
        else if (_savedMusic != null)
        {
            Play(_savedMusic);
        }
        else
        {
            PlayMusic();
        }
    }

    public void Play(FCMusicClip music, bool forcePlay = false, float delay = 0, int priority = 100)
    {
        // With the music group disabled, nothing changes, not even the saved clip.
        if (!AudioPlayer.instance.GetGroupEnabled(AudioPlayer.SoundGroup.Music))
        {
            return;
        }
        // This runs before the null check, so even Play(null) moves the current clip into
        // _savedMusic.
        _savedMusic = _currentMusic;

        if (music == null)
        {
            return;
        }

        if (_fadeMusicCor != null)
        {
            StopCoroutine(_fadeMusicCor);
            _fadeMusicCor = null;
        }
        _priority = priority;
        // Asking for the clip already playing does nothing unless forcePlay is set. The pending
        // fade has already been cancelled by then.
        if (forcePlay == false && music == _currentMusic)
        {
            return;
        }
        _currentMusic = music;

        float vol = 1;
        vol = Mathf.Clamp(vol, 0.01f, 1f);
        AudioPlayer.instance.PlayMusic(music, delay: delay, targetVolume: vol);

        if (forcePlay)
        {
            // The fade uses priority 0 after _priority was set to 100. Later fades with priority
            // above 0 are then refused until the next Play resets _priority.
            FadeMusic(0, 1, 0.1f);
        }
    }

    public void FadeMusic(float time, float volume, float delay = 0, int priority = 0)
    {
        // Example: after a plain Play, _priority is 100, so a fade at 50 runs and sets it to 50; a
        // following fade at 80 is then refused.
        if (priority > _priority)
        {
            return;
        }
        _priority = priority;
        if (_fadeMusicCor != null)
        {
            StopCoroutine(_fadeMusicCor);
            _fadeMusicCor = null;
        }
        // The volume never reaches zero: a requested 0 becomes 0.01.
        volume = Mathf.Clamp(volume, 0.01f, 1f);
        _fadeMusicCor = FadeMusicCor(time, volume, delay);
        StartCoroutine(_fadeMusicCor);

        // Listeners hear about the fade at once, even when the coroutine will wait for the delay.
        if (OnFadeMusic != null)
        {
            OnFadeMusic(time, volume, delay);
        }
    }

    IEnumerator FadeMusicCor(float time, float volume, float delay)
    {
        if (delay > 0)
        {
            yield return new WaitForSeconds(delay);
        }
        AudioPlayer.instance.FadeMusic(time, volume);
        // Cleared once the fade has been handed to AudioPlayer, so later calls see no pending
        // fade.
        _fadeMusicCor = null;
    }
}
