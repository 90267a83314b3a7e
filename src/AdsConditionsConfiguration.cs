// Who may watch rewarded videos and how often; -1 (or an empty country) matches everyone.
[System.Serializable]
public class AdsConditionsConfiguration : BaseIdClass {

	// 1 payers only, 0 non-payers only.
	public int payer;
	// Lowest PaySum.
	public int ltv;
	// Lowest crystal count.
	public int diamonds;
	// Application.systemLanguage name.
	public string country;
	public int daily_count;
	public int reward_group;
}
