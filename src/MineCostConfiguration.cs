/*
 * Mine row that pairs an item id with a reward count.
 */
using System;
using ITSUtils;

[System.Serializable]
public class MineCostConfiguration : BaseIdClass {

	public int item_id;
	public int reward_count;
}
