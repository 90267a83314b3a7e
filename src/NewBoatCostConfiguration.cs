/// <summary>
/// Item-and-count cost row with no fields beyond those of ItemWithCount.
/// </summary>
[System.Serializable]
public class NewBoatCostConfiguration : ItemWithCount{

}
