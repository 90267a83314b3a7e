using UnityEngine;
using System;

/*
 * Класс, который содержит инфо о заказах.
 */
[System.Serializable]
public class SpecialOrderConfiguration : BaseIdClass {

	//Мин. уровень для принятия заказа.
	public int user_level;

	/*
	 * Текст заказа (комент)
	 * Name = 'cached_special_order_configuration_{0}' // {0} - это id заказа.
	 */
	public string text;

	/*
	 * Диалог заказа.
	 * Name = 'cached_special_order_configuration_{0}_dial{1}' // {0} - это id заказа. //{1} номер диалога (от 0 до n)
	 */
	public string dialog;
	
	// Id того кто просит/заказывает. (Если не 0, то его id см. HeroConfiguration)
	public int hero_id;

	/// <summary>
	/// Special-order flag, stored as an int.
	/// </summary>
	public int super;
	
}
