using System;
using UnityEngine;

// Extension methods on engine and system types.
public static class ExtensionMethods
{
	// The names from the root down, e.g. "/Canvas/NormalMode/GUI_ShopButton".
	public static string GetGameObjectPath(this GameObject gameObject)
	{
		string path = "/" + gameObject.name;
		for (var parent = gameObject.transform.parent; parent != null; parent = parent.parent)
			path = "/" + parent.name + path;
		return path;
	}

	// Unix seconds as local time.
	public static DateTime UnixTimeStampToDateTime(this int unixTime)
	{
		return DateTimeOffset.FromUnixTimeSeconds(unixTime).LocalDateTime;
	}
}
