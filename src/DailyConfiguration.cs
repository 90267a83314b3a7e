using UnityEngine;
using System;
using ITSUtils;

/// <summary>
/// Daily reward set, limited to a player level range.
/// </summary>
[System.Serializable]
public class DailyConfiguration : BaseIdClass {

	//locale id
	public int name;

	//минимальный уровень 
	public int min_level;

	//есть 2 группы наград в зависимости от уровня
	public int max_level;
}
