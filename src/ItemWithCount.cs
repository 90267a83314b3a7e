/*
 * Base record pairing an item id with a count; many rows here extend it.
 */
using System;
using ITSUtils;

[System.Serializable]
public class ItemWithCount : BaseIdClass{

	public int item_id;
	public int item_count;
}
