/// <summary>
/// Cost row for an item pack; here item_count is a float.
/// </summary>
[System.Serializable]
public class ItemPackCostConfiguration : BaseIdClass {

	public int item_pack_id;

	public int item_id;

	public float item_count;
}
