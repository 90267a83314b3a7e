//Результат заказа.
[System.Serializable]
public class OrderResultConfiguration : ItemWithCount{

	
	/// <summary>
	/// Links this item-and-count result row to an order by its id.
	/// </summary>
	public int order_id;
	
	
}
