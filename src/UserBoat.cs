/*
 * Serializable boat record with lists of cost and reward items. ToString builds a text line from
 * the boat's index and each item's image and count.
 */
using System.Collections.Generic;
using System;

[Serializable]
public class UserBoat : BaseIdClass
{
	public int index;
	public int boat_number;
	public int user_id;
	public int time;
	public int start_time;
	public int finish_time;
	public int was_help;
	
	public List<UserBoatCost> cost = new List<UserBoatCost>();
	public List<UserBoatReward> result = new List<UserBoatReward>();

	/// <summary>
	/// For index 3, one cost of 2 and one reward of 5, the result reads "I: 3 ||| C: &lt;image&gt;
	/// (2) ||| R: &lt;image&gt; (5)". GameConfiguration.GetItem must return an item for every
	/// item_id in both lists.
	/// </summary>
	public string ToString (int id = -1)
	{
		string str = string.Empty;
		
		str += "I: " + index + " ||| C:";
		for(int i = 0; i < cost.Count; i++)
		{
			str += " " + GameConfiguration.GetItem(cost[i].item_id).image + " (" + cost[i].need_item_count + ")";
		}
		
		str += " ||| R:";
		for(int j = 0; j < result.Count; j++)
		{
			str += " " + GameConfiguration.GetItem(result[j].item_id).image + " (" + result[j].item_count + ")";
		}
		
		return str;
	}
}

[Serializable]
public class UserBoatCost : ItemWithCount
{
	public int index;
	public int user_id;
	public int boat_id;
	/// <summary>
	/// UserBoat.ToString shows this count for costs, while rewards show item_count.
	/// </summary>
	public int need_item_count;
}

[Serializable]
public class UserBoatReward : ItemWithCount
{
	public int index;
	public int user_id;
	public int boat_id;
	public int is_pack;
}
