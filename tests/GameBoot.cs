using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Reflection.Emit;
using System.Threading;
using UnityEngine;

/// <summary>
/// Boots the game as the start does (example/BootScene) with a fresh save folder, against the server
/// stand-in (started once, in this process, on its own port and data folder), and steps the player loop.
/// </summary>
public static class GameBoot
{
	public const float FRAME = 1f / 30f;
	private static readonly string _serverUrl = StartServer();

	private static string StartServer()
	{
		int port = new System.Random().Next(20000, 40000);
		Environment.SetEnvironmentVariable("GAME_SERVER_PORT", port.ToString());
		Environment.SetEnvironmentVariable("GAME_SERVER_DATA", Path.Combine(Path.GetTempPath(), "game-tests-server-" + port));
		Type program = Type.GetType("Program, GameServer");
		new Thread(() => program.GetMethod("Main").Invoke(null, null)) { IsBackground = true }.Start();
		Thread.Sleep(500);
		return "http://127.0.0.1:" + port;
	}

	// A new player on a new device, or, given one, the device that played before (given a save folder, with that save).
	public static string Start(string deviceId = null, string saveFolder = null)
	{
		deviceId = deviceId ?? Guid.NewGuid().ToString("N");
		Environment.SetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH", saveFolder ?? Path.Combine(Path.GetTempPath(), "game-tests-" + Guid.NewGuid().ToString("N")));
		Environment.SetEnvironmentVariable("UNITY_DEVICE_ID", deviceId);
		Environment.SetEnvironmentVariable("GAME_SERVER_URL", _serverUrl);
		EngineHost.Reset();
		ReloadGameStatics();
		BootScene.Build();
		Until(() => Brain._fullyLoaded, 30f);
		return deviceId;
	}

	// What Unity's domain reload does between two plays: the statics of the game and its plug-ins
	// back to their first values (the engine's own are EngineHost.Reset's).
	private static void ReloadGameStatics()
	{
		foreach (Type type in typeof(Brain).Assembly.GetTypes().Concat(typeof(Prime31.GoogleIAB).Assembly.GetTypes()))
		{
			if (type.ContainsGenericParameters || (type.Namespace ?? "").StartsWith("UnityEngine")) continue;
			foreach (FieldInfo field in type.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				if (!field.IsLiteral && !field.IsInitOnly) field.SetValue(null, null);
			if (type.TypeInitializer == null) continue;
			// Reflection won't run a type initializer twice; a call from IL does.
			DynamicMethod rerun = new DynamicMethod("rerun", null, Type.EmptyTypes, type.Module, true);
			ILGenerator il = rerun.GetILGenerator();
			il.Emit(OpCodes.Call, type.TypeInitializer);
			il.Emit(OpCodes.Ret);
			rerun.Invoke(null, null);
		}
	}

	public static void Frames(float seconds)
	{
		for (float t = 0; t < seconds; t += FRAME)
		{
			EngineHost.Step(FRAME);
			Thread.Sleep(2); // lets the server's answers arrive
		}
	}

	public static void Until(Func<bool> done, float seconds)
	{
		for (float t = 0; !done(); t += FRAME)
		{
			if (t > seconds)
			{
				throw new TimeoutException("not reached in " + seconds + " s of game time");
			}
			EngineHost.Step(FRAME);
			Thread.Sleep(2); // lets the server's answers arrive
		}
	}
}
