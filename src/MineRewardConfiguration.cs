/*
 * Mine reward row with a cost item, reward item, probability, experience and f.
 */
using System;
using ITSUtils;

[System.Serializable]
public class MineRewardConfiguration : BaseIdClass{
	public int cost_item_id;
	public int item_id;
	public int prob;
	public int exp;
	public int f;

}
