/// <summary>
/// Probability value tied to a region id.
/// </summary>
[System.Serializable]
public class OrderCollectionProbabilityConfiguration : BaseIdClass {

	public int region_id;

	public int probability;
}
