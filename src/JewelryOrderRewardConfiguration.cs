/*
 * Item-and-count reward row tied to a jewelry order by order_id.
 */
using System;
using ITSUtils;

[System.Serializable]
public class JewelryOrderRewardConfiguration : ItemWithCount {

	public int order_id;
}
