/*
 * Collects a serializable snapshot of the device, screen and system. setSystemInformation fills
 * every field from Unity's Application, Screen and SystemInfo. Most numbers and enums are stored
 * as strings; the time and the screen size stay numeric.
 */
using UnityEngine;
using System;

[Serializable]
public class SystemInfoContainer
{
    /// <summary>
    /// A long, because file-time tick counts are far beyond int range.
    /// </summary>
    public long localTime;
    public string language;
    public int screenWidth;
    public int screenHeight;
    public string deviceModel;
    public string deviceName;
    public string deviceType;
    public string deviceUniqueIdentifier;
    public string graphicsDeviceName;
    public string graphicsDeviceVendor;
    public string graphicsDeviceVersion;
    public string graphicsMemorySize;
    public string operatingSystem;
    public string operatingSystemFamily;
    public string processorCount;
    public string processorFrequency;
    public string processorType;
    public string systemMemorySize;

    public void setSystemInformation()
    {
        // Stored as Windows file-time ticks of 100 nanoseconds each.
        localTime = DateTime.Now.ToFileTimeUtc();
        language = Application.systemLanguage.ToString();
        // The screen size is in pixels at the time of the call.
        screenWidth = Screen.width;
        screenHeight = Screen.height;
        deviceModel = SystemInfo.deviceModel;
        deviceName = SystemInfo.deviceName;
        deviceType = SystemInfo.deviceType.ToString();
        deviceUniqueIdentifier = SystemInfo.deviceUniqueIdentifier;
        graphicsDeviceName = SystemInfo.graphicsDeviceName;
        graphicsDeviceVendor = SystemInfo.graphicsDeviceVendor;
        graphicsDeviceVersion = SystemInfo.graphicsDeviceVersion;
        // Unity reports this size in megabytes, turned into text here.
        graphicsMemorySize = SystemInfo.graphicsMemorySize.ToString();
        operatingSystem = SystemInfo.operatingSystem;
        operatingSystemFamily = SystemInfo.operatingSystemFamily.ToString();
        processorCount = SystemInfo.processorCount.ToString();
        // Unity reports this frequency in megahertz.
        processorFrequency = SystemInfo.processorFrequency.ToString();
        processorType = SystemInfo.processorType;
        // Unity reports this size in megabytes as well.
        systemMemorySize = SystemInfo.systemMemorySize.ToString();
    }

}
