/*
 * Per-level limits, timers and coefficients. getCurrentLevelConfiguration returns the entry in
 * GameConfiguration.levels.dict keyed by the player's current level from GameState, and
 * BuildingConfiguration reads its max_beds as the plant cap.
 */
using System;


[Serializable]
public class LevelConfiguration : BaseIdClass {

	public int exp;
	
	public int max_beds;
	
	public int box_help_max_count;
	
	public int max_extensions;

	//Максимум заказов
	public int orders_max;

	public int regions_max;
	
	public int orders_cancel_time;
	
	//Сколько лодок у причала.
	public int boat_count;
	
	//Время возвращения лодки.
	public int boat_time;
	
	public int boat_send_time;
	
	public float sc_coef;
	
	public int money_at_hour;
	
	public float hc_to_sc;
	
	public float order_need_xp;
	
	public float order_xp_mp;
	
	public float collection_coef;

	public static LevelConfiguration getCurrentLevelConfiguration(){
		return GameConfiguration.levels.dict[GameState.Instance.getUserLevel()];
	}
}
