// Boolean flags as the saved data holds them (ints).
public static class DataConstants
{
	public const int BOOLEAN_FALSE = 0;
}
