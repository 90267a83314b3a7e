/*
 * Item-and-count cost row linked to an extension by extension_id.
 */
using System;
using ITSUtils;

[System.Serializable]
public class ExtensionCostConfiguration : ItemWithCount {

	public int extension_id; 
	
}
