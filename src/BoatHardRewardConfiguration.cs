/// <summary>
/// Serializable item-and-count reward row tagged with a boat number and group.
/// </summary>
[System.Serializable]
public class BoatHardRewardConfiguration : ItemWithCount {

	//id boat_hard_costs
	public int boat_num;

	public int group_id;

}
