using UnityEngine;
using System;
using ITSUtils;

/// <summary>
/// Friend order, gated by user_level, paying crystals and experience.
/// </summary>
[System.Serializable]
public class FriendsOrderConfiguration : BaseIdClass {

	public string text; //текст заказа

	public int user_level; // нужный уровень для получения

	/// <summary>
	/// A value of 0 means the order is not completed.
	/// </summary>
	public int exp_percent; //множитель опыта активного персонажа * процент(1) если == 0 значит не выполняется

	public int crystal_count; // кол-во кристалов за заказ

}
