/*
 * Plant definition with an unlock level, grow time, and cost and reward lists. getSeedItem scans
 * the rewards in order and returns the first whose item has the seed sub-type, or null if none
 * does.
 */
using UnityEngine;
using System;

//Данный клас объединяет типы растений и их вознаграждения.
[System.Serializable]
public class SeedConfiguration : BaseIdClass {

	public int user_level;
	
	public int grow_time;
	
	public System.Collections.Generic.List<SeedCostConfiguration> cost;
	
	public System.Collections.Generic.List<SeedRewardConfiguration> reward;

	public ItemConfiguration getSeedItem(){
		foreach(SeedRewardConfiguration rw in reward){
			ItemConfiguration it = GameConfiguration.GetItem(rw.item_id);
			if(it.item_sub_type == ItemConfiguration.ITEM_SUBTYPE_SEED)
				return it;
		}

		return null;
	}
}
