// Item ids of order rewards: exp, gold, and the hero reputation range.
public enum ItemType
{
	Exp = ItemConfiguration.ITEM_EXP,
	Gold = ItemConfiguration.ITEM_MONEY,
	FirstHero = ItemConfiguration.ITEM_MIN_HERO_ID,
	LastHero = ItemConfiguration.ITEM_MAX_HERO_ID
}
