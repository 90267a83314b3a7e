// Animal.currentState values named by what the animal does; a normal animal walks about.
public static class AnimalStates
{
	public const int WALK = Animal.NORMAL;
}
