using UnityEngine;
using System;
using ITSUtils;

/// <summary>
/// Weighted daily reward line within a group for one day.
/// </summary>
[System.Serializable]
public class DailyRewardConfiguration : ItemWithCount {

	//id группы наград(2)
	public int group_id;

	//id день
	public int daily_id;

	// вероятность выпадения 
	public int prob;
}
