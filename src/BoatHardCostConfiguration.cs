/*
 * Serializable item-and-count cost row that also carries a boat count.
 */
using UnityEngine;

[System.Serializable]
public class BoatHardCostConfiguration : ItemWithCount {

	public int boat_count;
}
