/*
 * Serializable link between a hero and a building, with an integer flag for whether it was shown.
 */
using System;

[Serializable]
public class UserHeroQuest : BaseIdClass
{
	public int hero_id;
	public int building_id;
	public int is_shown;
}
