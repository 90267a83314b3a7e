/*
 * Serializable item count. Its constructor sets id and item_id to the same value.
 */
using System;

[Serializable]
public class UserItem : ItemWithCount
{
	public int lastOrderIdWithItem;
	
	public UserItem(int id, int count)
	{
		this.id = id;
		this.item_id = id;
		this.item_count = count;
	}
}
