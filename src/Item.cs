// Item ids of the currencies, as in ItemConfiguration.
public enum Item
{
	EXP = ItemConfiguration.ITEM_EXP,
	MONEY = ItemConfiguration.ITEM_MONEY,
	DIAMONDS = ItemConfiguration.ITEM_DIAMONDS
}
