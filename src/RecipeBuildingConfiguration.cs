using System;


//Постройки необходимые для создания рецепта.
[System.Serializable]
public class RecipeBuildingConfiguration : BaseIdClass{

	public int recipe_id;
	public int building_group_type;

}
