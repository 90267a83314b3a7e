using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

// Boots the game as host/ does, in a folder of its own, and steps its frames without waiting.
public static class GameRun
{
	public static readonly List<string> Log = new List<string>();

	static GameRun()
	{
		Application.logMessageReceived += (condition, stackTrace, type) => Log.Add(type + ": " + condition);
	}

	public static string NewFolder()
	{
		var folder = Path.Combine(Path.GetTempPath(), "farm-test-" + Guid.NewGuid().ToString("N"));
		Directory.CreateDirectory(folder);
		return folder;
	}

	// Starts the game from the Preloader and runs it until OnReady; the same folder starts the same player again.
	public static void Start(string folder = null, string device = "device-1")
	{
		Boot(folder, device);
		Until(() => Log.Contains("Log: Ready for action"));
	}

	public static void Boot(string folder = null, string device = "device-1")
	{
		// A new launch: nothing of the last run's state is carried over.
		PlayerLoop.Clear();
		typeof(GameState).GetField("instance", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).SetValue(null, null);
		Log.Clear();
		Environment.SetEnvironmentVariable("GAME_SAVE_DIR", folder ?? NewFolder());
		Environment.SetEnvironmentVariable("GAME_DEVICE_ID", device);
		Scenes.Boot();
	}

	public static void Frames(int count)
	{
		for (int i = 0; i < count; i++)
			PlayerLoop.RunFrame();
	}

	public static void Until(Func<bool> condition, int maxFrames = 600)
	{
		for (int i = 0; i < maxFrames && !condition(); i++)
			PlayerLoop.RunFrame();
		if (!condition())
			throw new Exception("Condition not met after " + maxFrames + " frames. Log:\n" + string.Join("\n", Log));
	}

	public static bool Logged(string text)
	{
		return Log.Exists(line => line.Contains(text));
	}
}
