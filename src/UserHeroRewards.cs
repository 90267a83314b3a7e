/*
 * Serializable hero reward with an item and count, typed as a letter or an item by these
 * constants, with an integer taken flag.
 */
using System;

[Serializable]
public class UserHeroRewards : ItemWithCount 
{
	public const int REWARD_TYPE_LETTER = 1;
	public const int REWARD_TYPE_ITEM = 2;
	public int hero_id;
	public int hero_reward_type;
	public int is_taken;
}
