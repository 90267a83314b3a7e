/*
 * Serializable craft of a recipe. It counts as ready only once its finish time is strictly before
 * the current time.
 */
using System;

[Serializable]
public class UserCraft : BaseIdClass
{
	public int recipe_id;
	public int start_time;
	public int finish_time;
	
	public bool IsReady
	{
		get { return finish_time < Helpers.GetCurrentTime(); }
	}
}
