/*
 * Item-and-count reward row tied to the level given by level_id.
 */
using Object = System.Object;

[System.Serializable]
public class LevelRewardConfiguration : ItemWithCount {

	public int level_id;
}
