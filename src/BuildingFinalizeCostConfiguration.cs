/// <summary>
/// One item cost line to finalize a building upgrade.
/// </summary>
[System.Serializable]
public class BuildingFinalizeCostConfiguration : ItemWithCount{

	public int building_id; // На самом деле, тут некорректное название.
							// В БД храниться group_type, а не id само здания.

}
