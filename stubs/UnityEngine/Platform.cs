// Stand-in for Unity's platform classes: Application, Debug, Time, Input, Screen, SystemInfo, WWWForm and their enums.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public enum LogType { Error, Assert, Warning, Log, Exception }
	public enum SystemLanguage { English = 10 }
	public enum DeviceType { Handheld = 1 }
	public enum OperatingSystemFamily { Linux = 3 }
	public enum KeyCode { Escape = 27 }
	public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }
	public enum TouchType { Direct, Indirect, Stylus }

	public static class Application
	{
		public delegate void LogCallback(string condition, string stackTrace, LogType type);
		public static event LogCallback logMessageReceived;
		public static string persistentDataPath { get { return StandIn.SavePath; } }
		public static SystemLanguage systemLanguage { get { return SystemLanguage.English; } }
		public static string bundleIdentifier { get { return "com.standin.farm"; } }
		public static bool isEditor { get { return false; } }
		public static bool isPlaying { get { return true; } }
		/// <summary>
		/// Only logs the address here; Unity opens it in the system's browser.
		/// </summary>
		public static void OpenURL(string url) { Debug.Log("OpenURL: " + url); }
		// The host stops its loop; OnApplicationQuit is broadcast at the end of the frame.
		public static void Quit() { PlayerLoop.Quit = true; }

		static bool raising;
		internal static void Raise(string condition, string stackTrace, LogType type)
		{
			if (raising || logMessageReceived == null) return;
			raising = true;
			try { logMessageReceived(condition, stackTrace, type); }
			catch (Exception e) { Console.Out.WriteLine("Exception in log handler: " + e); }
			finally { raising = false; }
		}
	}

	public static class Debug
	{
		static void Write(string prefix, object message, LogType type, string stackTrace)
		{
			var text = message == null ? "Null" : message.ToString();
			Console.Out.WriteLine(prefix + text);
			Application.Raise(text, stackTrace, type);
		}
		public static void Log(object message) { Write("", message, LogType.Log, ""); }
		public static void LogWarning(object message) { Write("Warning: ", message, LogType.Warning, ""); }
		public static void LogError(object message) { Write("Error: ", message, LogType.Error, new System.Diagnostics.StackTrace(1, false).ToString()); }
		public static void LogException(Exception e) { Write("", e.GetType().Name + ": " + e.Message, LogType.Exception, e.StackTrace ?? ""); }
	}

	public static class Time
	{
		internal static double now;
		public static float time { get { return (float)now; } }
		/// <summary>
		/// A fixed step per frame (PlayerLoop.Step) rather than measured time, so game time moves
		/// only as frames run; in Unity deltaTime is the real duration of the last frame.
		/// </summary>
		public static float deltaTime { get { return PlayerLoop.Step; } }
		internal static void Advance() { now += deltaTime; }
		internal static void Reset() { now = 0; }
	}

	public struct Touch
	{
		public int fingerId { get; set; }
		public Vector2 position { get; set; }
		public Vector2 deltaPosition { get; set; }
		public TouchPhase phase { get; set; }
		public TouchType type { get; set; }
	}

	// Gives nothing unless a host or test sets it; what is set lasts for the next frame only.
	public static class Input
	{
		static readonly List<Touch> touches = new List<Touch>();
		static readonly HashSet<KeyCode> keysDown = new HashSet<KeyCode>();
		public static void SetTouches(params Touch[] current) { touches.Clear(); touches.AddRange(current); }
		public static void PressKey(KeyCode key) { keysDown.Add(key); }
		public static int touchCount { get { return touches.Count; } }
		public static Touch GetTouch(int index) { return touches[index]; }
		public static bool GetKeyDown(KeyCode key) { return keysDown.Contains(key); }
		internal static void EndFrame() { touches.Clear(); keysDown.Clear(); }
	}

	public static class Screen
	{
		/// <summary>
		/// Settable here and 1280 by 720 unless set; Unity's width and height are read-only and
		/// report the real screen.
		/// </summary>
		public static int width { get; set; } = 1280;
		public static int height { get; set; } = 720;
		public static int sleepTimeout { get; set; }
	}

	public static class SleepTimeout
	{
		public const int NeverSleep = -1;
	}

	public static class SystemInfo
	{
		/// <summary>
		/// Read from the GAME_DEVICE_ID environment setting or a fixed fallback; Unity derives the
		/// identifier from the device.
		/// </summary>
		public static string deviceUniqueIdentifier { get { return StandIn.Setting("GAME_DEVICE_ID", "device-1"); } }
		public static string deviceModel { get { return "Stand-in Phone"; } }
		public static string deviceName { get { return Environment.MachineName; } }
		public static DeviceType deviceType { get { return DeviceType.Handheld; } }
		public static string graphicsDeviceName { get { return "Stand-in GPU"; } }
		public static string graphicsDeviceVendor { get { return "Stand-in"; } }
		public static string graphicsDeviceVersion { get { return "OpenGL ES 3.0"; } }
		public static int graphicsMemorySize { get { return 1024; } }
		public static string operatingSystem { get { return Environment.OSVersion.ToString(); } }
		public static OperatingSystemFamily operatingSystemFamily { get { return OperatingSystemFamily.Linux; } }
		public static int processorCount { get { return Environment.ProcessorCount; } }
		public static int processorFrequency { get { return 2000; } }
		public static string processorType { get { return System.Runtime.InteropServices.RuntimeInformation.ProcessArchitecture.ToString(); } }
		public static int systemMemorySize { get { return (int)(GC.GetGCMemoryInfo().TotalAvailableMemoryBytes >> 20); } }
	}

	public class WWWForm
	{
		internal readonly Dictionary<string, string> fields = new Dictionary<string, string>();
		public void AddField(string fieldName, string value) { fields[fieldName] = value; }
		public void AddField(string fieldName, int i) { fields[fieldName] = i.ToString(); }
	}
}
