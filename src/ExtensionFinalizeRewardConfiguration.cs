/*
 * Item-and-count finalize reward row linked to an extension by extension_id.
 */
using System;
using ITSUtils;

[System.Serializable]
public class ExtensionFinalizeRewardConfiguration : ItemWithCount {

	public int extension_id;
}
