/*
 * Cost for a seconds range running from min_sec to max_sec.
 */
using UnityEngine;

[System.Serializable]
public class SpeedUpConfiguration : BaseIdClass {

	public int min_sec;
	
	public int max_sec;
	
	public int cost;
}
