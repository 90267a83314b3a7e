//Требования для определенного заказа.
[System.Serializable]
public class SpecialOrderLinkConfiguration : BaseIdClass {

	//Id заказа.
	public int order_id;

	//Id предыдущего заказа, который нужно выполнить для того, чтобы Вам стал доступен данный.
	public int need_order_id;
}
