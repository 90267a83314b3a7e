using System.IO;
using UnityEngine;

// The save format: JsonUtility's JSON of the state, gzipped and Base64-encoded by StringCompressor. The same
// text is the local file, the save_state upload and a friend's farm from the server.
public static class DataSaver
{
	// Writes Application.persistentDataPath/fileName and uploads the same text; the callers skip a friend's farm.
	public static void Save(object state, string fileName, bool whileQuit)
	{
		string data = SerializeData(state);
		string path = Path.Combine(Application.persistentDataPath, fileName);
		File.WriteAllText(path, data);
		Debug.Log((whileQuit ? "_SAVE_ Saved on quit to " : "_SAVE_ Saved to ") + path);
		GameManager.instance.ServerActions.SendSaveToServer(data, handler => Debug.Log("_SAVE_ Uploaded: " + handler.text));
	}

	// Empty when there is no local save yet.
	public static string LoadLocalSaveString(string fileName)
	{
		string path = Path.Combine(Application.persistentDataPath, fileName);
		return File.Exists(path) ? File.ReadAllText(path) : string.Empty;
	}

	public static string SerializeData(object state)
	{
		return StringCompressor.CompressString(JsonUtility.ToJson(state));
	}

	// JsonUtility leaves StateHolder.dict empty, so each holder's lookup is rebuilt from its list.
	public static T DeserializeData<T>(string data)
	{
		T state = JsonUtility.FromJson<T>(StringCompressor.DecompressString(data));
		foreach (var field in typeof(T).GetFields())
		{
			var holder = field.GetValue(state);
			if (holder != null && field.FieldType.IsGenericType && field.FieldType.GetGenericTypeDefinition() == typeof(StateHolder<>))
				field.FieldType.GetMethod("fillDict").Invoke(holder, null);
		}
		return state;
	}

	// The start-map editor's buildings, as start_buildings_10 rows, to Application.persistentDataPath.
	public static void saveStartLocation(string json)
	{
		File.WriteAllText(Path.Combine(Application.persistentDataPath, "start_buildings_10.json"), json);
	}
}
