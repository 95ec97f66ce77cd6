// Stand-in for HOTween's tweens (Holoville.HOTween: ABSTweenComponent, Tweener, Sequence), headless:
// the timeline (delay, loops, callbacks, completion) and the tweener that sets its target's values.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using Holoville.HOTween.Core;
using Holoville.HOTween.Plugins;

namespace Holoville.HOTween
{
    /// <summary>Timeline shared by tweeners and sequences. Goto(time) moves it and fires its callbacks.</summary>
    public abstract class ABSTweenComponent
    {
        internal float _duration, _delay, _time;
        internal int _loops = 1, _loopsDone;
        internal LoopType _loopType;
        internal bool _started, _startFired, _isComplete, _destroyed, _paused, _autoKill = true;
        internal Sequence _owner;
        internal TweenDelegate.TweenCallback _onStart, _onUpdate, _onStepComplete, _onComplete;
        internal TweenDelegate.TweenCallbackWParms _onStartW, _onCompleteW;
        internal object[] _onStartParms, _onCompleteParms;

        public bool isComplete { get { return _isComplete; } }

        /// <summary>True once killed, or once completed when it kills itself on completion.</summary>
        public bool destroyed { get { return _destroyed; } }

        /// <summary>Delay plus all loops; endless loops count once (only matters inside a sequence).</summary>
        internal float FullLength { get { return _delay + _duration * Math.Max(1, _loops); } }

        internal virtual void Startup() { }

        internal abstract void Apply(float p_loopTime);

        internal virtual bool TargetGone() { return false; }

        /// <summary>Stops here; OnComplete does not fire.</summary>
        public virtual void Kill()
        {
            _destroyed = true;
        }

        /// <summary>Jumps to the end and fires OnComplete. Endless loops have no end, so nothing happens.</summary>
        public void Complete()
        {
            if (_destroyed || _isComplete || _loops < 0)
            {
                return;
            }
            Goto(FullLength);
        }

        /// <summary>For coroutines: runs until this completes or is killed.</summary>
        public IEnumerator WaitForCompletion()
        {
            while (!_isComplete && !_destroyed)
            {
                yield return null;
            }
        }

        internal void Goto(float p_time)
        {
            if (_destroyed)
            {
                return;
            }
            if (TargetGone())
            {
                _destroyed = true;
                return;
            }
            float t = _loops > 0 ? Math.Min(p_time, FullLength) : p_time;
            if (t < _delay && !_started)
            {
                _time = t;
                return;
            }
            t = Math.Max(0f, t);
            if (_startFired && t == _time)
            {
                return;
            }
            _time = t;
            if (!_started)
            {
                Startup();
            }
            if (!_startFired && t >= _delay)
            {
                _startFired = true;
                Fire(_onStart, _onStartW, _onStartParms);
                if (_destroyed)
                {
                    return;
                }
            }
            float lt = Math.Max(0f, t - _delay);
            bool done = _duration <= 0f || (_loops > 0 && lt >= _duration * _loops);
            int loop = done ? Math.Max(1, _loops) - 1 : (int)(lt / _duration);
            float pos = done ? _duration : lt - loop * _duration;
            if (loop < _loopsDone)
            {
                _loopsDone = loop;
            }
            else if (loop > _loopsDone)
            {
                // Ends the loop that was running before going on into the new one.
                Apply(_loopType == LoopType.Yoyo && _loopsDone % 2 == 1 ? 0f : _duration);
            }
            Apply(_loopType == LoopType.Yoyo && loop % 2 == 1 ? _duration - pos : pos);
            Fire(_onUpdate, null, null);
            while (_loopsDone < loop && !_destroyed)
            {
                _loopsDone++;
                Fire(_onStepComplete, null, null);
            }
            if (!done)
            {
                _isComplete = false;
            }
            else if (!_isComplete && !_destroyed)
            {
                _isComplete = true;
                if (_owner == null && _autoKill)
                {
                    Kill();
                }
                Fire(_onStepComplete, null, null);
                Fire(_onComplete, _onCompleteW, _onCompleteParms);
            }
        }

        void Fire(TweenDelegate.TweenCallback p_cb, TweenDelegate.TweenCallbackWParms p_cbW, object[] p_parms)
        {
            if (p_cb != null)
            {
                p_cb();
            }
            if (p_cbW != null)
            {
                p_cbW(new TweenEvent(this, p_parms));
            }
        }
    }

    /// <summary>Moves named fields or properties of one target from their start to their end values.</summary>
    public class Tweener : ABSTweenComponent
    {
        internal class TweenProp
        {
            public string name;
            public Type type;
            public Func<object> get;
            public Action<object> set;
            public object value;
            public bool relative;
            public ABSTweenPlugin plug;
        }

        internal readonly object _target;
        internal readonly List<TweenProp> _props = new List<TweenProp>();
        internal EaseType _ease;
        internal float _overshoot;
        readonly bool _isFrom;

        internal Tweener(object p_target, float p_duration, TweenParms p, bool p_isFrom)
        {
            _target = p_target;
            _duration = p_duration;
            _isFrom = p_isFrom;
            _ease = p._ease;
            _overshoot = p._overshoot;
            _delay = p._delay;
            _loops = p._loops;
            _loopType = p._loopType;
            _onStart = p._onStart;
            _onStartW = p._onStartW;
            _onStartParms = p._onStartParms;
            _onUpdate = p._onUpdate;
            _onStepComplete = p._onStepComplete;
            _onComplete = p._onComplete;
            _onCompleteW = p._onCompleteW;
            _onCompleteParms = p._onCompleteParms;
            foreach (var spec in p._props)
            {
                var prop = Bind(p_target, spec.name);
                if (prop == null)
                {
                    UnityEngine.Debug.LogWarning("HOTween: " + (p_target == null ? "null" : p_target.GetType().Name)
                        + " has no field or property \"" + spec.name + "\" to tween");
                    continue;
                }
                prop.value = spec.value;
                prop.relative = spec.relative;
                _props.Add(prop);
            }
        }

        /// <summary>A writable field or property of the target, public or not, looked up by name.</summary>
        static TweenProp Bind(object p_target, string p_name)
        {
            const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
            for (Type t = p_target == null ? null : p_target.GetType(); t != null; t = t.BaseType)
            {
                PropertyInfo pi = t.GetProperty(p_name, flags);
                if (pi != null && pi.CanRead && pi.CanWrite)
                {
                    return new TweenProp { name = p_name, type = pi.PropertyType, get = () => pi.GetValue(p_target), set = v => pi.SetValue(p_target, v) };
                }
                FieldInfo fi = t.GetField(p_name, flags);
                if (fi != null)
                {
                    return new TweenProp { name = p_name, type = fi.FieldType, get = () => fi.GetValue(p_target), set = v => fi.SetValue(p_target, v) };
                }
            }
            return null;
        }

        internal override bool TargetGone()
        {
            return _target is UnityEngine.Object o && o == null;
        }

        /// <summary>Reads the start values (when the delay ends, or at once for From).</summary>
        internal override void Startup()
        {
            _started = true;
            foreach (var p in _props)
            {
                if (p.plug == null)
                {
                    p.plug = p.value is ABSTweenPlugin plug ? plug.Copy()
                        : (p.type == typeof(UnityEngine.Quaternion) ? PlugQuaternion.FromValue(p.value) : new PlugValue(p.value));
                    p.plug._relative |= p.relative;
                }
                p.plug.Startup(p.get());
            }
            if (HOTween._overwrite && _owner == null)
            {
                HOTween.Overwrite(this);
            }
        }

        internal override void Apply(float p_loopTime)
        {
            float f = _duration > 0f ? p_loopTime / _duration : 1f;
            foreach (var p in _props.ToArray())
            {
                float e = EaseFunc.Get(p.plug._ease ?? _ease, f, _overshoot);
                p.set(p.plug.Evaluate(_isFrom ? 1f - e : e, p.type));
            }
        }
    }

    /// <summary>Tweens played one after another; created paused, Play starts it.</summary>
    public class Sequence : ABSTweenComponent
    {
        readonly List<KeyValuePair<float, ABSTweenComponent>> _items = new List<KeyValuePair<float, ABSTweenComponent>>();
        float _lastPos;

        public bool autoKillOnComplete
        {
            get { return _autoKill; }
            set { _autoKill = value; }
        }

        public Sequence(SequenceParms p)
        {
            _loops = p._loops;
            _loopType = p._loopType;
            _onComplete = p._onComplete;
            _paused = true;
            HOTween.Add(this);
        }

        /// <summary>Adds a tween at the end; the sequence plays it from then on.</summary>
        public void Append(ABSTweenComponent p_tween)
        {
            // Unlike HOTween's Sequence.Append, which returns the sequence's new duration, this
            // one returns nothing. This stub's Sequence also has no Insert, Prepend or
            // AppendInterval, which HOTween's has.
            HOTween.Remove(p_tween);
            p_tween._owner = this;
            _items.Add(new KeyValuePair<float, ABSTweenComponent>(_duration, p_tween));
            _duration += p_tween.FullLength;
        }

        public void Play()
        {
            _paused = false;
        }

        public override void Kill()
        {
            base.Kill();
            foreach (var item in _items)
            {
                item.Value.Kill();
            }
        }

        internal override void Apply(float p_loopTime)
        {
            // Going forward the children run in order, going back in reverse, so the one at the
            // current time is applied last.
            bool forward = p_loopTime >= _lastPos;
            _lastPos = p_loopTime;
            for (int i = 0; i < _items.Count; i++)
            {
                var item = _items[forward ? i : _items.Count - 1 - i];
                item.Value.Goto(p_loopTime - item.Key);
            }
        }
    }
}
