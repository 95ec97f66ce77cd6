using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Plays the game's sound effects (FCSoundClip) and music (FCMusicClip) on AudioSources it keeps
/// on its own object, hands each source to the caller's callbacks, and fades, re-pitches and stops
/// them. The sound and music groups follow the options the player toggles: a disabled group plays
/// nothing and its sources are stopped.
/// </summary>
public class AudioPlayer : MonoBehaviour
{
    public enum SoundGroup
    {
        Sound,
        Music
    }

    /// <summary>
    /// One request to play a clip, as given to PlaySoundEffect; OnSoundPlay and OnSoundStop hand it
    /// to listeners.
    /// </summary>
    public class PlayParams
    {
        public string clipName;
        public AudioClip clip;
        public float delay;
        public float volume;
        public float time;
        public float pitch;
        public float pan;
        public bool loop;
        public Action<AudioSource> audioSrcCb;
        public Action<AudioSource> finishCb;
    }

    public static AudioPlayer instance;

    public event Action<PlayParams> OnSoundPlay;
    public event Action<PlayParams> OnSoundStop;

    /// <summary>The source of the music playing now; callers may clear it.</summary>
    public AudioSource _musicAudioSource;

    private AudioPlayerGlobalAudio _global;
    private AudioSource _musicSource;
    private readonly List<AudioSource> _freeSources = new List<AudioSource>();
    private readonly List<AudioSource> _soundSources = new List<AudioSource>();
    private readonly Dictionary<AudioSource, IEnumerator> _fades = new Dictionary<AudioSource, IEnumerator>();
    private readonly bool[] _groupEnabled = { true, true };
    private readonly float[] _groupVolume = { 1f, 1f };

    /// <summary>
    /// The game-wide sounds, found on the GameSettings object the first time they are needed.
    /// </summary>
    public AudioPlayerGlobalAudio _globalAudio
    {
        get
        {
            if (_global == null && GameSettings.instance != null)
                _global = GameSettings.instance.GetGlobalAudio();
            return _global;
        }
    }

    void Awake()
    {
        instance = this;
    }

    public bool GetGroupEnabled(SoundGroup group)
    {
        return _groupEnabled[(int)group];
    }

    /// <summary>
    /// Turning a group off stops what it is playing; turning music back on leaves the restart to
    /// the caller.
    /// </summary>
    public void SetGroupEnabled(SoundGroup group, bool status)
    {
        _groupEnabled[(int)group] = status;
        if (status)
            return;

        if (group == SoundGroup.Music)
        {
            if (_musicSource != null)
                _musicSource.Stop();
        }
        else
        {
            for (int i = 0; i < _soundSources.Count; i++)
                _soundSources[i].Stop();
        }
    }

    /// <summary>
    /// Sets a group's volume and on/off state from the saved options (music when isMusic).
    /// </summary>
    public void SetSoundStatus(float volume, bool status, bool isMusic)
    {
        SoundGroup group = isMusic ? SoundGroup.Music : SoundGroup.Sound;
        _groupVolume[(int)group] = volume;
        SetGroupEnabled(group, status);
        if (isMusic && _musicSource != null)
            _musicSource.volume = Mathf.Min(_musicSource.volume, volume);
    }

    /// <summary>
    /// Plays the clip after delay at volume, starting time seconds in, at pitch. audioSrcCb gets the
    /// source when the clip starts and finishCb when it has stopped (ended, faded out or stopped);
    /// a looping clip runs until it is faded out. Nothing plays for an empty clip or while sounds
    /// are off, and then no callback runs.
    /// </summary>
    public void PlaySoundEffect(FCSoundClip sound, float delay = 0f, float volume = 1f, Action<AudioSource> audioSrcCb = null,
        Action<AudioSource> finishCb = null, float time = 0f, float pitch = 1f, float pan = 0f, string clipName = null)
    {
        if (sound == null || sound._audioClip == null || !GetGroupEnabled(SoundGroup.Sound))
            return;

        PlayParams p = new PlayParams
        {
            clipName = clipName ?? sound._audioClip.name,
            clip = sound._audioClip,
            delay = delay,
            volume = volume,
            time = time,
            pitch = pitch,
            pan = pan,
            loop = sound._looping,
            audioSrcCb = audioSrcCb,
            finishCb = finishCb
        };
        StartCoroutine(PlayCor(p, sound));
    }

    /// <summary>
    /// Plays one clip picked at random from sounds.
    /// </summary>
    public void PlayRandomSoundEffect(FCSoundClip[] sounds, float delay = 0f, float volume = 1f, Action<AudioSource> audioSrcCb = null)
    {
        if (sounds == null || sounds.Length == 0)
            return;
        PlaySoundEffect(sounds[UnityEngine.Random.Range(0, sounds.Length)], delay, volume, audioSrcCb);
    }

    IEnumerator PlayCor(PlayParams p, FCSoundClip sound)
    {
        if (p.delay > 0f)
            yield return new WaitForSeconds(p.delay);

        // Sounds may have been switched off during the delay.
        if (!GetGroupEnabled(SoundGroup.Sound))
            yield break;

        AudioSource src = GetSource();
        _soundSources.Add(src);
        src.clip = p.clip;
        src.loop = p.loop;
        src.pitch = p.pitch;
        src.volume = p.volume * _groupVolume[(int)SoundGroup.Sound];
        src.outputAudioMixerGroup = sound._mixer;
        src.Play();
        src.time = p.time;

        if (OnSoundPlay != null)
            OnSoundPlay(p);
        if (p.audioSrcCb != null)
            p.audioSrcCb(src);

        while (src != null && src.isPlaying)
            yield return null;

        if (OnSoundStop != null)
            OnSoundStop(p);
        if (p.finishCb != null)
            p.finishCb(src);

        _soundSources.Remove(src);
        StopFade(src);
        if (src != null)
            _freeSources.Add(src);
    }

    AudioSource GetSource()
    {
        int last = _freeSources.Count - 1;
        if (last >= 0)
        {
            AudioSource src = _freeSources[last];
            _freeSources.RemoveAt(last);
            return src;
        }
        AudioSource created = gameObject.AddComponent<AudioSource>();
        created.playOnAwake = false;
        return created;
    }

    /// <summary>
    /// Plays music on the music source, looping, after delay and at targetVolume; nothing plays
    /// while music is off or for an empty clip.
    /// </summary>
    public void PlayMusic(FCMusicClip music, float delay = 0f, float targetVolume = 1f)
    {
        if (music == null || music._audioClip == null || !GetGroupEnabled(SoundGroup.Music))
            return;

        if (_musicSource == null)
        {
            _musicSource = gameObject.AddComponent<AudioSource>();
            _musicSource.playOnAwake = false;
        }
        StopFade(_musicSource);
        _musicSource.Stop();
        _musicSource.clip = music._audioClip;
        _musicSource.outputAudioMixerGroup = music._mixer;
        _musicSource.loop = true;
        _musicSource.pitch = 1f;
        _musicSource.volume = targetVolume * _groupVolume[(int)SoundGroup.Music];
        _musicAudioSource = _musicSource;

        if (delay > 0f)
            StartCoroutine(PlayMusicDelayed(_musicSource, music._audioClip, delay));
        else
            _musicSource.Play();
    }

    IEnumerator PlayMusicDelayed(AudioSource src, AudioClip clip, float delay)
    {
        yield return new WaitForSeconds(delay);
        // A later PlayMusic replaced the clip or music was switched off meanwhile.
        if (src.clip == clip && GetGroupEnabled(SoundGroup.Music))
            src.Play();
    }

    /// <summary>
    /// Fades the music to volume over time; the music keeps playing even at a low volume.
    /// </summary>
    public void FadeMusic(float time, float volume)
    {
        if (_musicAudioSource != null)
            StartFade(_musicAudioSource, time, volume * _groupVolume[(int)SoundGroup.Music], 0f, false, false);
    }

    /// <summary>
    /// Fades src to targetVolume over fadeTime after delay; a fade to zero then stops the source, or
    /// pauses it when pause is set.
    /// </summary>
    public void FadeAudioSource(AudioSource src, float fadeTime = 0.5f, float targetVolume = 0f, float delay = 0f, bool pause = false)
    {
        if (src == null)
            return;
        StartFade(src, fadeTime, targetVolume * _groupVolume[(int)SoundGroup.Sound], delay, pause, true);
    }

    void StartFade(AudioSource src, float fadeTime, float targetVolume, float delay, bool pause, bool endAtZero)
    {
        StopFade(src);
        IEnumerator fade = FadeCor(src, fadeTime, targetVolume, delay, pause, endAtZero);
        _fades[src] = fade;
        StartCoroutine(fade);
    }

    void StopFade(AudioSource src)
    {
        IEnumerator fade;
        if (src != null && _fades.TryGetValue(src, out fade))
        {
            StopCoroutine(fade);
            _fades.Remove(src);
        }
    }

    IEnumerator FadeCor(AudioSource src, float fadeTime, float targetVolume, float delay, bool pause, bool endAtZero)
    {
        if (delay > 0f)
            yield return new WaitForSeconds(delay);

        float start = src.volume;
        float elapsed = 0f;
        while (elapsed < fadeTime && src != null)
        {
            src.volume = Mathf.Lerp(start, targetVolume, elapsed / fadeTime);
            yield return null;
            elapsed += Time.deltaTime;
        }
        if (src == null)
            yield break;

        src.volume = targetVolume;
        _fades.Remove(src);
        if (endAtZero && targetVolume <= 0f)
        {
            if (pause)
                src.Pause();
            else
                src.Stop();
        }
    }

    /// <summary>
    /// Moves a looping source's pitch from 'from' to 'to' over time.
    /// </summary>
    public void ChangePitchOfLoopingClip(AudioSource src, float from, float to, float time)
    {
        if (src != null)
            StartCoroutine(PitchCor(src, from, to, time));
    }

    IEnumerator PitchCor(AudioSource src, float from, float to, float time)
    {
        float elapsed = 0f;
        while (elapsed < time && src != null)
        {
            src.pitch = Mathf.Lerp(from, to, elapsed / time);
            yield return null;
            elapsed += Time.deltaTime;
        }
        if (src != null)
            src.pitch = to;
    }
}
