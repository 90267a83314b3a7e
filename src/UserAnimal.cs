/*
 * Serializable state of an animal in a building. Its feeding state comes from its start and finish
 * times compared with the current time.
 */
using System;

[Serializable]
public class UserAnimal : BaseIdClass
{
	public int user_id;
	public int user_level;
	
	public int city_building_id;
	public int animal_id;
	
	public int start_time;
	public int finish_time;
	
	public UserAnimal(AnimalConfiguration animal, AnimalBuilding building )
	{
		animal_id = animal.id;
		city_building_id = building.userBuilding.id;
	}
	
	/// <summary>
	/// A non-zero finish time means eating while it is still ahead and fat once it is reached: with
	/// finish 100 and now 100, isFat is true. A zero finish time with a non-zero start makes all
	/// three checks false.
	/// </summary>
	public bool isFat
	{
		get { return finish_time != 0 && finish_time <= Helpers.GetCurrentTime(); }
	}
	
	public bool isHungry
	{
		get { return finish_time == 0 && start_time == 0; }
	}
	
	public bool isEating
	{
		get { return finish_time != 0 && finish_time > Helpers.GetCurrentTime(); }
	}
}
