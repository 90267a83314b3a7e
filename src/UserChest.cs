/*
 * Serializable chest holding an item with a count, with paid, taken and skipped flags and its
 * created and opened times.
 */
using System;

[Serializable]
public class UserChest : ItemWithCount
{
	public bool hard_paid;
	public bool is_taken;
	public bool is_skipped;
	public int time_created;
	public int time_opened;
}
