// Base of anything picked by Helpers.GetRandomByWeight; weights are relative.
public class WeightedItem
{
	public float weight;
}
