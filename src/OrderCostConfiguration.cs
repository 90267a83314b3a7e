/// <summary>
/// Item-and-count cost row linked to an order by order_id.
/// </summary>
[System.Serializable]
public class OrderCostConfiguration : ItemWithCount {

	public int order_id;
	
}
