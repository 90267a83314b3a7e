// Stand-in for Unity's UnityEngine.SceneManagement: loading a scene unloads the old one's objects and asks the host's Builder to build the new one.
using System;
using UnityEngine.Events;

namespace UnityEngine.SceneManagement
{
	public enum LoadSceneMode { Single, Additive }

	public struct Scene
	{
		public string name { get; internal set; }
	}

	public static class SceneManager
	{
		// Set by the host: builds the named scene's objects.
		public static Action<string> Builder;
		public static event UnityAction<Scene, LoadSceneMode> sceneLoaded;
		static string active = "", pending;

		public static Scene GetActiveScene() { return new Scene { name = active }; }

		// As in Unity, the load completes at the start of the next frame.
		public static void LoadScene(string sceneName) { pending = sceneName; }

		internal static void LoadPending()
		{
			if (pending == null) return;
			var name = pending;
			pending = null;
			PlayerLoop.UnloadScene();
			active = name;
			try
			{
				if (Builder != null) Builder(name);
				if (sceneLoaded != null) sceneLoaded(GetActiveScene(), LoadSceneMode.Single);
			}
			catch (Exception e) { Debug.LogException(e); }
		}

		internal static void Reset() { active = ""; pending = null; sceneLoaded = null; }
	}
}
