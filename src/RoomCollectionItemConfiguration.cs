/// <summary>
/// Room-linked row that pairs an item id with a count.
/// </summary>
public class RoomCollectionItemConfiguration : BaseIdClass {

	public int room_id;
	public int item_id;
	public int item_count;

}
