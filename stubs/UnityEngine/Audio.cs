// Stand-in for the Unity engine's audio (UnityEngine, UnityEngine.Audio), headless: nothing is heard;
// an AudioSource keeps its settings and tracks its play position against Time.unscaledTime, so
// isPlaying/time follow the clip's length, pitch and loop flag.
namespace UnityEngine.Audio
{
    public class AudioMixerGroup : Object
    {
    }
}

namespace UnityEngine
{
    using UnityEngine.Audio;

    public class AudioClip : Object
    {
        public float length { get; private set; }
    }

    public class AudioSource : Behaviour
    {
        private bool _playing, _paused;
        private float _startTime, _pausedAt;
        private float _volume = 1f;

        public AudioClip clip;
        public float pitch = 1f;
        public bool loop;
        public bool mute;
        /// <summary>
        /// This class only stores playOnAwake and starts nothing by itself, whereas Unity plays the
        /// clip of an enabled source that has this flag set when it awakes.
        /// </summary>
        public bool playOnAwake = true;
        public AudioMixerGroup outputAudioMixerGroup;

        public float volume { get { return _volume; } set { _volume = Mathf.Clamp01(value); } }

        private float Elapsed { get { return ((_paused ? _pausedAt : Time.unscaledTime) - _startTime) * Mathf.Abs(pitch); } }

        public bool isPlaying
        {
            get
            {
                if (!_playing || _paused || clip == null) return false;
                if (!loop && Elapsed >= clip.length) _playing = false;
                return _playing;
            }
        }

        public float time
        {
            get
            {
                if (!_playing || clip == null || clip.length <= 0f) return 0f;
                float e = Elapsed;
                return loop ? e % clip.length : Mathf.Min(e, clip.length);
            }
            set
            {
                float now = _paused ? _pausedAt : Time.unscaledTime;
                _startTime = now - value / (pitch == 0f ? 1f : Mathf.Abs(pitch));
            }
        }

        public void Play()
        {
            _playing = true;
            _paused = false;
            _startTime = Time.unscaledTime;
        }

        public void Stop() { _playing = false; _paused = false; }

        public void Pause()
        {
            if (!_playing || _paused) return;
            _paused = true;
            _pausedAt = Time.unscaledTime;
        }

    }
}
