// Stand-in for the Unity engine's ParticleSystem and Animator (UnityEngine), headless: they keep the
// play state and settings the game sets and reads; no particles are simulated, no clips animated.
using System.Collections.Generic;

namespace UnityEngine
{
    public class ParticleSystem : Component
    {
        private bool _playing;

        public float emissionRate = 10f;
        public Color startColor = Color.white;
        public float startLifetime = 5f;
        public float playbackSpeed = 1f;
        public float time;
        public int particleCount { get; private set; }

        public bool isPlaying { get { return _playing; } }

        // Like Unity, these act on child particle systems too by default.
        private ParticleSystem[] Systems(bool withChildren)
        {
            return withChildren ? GetComponentsInChildren<ParticleSystem>() : new ParticleSystem[] { this };
        }

        public void Play(bool withChildren = true)
        {
            foreach (ParticleSystem p in Systems(withChildren)) p._playing = true;
        }

        public void Stop(bool withChildren = true)
        {
            foreach (ParticleSystem p in Systems(withChildren)) p._playing = false;
        }

        public void Clear(bool withChildren = true)
        {
            foreach (ParticleSystem p in Systems(withChildren)) p.particleCount = 0;
        }

        public void Simulate(float t, bool withChildren = true, bool restart = true)
        {
            foreach (ParticleSystem p in Systems(withChildren))
            {
                p.time = restart ? t : p.time + t;
                p._playing = false;
            }
        }

        public void Emit(int count) { particleCount += count; }
    }

    public class Animator : Behaviour
    {
        private readonly HashSet<int> _triggers = new HashSet<int>();

        public int currentStateHash { get; private set; }

        // Unity hashes state and parameter names to ints; any stable string hash serves headless.
        public static int StringToHash(string name)
        {
            unchecked
            {
                int h = (int)2166136261;
                foreach (char c in name) h = (h ^ c) * 16777619;
                return h;
            }
        }

        public void Play(string stateName, int layer = -1, float normalizedTime = float.NegativeInfinity)
        {
            Play(StringToHash(stateName), layer, normalizedTime);
        }

        public void Play(int stateNameHash, int layer = -1, float normalizedTime = float.NegativeInfinity)
        {
            currentStateHash = stateNameHash;
        }

        public void SetTrigger(string name) { SetTrigger(StringToHash(name)); }
        public void SetTrigger(int id) { _triggers.Add(id); }
    }
}
