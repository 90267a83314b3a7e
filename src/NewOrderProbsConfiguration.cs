/*
 * Per-user-level order settings: order type, slot count, order count and experience.
 */
using UnityEngine;
using System;
using ITSUtils;

[System.Serializable]
public class NewOrderProbsConfiguration : BaseIdClass {

	public int user_level;
	
	public int order_type;
	
	public int slots_count;
	
	public int order_count;

	public int exp;

}
