// Stand-in for the Unity engine's MonoBehaviour, ScriptableObject, coroutines and yield instructions
// (UnityEngine), headless: lifecycle messages are found by reflection and sent by EngineHost's frame loop;
// coroutines are real iterators resumed each frame by what they yielded.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public class YieldInstruction
    {
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float _seconds;
        public WaitForSeconds(float seconds) { _seconds = seconds; }
    }

    public sealed class WaitForEndOfFrame : YieldInstruction
    {
    }

    // Yielded, it is run like a nested iterator: the coroutine waits while keepWaiting is true.
    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current { get { return null; } }
        public bool MoveNext() { return keepWaiting; }
        public void Reset() { }
    }

    // Loads here finish at once; a coroutine that yields one resumes on the next frame.
    public class AsyncOperation : YieldInstruction
    {
        /// <summary>
        /// Unity's AsyncOperation also has allowSceneActivation, priority and a completed event;
        /// this one has none, so a caller cannot hold a load back.
        /// </summary>
        public bool isDone { get { return true; } }
        public float progress { get { return 1f; } }
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour _owner;
        internal IEnumerator _routine;
        internal string _name;
        internal readonly Stack<IEnumerator> _stack = new Stack<IEnumerator>();
        internal object _wait;
        internal int _waitFrame;
        internal bool _waitInEnd, _done;
        internal float _waitUntil;

        // Runs the iterator (and iterators it yields, nested) up to the next yield of something else.
        internal void Advance()
        {
            while (!_done)
            {
                if (_stack.Count == 0) { Finish(); return; }
                IEnumerator top = _stack.Peek();
                bool more;
                try { more = top.MoveNext(); }
                catch (Exception e) { _done = true; Debug.LogException(e); return; }
                if (_done) return;
                if (!more) { _stack.Pop(); continue; }
                object y = top.Current;
                if (y is IEnumerator) { _stack.Push((IEnumerator)y); continue; }
                _wait = y;
                _waitFrame = Time.frameCount;
                _waitInEnd = EngineHost._inEndOfFrame;
                if (y is WaitForSeconds) _waitUntil = Time.time + ((WaitForSeconds)y)._seconds;
                return;
            }
        }

        // Coroutines that yielded this one go on at once, as in Unity.
        private void Finish()
        {
            _done = true;
            foreach (Coroutine c in EngineHost._coroutines.ToArray())
                if (!c._done && c._wait == (object)this && Time.frameCount > c._waitFrame) c.Advance();
        }

        internal bool Ready(bool endOfFrame)
        {
            if (_wait is WaitForEndOfFrame) return endOfFrame && (Time.frameCount > _waitFrame || !_waitInEnd);
            if (endOfFrame || Time.frameCount <= _waitFrame) return false;
            if (_wait is WaitForSeconds) return Time.time >= _waitUntil;
            if (_wait is Coroutine) return ((Coroutine)_wait)._done;
            return true;
        }
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool _awoken, _started, _onEnableSent;

        internal void Activate()
        {
            if (!_awoken) { _awoken = true; EngineHost.Send(this, "Awake"); }
            if (_enabled && !_onEnableSent && !_destroyed && _go._activeInHierarchy) { _onEnableSent = true; EngineHost.Send(this, "OnEnable"); }
        }

        internal void Deactivate()
        {
            if (_onEnableSent) { _onEnableSent = false; EngineHost.Send(this, "OnDisable"); }
            StopAllCoroutines();
        }

        internal override void EnabledChanged()
        {
            if (!_awoken || _go == null || !_go._activeInHierarchy) return;
            if (_enabled) Activate();
            else if (_onEnableSent) { _onEnableSent = false; EngineHost.Send(this, "OnDisable"); }
        }

        public Coroutine StartCoroutine(IEnumerator routine) { return Begin(routine, null); }
        public Coroutine StartCoroutine(string methodName) { return StartCoroutine(methodName, null); }

        public Coroutine StartCoroutine(string methodName, object value)
        {
            MethodInfo m = EngineHost.FindMethod(GetType(), methodName, true);
            if (m == null) { Debug.LogError("Coroutine '" + methodName + "' couldn't be started!"); return null; }
            return Begin((IEnumerator)m.Invoke(this, m.GetParameters().Length == 0 ? null : new object[] { value }), methodName);
        }

        private Coroutine Begin(IEnumerator routine, string name)
        {
            if (routine == null) { Debug.LogError("StartCoroutine: routine is null"); return null; }
            if (_go == null || !_go._activeInHierarchy || _destroyed)
            {
                Debug.LogError("StartCoroutine: game object '" + (_go == null ? "?" : _go.name) + "' is inactive, coroutine not started");
                return null;
            }
            Coroutine c = new Coroutine { _owner = this, _routine = routine, _name = name };
            c._stack.Push(routine);
            EngineHost._coroutines.Add(c);
            c.Advance();
            return c;
        }

        public void StopCoroutine(IEnumerator routine) { Stop(c => c._routine == routine); }
        public void StopCoroutine(Coroutine routine) { if (routine != null && routine._owner == this) routine._done = true; }
        public void StopCoroutine(string methodName) { Stop(c => c._name == methodName); }
        public void StopAllCoroutines() { Stop(c => true); }

        private void Stop(Predicate<Coroutine> match)
        {
            foreach (Coroutine c in EngineHost._coroutines) if (c._owner == (object)this && match(c)) c._done = true;
        }

        public void Invoke(string methodName, float time)
        {
            EngineHost._invokes.Add(new EngineHost.Invocation { _target = this, _method = methodName, _due = Time.time + time });
        }

        public void CancelInvoke(string methodName)
        {
            EngineHost._invokes.RemoveAll(i => i._target == (object)this && i._method == methodName);
        }
    }

    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject
        {
            T so = (T)Cloner.New(typeof(T));
            EngineHost.Send(so, "Awake");
            EngineHost.Send(so, "OnEnable");
            return so;
        }
    }
}
