// Stand-in for the Unity engine's colliders and Physics settings, the Android Java bridge and
// UnityEngine.SocialPlatforms, headless: colliders and Physics keep what the game sets (no simulation);
// there is no Java VM, so Java objects construct but every call or field read gives default(T).
using System;

namespace UnityEngine
{
    public class Collider : Component
    {
        public bool enabled = true;
    }

    public class BoxCollider : Collider
    {
        public Vector3 center;
        public Vector3 size = Vector3.one;
    }

    public static class Physics
    {
        public static Vector3 gravity = new Vector3(0f, -9.81f, 0f);
        public static float bounceThreshold = 2f;
        public static float sleepThreshold = 0.005f;
        public static int solverIterationCount = 6;
    }

    public delegate void AndroidJavaRunnable();

    public class AndroidJavaObject : IDisposable
    {
        protected AndroidJavaObject() { }
        public AndroidJavaObject(string className, params object[] args) { }

        public T Call<T>(string methodName, params object[] args) { return default(T); }
        public void Call(string methodName, params object[] args) { }
        public T CallStatic<T>(string methodName, params object[] args) { return default(T); }
        public void CallStatic(string methodName, params object[] args) { }
        public T Get<T>(string fieldName) { return default(T); }
        public T GetStatic<T>(string fieldName) { return default(T); }
        public void Dispose() { }
    }

    public class AndroidJavaClass : AndroidJavaObject
    {
        public AndroidJavaClass(string className) { }
    }
}

// The game imports this namespace but uses nothing of it; a type keeps the namespace visible.
namespace UnityEngine.SocialPlatforms
{
    internal static class NamespaceMarker
    {
    }
}
