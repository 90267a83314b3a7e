// Prize for a watched video, drawn by weight within its reward group.
[System.Serializable]
public class AdsRewardsConfiguration : ItemWithCount {

	public int reward_group;
	public float weight;
}
