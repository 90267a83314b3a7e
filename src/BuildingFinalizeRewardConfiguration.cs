/*
 * Item-and-count finalize reward row linked to a building by building_id.
 */
using System;
using ITSUtils;

[System.Serializable]
public class BuildingFinalizeRewardConfiguration : ItemWithCount {

	public int building_id;
}
