/// <summary>
/// Item-and-count cost row tied to a room by room_id.
/// </summary>
public class RoomCostConfiguration : ItemWithCount {

	public int room_id;
}
