using System.Runtime.InteropServices.ComTypes;

//Требуемые предметы для заказа.
[System.Serializable]
public class SpecialOrderCostConfiguration : ItemWithCount{

	
	//Id для идентификации заказа.
	public int special_order_id;
	
}
