/*
 * Holds fixed string labels naming where items come from, plus a table mapping item keys to
 * display names. Several labels match literals passed elsewhere, such as "Craft", "SpeedUp",
 * "Upgrade" and "Daily" in the craft panel and daily bonus window, so a label should only change
 * together with those call sites.
 */
using System.Collections.Generic;

public class CustomGAVariables
{
	/// <summary>
	/// Each constant is a plain source name. Their values are distinct, so a source can be
	/// identified by string comparison alone.
	/// </summary>
	public const string SOURCE_BED = "Bed";
	public const string SOURCE_ANIMAL = "Animal";
	public const string SOURCE_BUILDING = "Building";
	public const string SOURCE_ORDER = "Order";
	public const string SOURCE_BOAT = "Boat";
	public const string SOURCE_SHOP = "Shop";
	public const string SOURCE_CRAFT = "Craft";
	public const string SOURCE_TREE = "Tree";
	public const string SOURCE_BUY_WINDOW = "BuyWindow";
	public const string SOURCE_UPGRADE = "Upgrade";
	public const string SOURCE_UNKNOWN = "Unknown";
	public const string SOURCE_DAILY = "Daily";
	public const string SOURCE_MINE = "Mine";
	public const string SOURCE_BANK = "Bank";
	public const string SOURCE_WAREHOUSE = "Warehouse";
	public const string SOURCE_SPEED_UP = "SpeedUp";
	public const string SOURCE_CHEST = "Chest";
	public const string SOURCE_LOTTERY = "Lottery";
	public const string SOURCE_DUNGEON = "Dungeon";
	public const string SOURCE_EVENT_WINDOW = "EventWindow";
	public const string SOURCE_TRASH = "Trash";
	public const string SOURCE_EXTENSION = "Extension";

    /// <summary>
    /// Keys are lower-case item identifiers, some with hyphens or an "ic_" prefix, and values are
    /// CamelCase names. The key "level" sits beside the items. A lookup with a key not in the table
    /// throws KeyNotFoundException unless TryGetValue is used.
    /// </summary>
    public static Dictionary<string, string> ResourceTypes = new Dictionary<string, string>()
    {
        { "level", "Level" },
        { "ic_exp", "Exp" },
        { "ic_gold", "Coins" },
        { "ic_crystal", "Diamonds" },
        { "ic_ticket", "Tickets" },
        { "brick", "Brick" },
        { "roof-tiles", "RoofTiles" },
        { "bolt", "Bolt" },
        { "angle-iron", "Angles" },
        { "nails", "Nails" },
        { "paint", "Paint" },
        { "gloves", "Gloves" },
        { "sekateors", "Sekateors" },
        { "goggle", "Goggles" },
        { "pickaxe", "Pickaxe" },
        { "petard", "Petard" },
        { "dynamite", "Dynamite" }
    };
}
