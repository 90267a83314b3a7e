/*
 * Serializable pair of integer version numbers, one for the app and one for its configuration.
 */
using System;

[Serializable]
public class Versions
{
	public int appVersion;
	public int configVersion;
}
