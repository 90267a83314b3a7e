/// <summary>
/// Jewelry order record limited to a min and max level range.
/// </summary>
[System.Serializable]
public class JewelryOrderConfiguration : BaseIdClass {

	public int min_level;

	public int max_level;
}
