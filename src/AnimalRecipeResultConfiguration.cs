// Product collected from a fed animal.
[System.Serializable]
public class AnimalRecipeResultConfiguration : ItemWithCount {

	public int animal_id;
}
