/*
 * Extension record with a name id, unlock level and time; EXTENSION_SIZE is fixed at 7.
 */
using UnityEngine;

[System.Serializable]
public class ExtensionConfiguration : BaseIdClass {

	public const int EXTENSION_SIZE = 7;

	public int name;
	public int user_level;
	public int time;
	
}
