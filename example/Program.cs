// The start: a headless player. It builds the boot scene (BootScene), steps the engine's player loop
// at a fixed frame time paced to real time, and passes the player's input in from stdin, one
// command a line: key <KeyCode> | click <GameObject name> | send <Component> <Method> [argument] |
// wait <seconds> | quit. Input is taken once the game is fully loaded.
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Threading;
using UnityEngine;
using UnityEngine.EventSystems;

public static class Program
{
	private const float FRAME = 1f / 30f;
	private const float LINGER = 3f;      // seconds run on after the last input (or FULLY LOADED) once stdin ends
	private const float LOAD_TIMEOUT = 300f;

	private static readonly ConcurrentQueue<string> _input = new ConcurrentQueue<string>();
	private static volatile bool _inputEnded;

	public static int Main()
	{
		if (string.IsNullOrEmpty(Environment.GetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH")))
		{
			string home = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile);
			string dir = string.IsNullOrEmpty(home) ? Path.Combine(Path.GetTempPath(), "slots-example") : Path.Combine(home, ".local", "share", "slots-example");
			Environment.SetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH", dir);
		}
		Say("save folder " + Application.persistentDataPath + ", server " + (Environment.GetEnvironmentVariable("GAME_SERVER_URL") ?? "(default)"));

		new Thread(ReadInput) { IsBackground = true }.Start();
		BootScene.Build();

		Stopwatch clock = Stopwatch.StartNew();
		long frames = 0;
		float waitUntil = 0f, lastActivity = 0f;
		bool loaded = false;
		while (true)
		{
			EngineHost.Step(FRAME);
			frames++;
			double ahead = frames * FRAME - clock.Elapsed.TotalSeconds;
			if (ahead > 0) Thread.Sleep(TimeSpan.FromSeconds(ahead));

			if (EngineHost.QuitRequested) break;
			if (!Brain._fullyLoaded)
			{
				if (Time.time > LOAD_TIMEOUT) { Say("not fully loaded after " + LOAD_TIMEOUT + " s"); return 1; }
				lastActivity = Time.time;
				continue;
			}
			if (!loaded) { loaded = true; Player(); }
			if (Time.time < waitUntil) continue;
			string line;
			if (_input.TryDequeue(out line))
			{
				lastActivity = Time.time;
				waitUntil = Run(line.Trim());
			}
			else if (_inputEnded && Time.time - lastActivity >= LINGER) break;
		}
		if (!EngineHost.QuitRequested) Application.Quit();
		EngineHost.Step(FRAME);
		if (loaded) Player();
		Say("exit");
		return 0;
	}

	private static void ReadInput()
	{
		string line;
		while ((line = Console.In.ReadLine()) != null) if (line.Trim().Length > 0) _input.Enqueue(line);
		_inputEnded = true;
	}

	private static void Player()
	{
		PersistedData pd = DataPersister.instance._data;
		Say("player guid(" + pd.guid + ") coins(" + pd.numCoins + ") level(" + pd.xpLevel + ") spins(" + pd.numSpins + ") sessions(" + pd.numSessions + ")");
	}

	private static void Say(string text) { Console.WriteLine("[example] " + text); }

	// Runs one command; gives the time until which later commands wait.
	private static float Run(string line)
	{
		Say("> " + line);
		string[] p = line.Split(new[] { ' ' }, 4, StringSplitOptions.RemoveEmptyEntries);
		try
		{
			switch (p[0])
			{
				case "key": EngineHost.PressKey((KeyCode)Enum.Parse(typeof(KeyCode), p[1], true)); break;
				case "click": Click(line.Substring(line.IndexOf(' ') + 1).Trim()); break;
				case "send": Send(p[1], p[2], p.Length > 3 ? p[3] : null); break;
				case "wait": return Time.time + float.Parse(p[1], System.Globalization.CultureInfo.InvariantCulture);
				case "quit": Application.Quit(); break;
				default: Say("unknown command: " + p[0]); break;
			}
		}
		catch (Exception e) when (e is IndexOutOfRangeException || e is ArgumentException || e is FormatException || e is OverflowException)
		{
			Say("bad command: " + line);
		}
		return 0f;
	}

	// A touch on the named object: its tk2dButton, else every click handler on it (UI Button, tiles...).
	private static void Click(string name)
	{
		GameObject go = GameObject.Find(name);
		if (go == null) { Say("no active object named " + name); return; }
		tk2dButton tk = go.GetComponent<tk2dButton>();
		if (tk != null) { tk.SimulateClick(); return; }
		IPointerClickHandler[] handlers = Array.FindAll(go.GetComponentsInChildren<IPointerClickHandler>(), h => ((Component)h).gameObject == go);
		foreach (IPointerClickHandler h in handlers) h.OnPointerClick(new PointerEventData(null));
		if (handlers.Length == 0) Say(name + " has no button");
	}

	// Unity's SendMessage to the object holding a live component of that type.
	private static void Send(string typeName, string method, string argument)
	{
		Type type = typeof(Brain).Assembly.GetType(typeName) ?? typeof(GameObject).Assembly.GetType(typeName);
		Component c = type == null ? null : UnityEngine.Object.FindObjectOfType(type) as Component;
		if (c == null) { Say("no live " + typeName); return; }
		if (argument == null) { c.gameObject.SendMessage(method); return; }
		MethodInfo m = type.GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, new[] { typeof(string) }, null)
			?? Array.Find(type.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic), x => x.Name == method && x.GetParameters().Length == 1);
		if (m == null) { Say(typeName + " has no " + method + "(argument)"); return; }
		Type pt = m.GetParameters()[0].ParameterType;
		object arg = pt.IsEnum ? Enum.Parse(pt, argument, true) : Convert.ChangeType(argument, pt, System.Globalization.CultureInfo.InvariantCulture);
		try { m.Invoke(c, new[] { arg }); }
		catch (TargetInvocationException e) { UnityEngine.Debug.LogException(e.InnerException); }
	}
}
