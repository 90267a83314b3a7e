// Sources that GameState.AddItems reports to analytics.
public static class OrderSource
{
	public const string Unknown = "Unknown";
}
