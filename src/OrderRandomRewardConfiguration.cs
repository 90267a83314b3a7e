/*
 * Item-and-count reward row with a probability and a user level.
 */
using System;
using ITSUtils;

[System.Serializable]
public class OrderRandomRewardConfiguration : ItemWithCount {

	public int prob;

	public int user_level;
}
