// Stand-in for the CUDLR remote console (namespace CUDLR), headless: the Server component opens no
// socket, and the Console only keeps the lines logged into it.
using System.Collections.Generic;
using UnityEngine;

namespace CUDLR
{
    /// <summary>The console's web server component; headless it serves nothing.</summary>
    public class Server : MonoBehaviour
    {
    }

    public static class Console
    {
        /// <summary>Lines logged into the console, oldest first.</summary>
        internal static readonly List<string> _lines = new List<string>();

        /// <summary>Keeps the line. Not echoed to Debug.Log: the game feeds this from its own Debug.Log capture.</summary>
        public static void Log(string p_line)
        {
            _lines.Add(p_line);
        }
    }
}
