/// <summary>
/// Item pack output row with several count variants, a user-level range, a bonus and a money
/// coefficient.
/// </summary>
[System.Serializable]
public class ItemPackResultConfiguration : BaseIdClass {

	public int item_pack_id;

	public int item_id;

	public int item_count;
	
	public int item_count1;
	
	public int item_count2;
	
	public int item_count3;
	
	public int min_user_level;
	
	public int max_user_level;
	
	public int bonus;
	
	public float coef_money;
}
