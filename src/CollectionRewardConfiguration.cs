/// <summary>
/// Reward row for a room, where reward_type takes TYPE_ITEM (1) or TYPE_BUILDING (2).
/// </summary>
[System.Serializable]
public class CollectionRewardConfiguration : BaseIdClass {

	public const int TYPE_ITEM = 1;
	public const int TYPE_BUILDING = 2;

	public int room_id;
	public int reward_number;
	public int reward_type;
	public int reward_id;
	public int reward_count;
	
}
