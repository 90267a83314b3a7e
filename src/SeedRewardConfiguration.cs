using Object = System.Object;

//Урожай для данного растения.
[System.Serializable]
public class SeedRewardConfiguration : ItemWithCount {

	/*Идентификатор определенного растения*/
	public int seed_id;
}
