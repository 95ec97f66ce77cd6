// Stand-in for the DOTween tweening library (DG.Tweening), headless: its tweens run on the HOTween
// stand-in's engine (same runner, timeline and easing), driven through getter/setter delegates.
using System;
using Holoville.HOTween;
using UnityEngine;
using HTweener = Holoville.HOTween.Tweener;

namespace DG.Tweening
{
    public delegate void TweenCallback();

    public enum Ease { Linear, InCubic }

    public class Tween
    {
        internal readonly HTweener _tw;

        internal Tween(HTweener p_tw)
        {
            _tw = p_tw;
        }

        public Tween SetEase(Ease p_ease)
        {
            _tw._ease = p_ease == Ease.InCubic ? EaseType.EaseInCubic : EaseType.Linear;
            return this;
        }

        public Tween SetDelay(float p_delay)
        {
            _tw._delay = p_delay;
            return this;
        }

        public Tween OnStart(TweenCallback p_action)
        {
            _tw._onStart = () => p_action();
            return this;
        }

        public Tween OnComplete(TweenCallback p_action)
        {
            _tw._onComplete = () => p_action();
            return this;
        }
    }

    public class Tweener : Tween
    {
        internal Tweener(HTweener p_tw) : base(p_tw) { }
    }

    public static class DOTween
    {
        /// <summary>Tweens whatever the getter reads and the setter writes to p_endValue; eases OutQuad unless set.</summary>
        public static Tweener To<T>(Core.DOGetter<T> p_getter, Core.DOSetter<T> p_setter, T p_endValue, float p_duration)
        {
            return Make(null, () => p_getter(), v => p_setter((T)v), typeof(T), p_endValue, p_duration);
        }

        internal static Tweener Make(object p_target, Func<object> p_get, Action<object> p_set, Type p_type, object p_end, float p_duration)
        {
            var tw = HOTween.Add(new HTweener(p_target, p_duration, new TweenParms().Ease(EaseType.EaseOutQuad), false));
            tw._props.Add(new HTweener.TweenProp { name = "value", type = p_type, get = p_get, set = p_set, value = p_end });
            return new Tweener(tw);
        }
    }

    public static class ShortcutExtensions
    {
        /// <summary>Moves the transform's localPosition; the tween dies quietly with the transform.</summary>
        public static Tweener DOLocalMove(this Transform p_target, Vector3 p_endValue, float p_duration, bool snapping = false)
        {
            return DOTween.Make(p_target, () => p_target.localPosition, v => p_target.localPosition = (Vector3)v, typeof(Vector3), p_endValue, p_duration);
        }
    }
}

namespace DG.Tweening.Core
{
    public delegate T DOGetter<out T>();
    public delegate void DOSetter<in T>(T pNewValue);
}

// The game imports these two namespaces but uses nothing from them; a namespace needs a type to exist.
namespace DG.Tweening.Core.Surrogates
{
    internal static class NamespaceMarker { }
}

namespace DG.Tweening.Plugins.Options
{
    internal static class NamespaceMarker { }
}
