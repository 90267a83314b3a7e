using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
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

	// A finger on the screen, a frame at each point: down at the first, moved through the others, lifted at the last.
	public static void Finger(params Vector3[] points)
	{
		for (int i = 0; i < points.Length; i++)
		{
			Input.SetTouches(new Touch { position = points[i], phase = i == 0 ? TouchPhase.Began : i < points.Length - 1 ? TouchPhase.Moved : TouchPhase.Ended });
			PlayerLoop.RunFrame();
		}
	}

	public static Vector3 Centre { get { return new Vector3(Screen.width / 2f, Screen.height / 2f); } }

	// In the middle half of the screen, clear of the bottom bar's strip.
	public static bool InMiddle(Vector3 world)
	{
		var away = Camera.main.WorldToScreenPoint(world) - Centre;
		return Math.Abs(away.x) < Screen.width / 4f && Math.Abs(away.y) < Screen.height / 4f;
	}

	// A finger drags the map until the point (in the transform's space) is at the middle of the view, or as near as the
	// map's edge lets it come; each stroke is longer than a tap.
	public static void Show(Transform on, Vector3 local = default(Vector3))
	{
		for (int i = 0; i < 10; i++)
		{
			var away = Camera.main.WorldToScreenPoint(on.TransformPoint(local)) - Centre;
			if (away.magnitude < 40)
				return;
			var stroke = new Vector3(Mathf.Clamp(away.x, -Screen.width / 3f, Screen.width / 3f), Mathf.Clamp(away.y, -Screen.height / 3f, Screen.height / 3f));
			Finger(Centre + stroke / 2, Centre - stroke / 2, Centre - stroke / 2);
		}
	}

	// A tap on what stands at the point, brought into the middle of the view first if it is not there.
	public static void Tap(Transform on, Vector3 local = default(Vector3))
	{
		if (!InMiddle(on.TransformPoint(local)))
			Show(on, local);
		var at = Camera.main.WorldToScreenPoint(on.TransformPoint(local));
		Finger(at, at);
	}

	public static bool Logged(string text)
	{
		return Log.Exists(line => line.Contains(text));
	}

	public static int Count(string text)
	{
		return Log.Count(line => line.Contains(text));
	}
}
