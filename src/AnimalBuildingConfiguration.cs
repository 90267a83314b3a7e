// Building group type that houses an animal.
[System.Serializable]
public class AnimalBuildingConfiguration : BaseIdClass {

	public int animal_id;
	public int building_group_type;
}
