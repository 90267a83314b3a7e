/// <summary>
/// Item-and-count reward row tied to a tree and a step.
/// </summary>
[System.Serializable]
public class TreeRewardConfiguration : ItemWithCount {

	public int tree_id;
	public int step;

}
