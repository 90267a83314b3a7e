/*
 * Serializable mine reward: an item with a count, plus the user id.
 */
using System;

[Serializable]
public class UserMineReward : ItemWithCount
{
	public int user_id;
}
