using System;


/*
 * Выходной результат рецепта.
 */
[System.Serializable]
public class RecipeResultConfiguration : ItemWithCount {

	
	public int recipe_id;
}
