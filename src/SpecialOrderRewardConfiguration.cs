using System;
using ITSUtils;
using Object = System.Object;

//Награда за выполнение заказа.
[System.Serializable]
public class SpecialOrderRewardConfiguration : ItemWithCount {

	//Для идентификации заказа.
	public int special_order_id;
}
