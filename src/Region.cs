/// <summary>
/// Named integer codes one to seven for continents, one public constant each.
/// </summary>
public class Region
{
    public const int NORTH_AMERICA = 1;
    public const int SOUTH_AMERICA = 2;
    public const int EUROPE = 3;
    public const int AFRICA = 4;
    public const int ASIA = 5;
    public const int AUSTRALIA = 6;
    public const int ANTARCTICA = 7;   
}
