/*
 * Serializable record of a user's building, on the map or in storage, with its status,
 * coordinates, times and crafts. One constructor copies a start configuration; the other creates a
 * new building from a building configuration at given coordinates and sets its status from
 * notFinalizableBuildings. CanFinalize combines the looked-up configuration with the current time,
 * item counts and user level.
 */
using System.Collections.Generic;
using System;

[Serializable]
public class UserBuilding : BaseIdClass
{
	public int status;
	public int coords_x;
	public int coords_y;
	public int rotation;
	public int building_id;
	public int build_level;
	public int finalize_level;
	public int start_time;
	public int position;
	public int finish_time;
	public int data_1;
	
	public const int STATUS_NOT_FINALIZED = 0;
	public const int STATUS_FINALIZED = 1;
	
	public const int POSITION_ON_MAP = 0;
	public const int POSITION_IN_STORAGE = 1;
	
	public List<UserCraft> crafts = new List<UserCraft>();

	BuildingConfiguration _configuration;
	
	public UserBuilding(StartBuildingConfiguration startBuilding)
	{
		id = startBuilding.id;
		building_id = startBuilding.building_id;
		coords_x = startBuilding.x;
		coords_y = startBuilding.y;
		status = startBuilding.status;
		rotation = startBuilding.rotation;
	}
	
	public UserBuilding(BuildingConfiguration buildingConfiguration, int x = 0, int y = 0)
	{
		building_id = buildingConfiguration.id;
		coords_x = x;
		coords_y = y;
		start_time = Helpers.GetCurrentTime();
		// Types in notFinalizableBuildings start finalized, and all other types start not
		// finalized. For example, a plant starts as STATUS_FINALIZED.
		status = notFinalizableBuildings.IndexOf(buildingConfiguration.type) == -1? STATUS_NOT_FINALIZED : STATUS_FINALIZED;
	}
	
	public BuildingConfiguration configuration
	{
		// Nothing is cached: every read calls GameConfiguration.GetBuilding, so CanFinalize looks
		// the building up several times.
		get { return GameConfiguration.GetBuilding(building_id); }
	}
	
	public bool CanFinalize
	{
		get
		{
			if(configuration == null)
				return false;
			
			bool queueActive = configuration.need_finalize == 1;
			
			if(!queueActive)
				return false;
			
			// A finish_time of 0 counts as done, because it is never after the current time.
			bool buildDone = finish_time <= Helpers.GetCurrentTime();
			
			if(!buildDone)
				return false;
			
			List<BuildingFinalizeCostConfiguration> costs = GameConfiguration.GetBuildingFinalizeCost(configuration.id);
			
			// Every finalize cost must be covered by the item counts in GameState. An empty cost
			// list passes.
			foreach(BuildingFinalizeCostConfiguration b in costs)
			{
				bool b3 = GameState.Instance.getItemCount(b.item_id) >= b.item_count;
				
				if(!b3)
					return false;
			}
			
			// Mines also need user level 15 or above to be finalized.
			if(configuration.type == BuildingConfiguration.BUILDING_TYPE_MINE && GameState.Instance.getUserLevel() < 15)
				return false;
			
			return true;
		}
	}
	
	public bool Finalized 
	{
		get { return status == STATUS_FINALIZED; }
	}

	/// <summary>
	/// A static list shared by all instances. It is read by the configuration constructor to choose
	/// the starting status.
	/// </summary>
	public static List<int> notFinalizableBuildings = new List<int>{
		BuildingConfiguration.BUILDING_TYPE_PLANT,
		BuildingConfiguration.BUILDING_TYPE_DECOR,
		BuildingConfiguration.BUILDING_TYPE_FENCE,
		BuildingConfiguration.BUILDING_TYPE_TREE,
		BuildingConfiguration.BUILDING_TYPE_ROAD,
		BuildingConfiguration.BUILDING_TYPE_ROAD_CUSTOM,
	};
}
