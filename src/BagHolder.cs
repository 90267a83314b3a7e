using System.Collections.Generic;

// The player's bag as item id to count (GameState.bagHolder).
public class BagHolder {
	public Dictionary<int, int> dict_item2count;
}
