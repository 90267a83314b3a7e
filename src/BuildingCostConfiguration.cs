/*
 * Item-and-count build cost row linked to a building by building_id.
 */
using UnityEngine;

[System.Serializable]
public class BuildingCostConfiguration : ItemWithCount {

	public int building_id;

}
