using UnityEngine;


//Класс рецептов мастерской.
[System.Serializable]
public class RecipeConfiguration : BaseIdClass {

	//Название рецепта.
	public string name;

	//Картинка рецепта.
	public string image;

	//Нужный уровень для открытия рецепта.
	public int user_level;

	//Время создания в секундах.
	public int time;
}
