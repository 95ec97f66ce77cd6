// Stand-in for the Unity engine's Application, Debug, SystemInfo and Network (UnityEngine) and the
// UnityEngine.SceneManagement namespace, headless: logs go to the console and to
// Application.logMessageReceived; paths are real folders; there are no scenes, so level loads only log.
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;

namespace UnityEngine
{
    public enum LogType { Error = 0, Assert = 1, Warning = 2, Log = 3, Exception = 4 }

    public enum RuntimePlatform { OSXPlayer = 1, WindowsPlayer = 2, LinuxPlayer = 13 }

    public enum NetworkReachability { NotReachable = 0, ReachableViaCarrierDataNetwork = 1, ReachableViaLocalAreaNetwork = 2 }

    public static class Application
    {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);

        public static event LogCallback logMessageReceived;
        private static bool _inLogCallback;

        public static bool isPlaying { get { return true; } }
        // The desktop player of the machine the host runs on.
        public static RuntimePlatform platform
        {
            get
            {
                return OperatingSystem.IsWindows() ? RuntimePlatform.WindowsPlayer
                    : OperatingSystem.IsMacOS() ? RuntimePlatform.OSXPlayer : RuntimePlatform.LinuxPlayer;
            }
        }
        public static int targetFrameRate { get; set; } = -1;
        // Settable so a host can model going offline.
        public static NetworkReachability internetReachability { get; set; } = NetworkReachability.ReachableViaLocalAreaNetwork;

        /// <summary>
        /// Unity places this under a per-company and per-product folder; this stub reads
        /// UNITY_PERSISTENT_DATA_PATH, else uses unity-persistent under the temp folder, and
        /// creates the folder on each read.
        /// </summary>
        public static string persistentDataPath
        {
            get
            {
                string p = Environment.GetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH");
                if (string.IsNullOrEmpty(p)) p = Path.Combine(Path.GetTempPath(), "unity-persistent");
                Directory.CreateDirectory(p);
                return p;
            }
        }

        public static string dataPath { get { return AppContext.BaseDirectory.TrimEnd('/', '\\'); } }
        public static string streamingAssetsPath { get { return Path.Combine(dataPath, "StreamingAssets"); } }

        /// <summary>
        /// Only logs the URL; Unity opens it with the system's default handler.
        /// </summary>
        public static void OpenURL(string url) { Debug.Log("Application.OpenURL: " + url); }

        /// <summary>
        /// Unlike Unity, which closes the player, this only sets EngineHost.QuitRequested and sends
        /// OnApplicationQuit to awoken, live, active behaviours; a later call only logs.
        /// </summary>
        public static void Quit()
        {
            Debug.Log("Application.Quit()");
            if (EngineHost.QuitRequested) return;
            EngineHost.QuitRequested = true;
            foreach (MonoBehaviour b in EngineHost._behaviours.ToArray()) if (b._awoken && !b._destroyed && b._go._activeInHierarchy) EngineHost.Send(b, "OnApplicationQuit");
        }

        public static AsyncOperation LoadLevelAsync(int index)
        {
            Debug.Log("Application.LoadLevelAsync(" + index + "): no scenes headless");
            Time._levelLoadTime = Time._time;
            return new AsyncOperation();
        }

        public static void LoadLevelAdditive(string name) { Debug.Log("Application.LoadLevelAdditive(" + name + "): no scenes headless"); }

        internal static void RaiseLog(string condition, string stackTrace, LogType type)
        {
            if (_inLogCallback || logMessageReceived == null) return;
            _inLogCallback = true;
            try { logMessageReceived(condition, stackTrace, type); }
            catch (Exception e) { Console.Error.WriteLine("Exception in a log callback: " + e); }
            finally { _inLogCallback = false; }
        }

        internal static void ResetState() { logMessageReceived = null; targetFrameRate = -1; }
    }

    public static class Debug
    {
        public static void Log(object message) { Write(LogType.Log, Str(message), ""); }
        public static void Log(object message, Object context) { Log(message); }
        public static void LogWarning(object message) { Write(LogType.Warning, Str(message), ""); }
        public static void LogWarning(object message, Object context) { LogWarning(message); }
        public static void LogError(object message) { Write(LogType.Error, Str(message), Environment.StackTrace); }
        public static void LogError(object message, Object context) { LogError(message); }
        public static void LogErrorFormat(string format, params object[] args) { LogError(string.Format(format, args)); }
        public static void LogException(Exception exception) { Write(LogType.Exception, exception.GetType().Name + ": " + exception.Message, exception.StackTrace ?? ""); }
        public static void LogException(Exception exception, Object context) { LogException(exception); }

        private static string Str(object o) { return o == null ? "Null" : o.ToString(); }

        private static void Write(LogType type, string message, string stackTrace)
        {
            if (type == LogType.Log) Console.WriteLine(message);
            else if (type == LogType.Warning) Console.WriteLine("Warning: " + message);
            else Console.Error.WriteLine(type + ": " + message + (type == LogType.Exception ? "\n" + stackTrace : ""));
            Application.RaiseLog(message, stackTrace, type);
        }
    }

    public static class SystemInfo
    {
        /// <summary>
        /// A fixed string here; Unity reports the device's model.
        /// </summary>
        public static string deviceModel { get { return "Headless"; } }
        public static string operatingSystem { get { return RuntimeInformation.OSDescription; } }
        // Stable for a machine and user, like Unity's hardware-derived id; the host may set another
        // with UNITY_DEVICE_ID (a second device).
        public static string deviceUniqueIdentifier
        {
            get
            {
                string id = Environment.GetEnvironmentVariable("UNITY_DEVICE_ID");
                if (!string.IsNullOrEmpty(id)) return id;
                byte[] h = SHA1.HashData(Encoding.UTF8.GetBytes(Environment.MachineName + "/" + Environment.UserName));
                return Convert.ToHexString(h).ToLowerInvariant();
            }
        }
    }

    public struct NetworkPlayer
    {
        /// <summary>
        /// Always the loopback address here, whatever the machine's network; Unity reported the
        /// player's address.
        /// </summary>
        public string ipAddress { get { return "127.0.0.1"; } }
    }

    public static class Network
    {
        public static NetworkPlayer player { get { return new NetworkPlayer(); } }
    }
}

namespace UnityEngine.SceneManagement
{
    // The game imports this namespace without naming anything in it; there are no scenes headless.
    public static class SceneManager
    {
    }
}
