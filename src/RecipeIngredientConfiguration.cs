/*
 * Предметы необходимые для создания рецепта.
 */
[System.Serializable]
public class RecipeIngredientConfiguration : ItemWithCount {

	public int recipe_id;

}
