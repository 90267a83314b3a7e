/*
 * Serializable record of a user's timed action, held as plain integer fields beside the id from
 * BaseIdClass.
 */
using System;

[Serializable]
public class UserAction : BaseIdClass
{
	
	public int user_id;
	public int user_level;
	public int action_id;
	
	public int start_time;
	public int finish_time;
	public int get;
	public int new_finish_time;
	
}
