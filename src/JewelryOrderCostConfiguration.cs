/// <summary>
/// Item-and-count cost row tied to a jewelry order by order_id.
/// </summary>
[System.Serializable]
public class JewelryOrderCostConfiguration : ItemWithCount{

	public int order_id;
	
}
