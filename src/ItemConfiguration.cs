/*
 * Holds one item definition together with constants for well-known item ids, item type codes and
 * building type codes. iconName picks the icon by id range, and the static helpers classify an id
 * by comparing it with those constants. Many of the constants are static fields rather than const.
 * They can therefore be reassigned at run time, and the helpers read whatever value they hold at
 * that moment.
 */
using UnityEngine;

[System.Serializable]
public class ItemConfiguration : BaseIdClass {

	/// <summary>
	/// Currency ids 1–6 all fall below ITEM_MIN_HERO_ID, so iconName returns their image unchanged.
	/// </summary>
	public const int ITEM_EXP = 1;
	public const int ITEM_MONEY = 2;
	public const int ITEM_DIAMONDS = 3;
	public const int ITEM_OK = 4;
	public const int ITEM_TICKET = 5;
	public const int ITEM_BEAUTY = 6;

	/// <summary>
	/// Inclusive bounds of the hero reputation id range, shared by iconName and isHeroReputation.
	/// </summary>
	public const int ITEM_MIN_HERO_ID = 10;
	public const int ITEM_MAX_HERO_ID = 99;

	public static int ITEM_WOOD = 1100;
	public const int ITEM_EGG = 210;
	public const int ITEM_MILK = 200;
	public const int ITEM_BACON = 230;
	public const int ITEM_WOOL = 220;
	public const int ITEM_SAW = 481;
	public const int ITEM_WEAT = 100;
	public const int ITEM_AXE = 480;
	public const int ITEM_PICK = 482;
	public const int ITEM_PUMPKIN = 109;
	public static int ITEM_MINE_PICK = 1080;
	public static int ITEM_MINE_SQUIB = 1081;
	public static int ITEM_MINE_DYNAMITE = 1082;
	public static int ITEM_WATERING_CAN = 1083;
	
	public static int ITEM_BRICK = 1050;
	public static int ITEM_ROOF_TILES = 1051; // Черепица
	public static int ITEM_BOLT = 1052;
	public static int ITEM_ANGLE_IRON = 1053;
	public static int ITEM_NAILS = 1054;
	public static int ITEM_PAINT = 1055;
	public static int ITEM_GLOVES = 1056;
	public static int ITEM_SEKATEORS = 1057;
	public static int ITEM_GOGGLE = 1058;

	public static int ITEM_TYPE_CURRENCY = 1;
	public static int ITEM_TYPE_HEROES = 2;
	public static int ITEM_TYPE_SIMPLE_ITEM = 3;
	public static int ITEM_TYPE_SUPER_ITEM = 4;
	public static int ITEM_TYPE_TRASH_REMOVER = 5;
	public static int ITEM_TYPE_ORE = 6;
	public static int ITEM_TYPE_FOR_BUILD = 7;
	public static int ITEM_TYPE_COLLECTION = 11;

	public static int ITEM_IRON_ORE = 460;
	public static int ITEM_BRONZE_ORE = 461;
	public static int ITEM_SILVER_ORE = 462;
	public static int ITEM_GOLD_ORE = 463;

	public static int ITEM_IRON_INGOT = 510;
	public static int ITEM_BRONZE_INGOT = 511;
	public static int ITEM_SILVER_INGOT = 512;
	public static int ITEM_GOLD_INGOT = 513;
	
	public static int ITEM_CLOACK = 1021;
	public static int ITEM_BEARD = 1022;
	public static int ITEM_STICK = 1023;
	
	/// <summary>
	/// Threshold for isValuable: ids from 100 up count, so currencies and hero reputation ids 10–99
	/// do not.
	/// </summary>
	public static int MINIMUM_VALUABLE_ITEM = 100;

	/// <summary>
	/// These match the BuildingConfiguration type codes for plant, tree, factory, trash and
	/// animals, 1 to 5.
	/// </summary>
	public static int ITEM_BUILDING_TYPE_PLANT = 1;
	public static int ITEM_BUILDING_TYPE_TREE = 2;
	public static int ITEM_BUILDING_TYPE_FACTORY = 3;
	public static int ITEM_BUILDING_TYPE_TRASH = 4;
	public static int ITEM_BUILDING_TYPE_ANIMAL = 5;

	/// <summary>
	/// SeedConfiguration.getSeedItem compares item_sub_type with this value to find the seed among
	/// a plant's rewards.
	/// </summary>
	public static int ITEM_SUBTYPE_SEED = 1;
			
	public string name;
	public string image;
	
	public int level;
	
	public string description;
	
	/// <summary>
	/// buy_price is a float, while sell_price is an int.
	/// </summary>
	public float buy_price;
	
	public int sell_price;
	
	public int for_orders;
	
	public int for_boats;

	//Тип предмета. Валюта(1), Герои(2), Любые(3), для улучшения(4),убирает захламления(5),ores(6),Для построения(7),коллекции(11).
	public int item_type;
	//если тип предмета для построения, то тут указывается sub_type,  (растения(1),деревья(2),фабрики(3))
	public int item_sub_type;
	public int item_building_type;
	
	public int orders_exp;
	
	public int orders_money;
	
	public int boats_exp;
	
	public int is_first;
	
	public int seed_f;
	
	public int sum_time;
	
	public int pack_count;

	//Тип оповещения о готовности  1=Сбор 2=Уборка захламлений 3=Сверточки 4= Все.
	public int notification;
	
	public int item_boat_box_hard_restriction_level_1;
	public int item_boat_box_hard_restriction_level_2;
	
	public int item_boat_box_hard_allow_level_1;
	public int item_boat_box_hard_allow_level_2;
	
	public int item_boat_box_medium_restriction_level_1;
	public int item_boat_box_medium_restriction_level_2;
	
	public int item_boat_box_easy_restriction_level_1;
	public int item_boat_box_easy_restriction_level_2;
	public int item_boat_box_easy_restriction_level_3;
	
	public int item_boat_hard_count;


	/// <summary>
	/// Three id ranges apply: below 10 the image is used as is, 10–99 all share ic_rep, and the
	/// rest append _i. For example, id 3 keeps its image, id 42 gives ic_rep and id 1100 gives its
	/// image plus _i.
	/// </summary>
	public string iconName
	{ 
		get {
			if (id < ITEM_MIN_HERO_ID ) {
				return image;
			}
			else if (id >= ITEM_MIN_HERO_ID && id <=  ITEM_MAX_HERO_ID) {
				return  "ic_rep";
			}
			else
			{
				return image + "_i";
			}
		}
	}

	/// <summary>
	/// True only for the pick, squib and dynamite ids; the watering can is not included.
	/// </summary>
	public static bool isForMine(int itemId) {
		return itemId == ITEM_MINE_PICK || itemId == ITEM_MINE_SQUIB || itemId == ITEM_MINE_DYNAMITE;
	}

	public static bool isValuable(int itemId) {
		return itemId >= MINIMUM_VALUABLE_ITEM;
	}

	public static bool isHeroReputation(int itemId) {
		return (itemId >= ITEM_MIN_HERO_ID && itemId <= ITEM_MAX_HERO_ID);
	}

	/// <summary>
	/// True only for the watering can id.
	/// </summary>
	public static bool isCountless(int itemId) {
		return itemId == ITEM_WATERING_CAN;
	}

}
