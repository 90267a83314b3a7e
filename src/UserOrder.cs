/*
 * Serializable order record with its pattern, region, pin and timing fields and its cost and
 * result item lists. ToString turns it into a text description. UserOrderCost and UserOrderResult
 * tie each item back to the order and user.
 */
using System.Collections.Generic;
using System;

[Serializable]
public class UserOrder : BaseIdClass
{
	public const int PATTERN_NORMAL = 0;
	public const int PATTERN_SPECIAL = 1;
	public const int PATTERN_SUPER = 2;

	public long user_id;
	public int index;
	public int pattern;
	public int active;
	public int create_time;
	public int cancel_start_time;
	public int cancel_finish_time;
	public int start_order_id;
	public int finish;
	public int pin;
	public int region;
	
	public List<UserOrderCost> cost = new List<UserOrderCost>();
	public List<UserOrderResult> result = new List<UserOrderResult>();
	
	/// <summary>
	/// With id 5, a normal pattern, start_order_id 2, region 1 and pin 0, the header reads "5
	/// Pattern: START ||| R: 1 ||| P: 0". Then comes a line break, followed by the cost and result
	/// images with their counts. An id of -1 adds no prefix.
	/// </summary>
	public string ToString (int id = -1)
	{
		string str = string.Empty;

		if(id != -1)
			str += id.ToString() + " ";

		// A normal order with a positive start_order_id is reported as START, so it must be tested
		// before plain NORMAL. A pattern value outside the three constants adds no pattern text.
		if(pattern == PATTERN_NORMAL && start_order_id > 0)
			str += "Pattern: START";
		else if(pattern == PATTERN_NORMAL)
			str += "Pattern: NORMAL";
		else if(pattern == PATTERN_SPECIAL)
			str += "Pattern: SPECIAL";
		else if(pattern == PATTERN_SUPER)
			str += "Pattern: SUPER";
		
		str += " ||| R: " + region + " ||| P: " + pin + "\n";
		str += "C:";
		for(int i = 0; i < cost.Count; i++)
		{
			str += " " + GameConfiguration.GetItem(cost[i].item_id).image + " (" + cost[i].item_count + ")";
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
public class UserOrderCost : ItemWithCount
{
	public int user_order_id;
	public int user_id;
}

[Serializable]
public class UserOrderResult : ItemWithCount
{
	public int user_order_id;
	public int user_id;
}
