using System.Collections.Generic;

// An animal: what it eats, how long it takes to produce, and its products (result, attached on load).
[System.Serializable]
public class AnimalConfiguration : BaseIdClass {

	// Animal id by the sub_type of the building that houses it; GameConfiguration.FillAnimals fills it.
	public static Dictionary<int, int> buildingAnimal = new Dictionary<int, int>();

	public string name;
	public string image;

	public int eat_item_id;
	public int eat_item_count;

	// Seconds from feeding to the products being ready.
	public int time;

	public int notification;

	public List<AnimalRecipeResultConfiguration> result;
}
