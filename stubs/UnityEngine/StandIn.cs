// Settings of the stand-ins (not part of Unity): where this machine keeps the game's data, saves and server state.
using System;
using System.IO;

namespace UnityEngine
{
	public static class StandIn
	{
		// GAME_DATA_DIR: the data/ folder (configuration, map grid, localization); found upwards from the working folder when unset.
		public static string DataPath { get { return Setting("GAME_DATA_DIR", FindUp("data")); } }

		// GAME_SAVE_DIR: Application.persistentDataPath and PlayerPrefs.
		public static string SavePath { get { return Folder(Setting("GAME_SAVE_DIR", Path.Combine(Path.GetTempPath(), "farm-save"))); } }

		// GAME_SERVER_DIR: the game-server stand-in's state file; the save folder when unset.
		public static string ServerPath { get { return Folder(Setting("GAME_SERVER_DIR", SavePath)); } }

		public static string Setting(string name, string fallback)
		{
			var value = Environment.GetEnvironmentVariable(name);
			return string.IsNullOrEmpty(value) ? fallback : value;
		}

		static string Folder(string path)
		{
			Directory.CreateDirectory(path);
			return path;
		}

		static string FindUp(string name)
		{
			foreach (var start in new[] { Directory.GetCurrentDirectory(), AppContext.BaseDirectory })
			{
				for (var dir = new DirectoryInfo(start); dir != null; dir = dir.Parent)
				{
					var candidate = Path.Combine(dir.FullName, name);
					if (Directory.Exists(candidate)) return candidate;
				}
			}
			return Path.Combine(Directory.GetCurrentDirectory(), name);
		}
	}
}
