// Price of the animal_count-th animal of a kind.
[System.Serializable]
public class AnimalCostConfiguration : ItemWithCount {

	public int animal_id;
	public int animal_count;
}
