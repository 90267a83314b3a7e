using UnityEngine;

// The id the game and its server know this device by.
public static class DeviceIdentifier
{
	public static string DeviceId
	{
		get { return SystemInfo.deviceUniqueIdentifier; }
	}
}
