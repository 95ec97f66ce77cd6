// Stand-in for the HOTween tweening library (Holoville.HOTween), headless: a small working tween
// engine. Tweens move a target's named field or property by reflection and are stepped each frame
// by a hidden runner object (a MonoBehaviour) using Time.deltaTime.
using System;
using System.Collections.Generic;
using Holoville.HOTween.Core;
using UnityEngine;

namespace Holoville.HOTween
{
    public enum EaseType
    {
        Linear, EaseInSine, EaseOutSine, EaseInQuad, EaseOutQuad, EaseInOutQuad, EaseInCubic, EaseOutCubic,
        EaseInOutCubic, EaseOutQuart, EaseInQuint, EaseOutQuint, EaseInOutQuint, EaseOutCirc, EaseOutBack
    }

    public enum LoopType { Restart, Yoyo }

    public enum PathType { Curved }

    public enum UpdateType { Update }

    /// <summary>Argument of the callbacks that take one: the tween that fired and the extra params.</summary>
    public class TweenEvent
    {
        public readonly ABSTweenComponent tween;
        public readonly object[] parms;

        internal TweenEvent(ABSTweenComponent p_tween, object[] p_parms)
        {
            tween = p_tween;
            parms = p_parms;
        }
    }

    public static class HOTween
    {
        public static EaseType defEaseType = EaseType.EaseInOutCubic;
        public static UpdateType defUpdateType = UpdateType.Update;

        internal static bool _overwrite;
        static readonly List<ABSTweenComponent> _tweens = new List<ABSTweenComponent>();
        static TweenRunner _runner;

        public static void Init(bool p_permanentInstance, bool p_renameInstance, bool p_allowOverwriteManager)
        {
            EnsureRunner();
        }

        /// <summary>Newer tweens take over the properties that older running tweens of the same target still animate.</summary>
        public static void EnableOverwriteManager(bool p_logWarnings)
        {
            _overwrite = true;
        }

        public static Tweener To(object p_target, float p_duration, TweenParms p_parms)
        {
            return Add(new Tweener(p_target, p_duration, p_parms, false));
        }

        public static Tweener To(object p_target, float p_duration, string p_propName, object p_endVal)
        {
            return To(p_target, p_duration, new TweenParms().Prop(p_propName, p_endVal));
        }

        /// <summary>Tweens from the given values back to the target's current ones; the target jumps to them at once.</summary>
        public static Tweener From(object p_target, float p_duration, TweenParms p_parms)
        {
            var tw = Add(new Tweener(p_target, p_duration, p_parms, true));
            tw.Startup();
            tw.Apply(0f);
            return tw;
        }

        /// <summary>Kills the given tween or sequence, or every tween of the given target. No OnComplete fires.</summary>
        public static void Kill(object p_target)
        {
            if (p_target is ABSTweenComponent c)
            {
                c.Kill();
                return;
            }
            foreach (var t in _tweens)
            {
                if (t is Tweener tw && tw._target != null && ReferenceEquals(tw._target, p_target))
                {
                    tw.Kill();
                }
            }
        }

        internal static T Add<T>(T p_tween) where T : ABSTweenComponent
        {
            EnsureRunner();
            _tweens.Add(p_tween);
            return p_tween;
        }

        internal static void Remove(ABSTweenComponent p_tween)
        {
            _tweens.Remove(p_tween);
        }

        /// <summary>Overwrite manager: the starting tweener takes its properties away from older running ones.</summary>
        internal static void Overwrite(Tweener p_new)
        {
            foreach (var t in _tweens)
            {
                if (t != p_new && t is Tweener old && old._started && !old._isComplete && !old._destroyed
                    && ReferenceEquals(old._target, p_new._target) && old._props.Count > 0)
                {
                    old._props.RemoveAll(p => p_new._props.Exists(n => n.name == p.name));
                    if (old._props.Count == 0)
                    {
                        old.Kill();
                    }
                }
            }
        }

        static void EnsureRunner()
        {
            if (_runner != null)
            {
                return;
            }
            if (!ReferenceEquals(_runner, null))
            {
                // The runner was destroyed (scene torn down): its tweens go with it.
                _tweens.Clear();
            }
            var go = new GameObject("HOTween");
            UnityEngine.Object.DontDestroyOnLoad(go);
            _runner = go.AddComponent<TweenRunner>();
        }

        internal static void Step(float p_dt)
        {
            foreach (var t in _tweens.ToArray())
            {
                if (!t._destroyed && !t._paused)
                {
                    try
                    {
                        t.Goto(t._time + p_dt);
                    }
                    catch (Exception e)
                    {
                        // A failing tween (or callback) is dropped so it cannot hold up the others.
                        t._destroyed = true;
                        Debug.LogException(e);
                    }
                }
            }
            _tweens.RemoveAll(t => t._destroyed);
        }
    }

    /// <summary>Settings of one tweener, filled fluently and read when HOTween.To/From creates it.</summary>
    public class TweenParms
    {
        internal struct PropSpec
        {
            public string name;
            public object value;
            public bool relative;
        }

        internal readonly List<PropSpec> _props = new List<PropSpec>();
        internal EaseType _ease = HOTween.defEaseType;
        internal float _overshoot = 1.70158f;
        internal float _delay;
        internal int _loops = 1;
        internal LoopType _loopType;
        internal TweenDelegate.TweenCallback _onStart, _onUpdate, _onStepComplete, _onComplete;
        internal TweenDelegate.TweenCallbackWParms _onStartW, _onCompleteW;
        internal object[] _onStartParms, _onCompleteParms;

        /// <summary>p_endVal: the end value, or a plug-in (PlugVector3Path, PlugQuaternion).</summary>
        public TweenParms Prop(string p_propName, object p_endVal)
        {
            return Prop(p_propName, p_endVal, false);
        }

        public TweenParms Prop(string p_propName, object p_endVal, bool p_isRelative)
        {
            _props.Add(new PropSpec { name = p_propName, value = p_endVal, relative = p_isRelative });
            return this;
        }

        public TweenParms Ease(EaseType p_easeType)
        {
            _ease = p_easeType;
            return this;
        }

        /// <summary>p_overshoot: how far EaseOutBack goes past the end (1.70158 by default).</summary>
        public TweenParms Ease(EaseType p_easeType, float p_overshoot)
        {
            _ease = p_easeType;
            _overshoot = p_overshoot;
            return this;
        }

        public TweenParms Delay(float p_delay)
        {
            _delay = p_delay;
            return this;
        }

        /// <summary>p_loops: number of loops, -1 for endless.</summary>
        public TweenParms Loops(int p_loops, LoopType p_loopType)
        {
            _loops = p_loops;
            _loopType = p_loopType;
            return this;
        }

        public TweenParms OnStart(TweenDelegate.TweenCallback p_function)
        {
            _onStart = p_function;
            return this;
        }

        public TweenParms OnUpdate(TweenDelegate.TweenCallback p_function)
        {
            _onUpdate = p_function;
            return this;
        }

        /// <summary>Fires at the end of each loop.</summary>
        public TweenParms OnStepComplete(TweenDelegate.TweenCallback p_function)
        {
            _onStepComplete = p_function;
            return this;
        }

        public TweenParms OnComplete(TweenDelegate.TweenCallback p_function)
        {
            _onComplete = p_function;
            return this;
        }
    }

    /// <summary>
    /// The callback forms that get a TweenEvent. Extension methods, so that a parameterless
    /// `delegate { }` binds to the instance form without params instead of being ambiguous.
    /// </summary>
    public static class TweenParmsCallbacks
    {
        public static TweenParms OnStart(this TweenParms p, TweenDelegate.TweenCallbackWParms p_function, params object[] p_funcParms)
        {
            p._onStartW = p_function;
            p._onStartParms = p_funcParms;
            return p;
        }

        public static TweenParms OnComplete(this TweenParms p, TweenDelegate.TweenCallbackWParms p_function, params object[] p_funcParms)
        {
            p._onCompleteW = p_function;
            p._onCompleteParms = p_funcParms;
            return p;
        }
    }

    public class SequenceParms
    {
        internal int _loops = 1;
        internal LoopType _loopType;
        internal TweenDelegate.TweenCallback _onComplete;

        public SequenceParms Loops(int p_loops, LoopType p_loopType)
        {
            _loops = p_loops;
            _loopType = p_loopType;
            return this;
        }

        public SequenceParms OnComplete(TweenDelegate.TweenCallback p_function)
        {
            _onComplete = p_function;
            return this;
        }
    }
}

namespace Holoville.HOTween.Core
{
    public static class TweenDelegate
    {
        public delegate void TweenCallback();
        public delegate void TweenCallbackWParms(TweenEvent p_callbackData);
    }

    /// <summary>The hidden object whose Update steps every tween.</summary>
    internal sealed class TweenRunner : MonoBehaviour
    {
        void Update()
        {
            HOTween.Step(Time.deltaTime);
        }
    }

    /// <summary>Easing curves: map the elapsed fraction 0..1 to the eased fraction.</summary>
    internal static class EaseFunc
    {
        internal static float Get(EaseType p_ease, float t, float p_overshoot)
        {
            switch (p_ease)
            {
                case EaseType.EaseInSine: return 1f - (float)Math.Cos(t * Math.PI / 2);
                case EaseType.EaseOutSine: return (float)Math.Sin(t * Math.PI / 2);
                case EaseType.EaseInQuad: return In(t, 2);
                case EaseType.EaseOutQuad: return Out(t, 2);
                case EaseType.EaseInOutQuad: return InOut(t, 2);
                case EaseType.EaseInCubic: return In(t, 3);
                case EaseType.EaseOutCubic: return Out(t, 3);
                case EaseType.EaseInOutCubic: return InOut(t, 3);
                case EaseType.EaseOutQuart: return Out(t, 4);
                case EaseType.EaseInQuint: return In(t, 5);
                case EaseType.EaseOutQuint: return Out(t, 5);
                case EaseType.EaseInOutQuint: return InOut(t, 5);
                case EaseType.EaseOutCirc: return (float)Math.Sqrt(1 - (t - 1) * (t - 1));
                case EaseType.EaseOutBack:
                    float u = t - 1;
                    return u * u * ((p_overshoot + 1) * u + p_overshoot) + 1;
                default: return t;
            }
        }

        static float In(float t, int n) { return (float)Math.Pow(t, n); }

        static float Out(float t, int n) { return 1f - (float)Math.Pow(1 - t, n); }

        static float InOut(float t, int n)
        {
            return t < 0.5f ? (float)Math.Pow(2, n - 1) * In(t, n) : 1f - (float)Math.Pow(2 - 2 * t, n) / 2;
        }
    }
}
