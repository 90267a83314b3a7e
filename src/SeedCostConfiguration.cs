/*
 * Item-and-count cost row tied to a seed by seed_id.
 */
using System;
using ITSUtils;

//Цена урожая.
[System.Serializable]
public class SeedCostConfiguration : ItemWithCount {

	public int seed_id;
	
}
