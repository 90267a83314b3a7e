/*
 * Item pack record holding action type, duration, cooldown, priority and a Google id.
 */
using UnityEngine;

[System.Serializable]
public class ItemPackConfiguration : BaseIdClass {

	public int action_type;

	public int duration;
	
	public int cooldown;
	
	public int priority;
	
	public string google_id;
}
