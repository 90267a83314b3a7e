/*
 * Holds one building definition: its type, sub_type and group_type codes (with named constants for
 * each), size, level and unlock level, plus lists of build cost, finalize cost and finalize reward
 * rows. The cap properties choose a limit by type. Plants use max_beds from the level table,
 * factories and animals count matching level-1 definitions in GameConfiguration.buildings, trees
 * use specific_4, and every other type gets 1. IsAvaliable combines the unlock-level check, the
 * decoration exemption and the player's current count for the sub_type against that cap. The
 * static helpers scan GameConfiguration.buildings.list, so their results follow its contents and
 * order.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Linq;

[System.Serializable]
public class BuildingConfiguration : BaseIdClass {

	public string name;
	public string description;
	
	/// <summary>
	/// Codes for the type field; the cap properties and IsDecoration, isRoad and isFence branch on
	/// these values.
	/// </summary>
	public const int BUILDING_TYPE_PLANT 		= 1; //Растениеводство
	public const int BUILDING_TYPE_TREE 		= 2; //Фрукты
	public const int BUILDING_TYPE_FACTORY 		= 3; //Производство
	public const int BUILDING_TYPE_TRASH		= 4; //Захламление
	public const int BUILDING_TYPE_ANIMALS 		= 5;//Животные
	public const int BUILDING_TYPE_WAREHOUSE 	= 6;//Увеличения количества Моих растений
	public const int BUILDING_TYPE_DESK 		= 7; //Стол заказов
	public const int BUILDING_TYPE_HOUSE 		= 8; //Домики для работников
	public const int BUILDING_TYPE_BERTH 		= 9;//Причал
	public const int BUILDING_TYPE_AIRPORT 		= 10; //Аэропорт
	public const int BUILDING_TYPE_MINE 		= 11;//Шахэта
	public const int BUILDING_TYPE_DECOR 		= 12;//ДЕКОРАЦИИ
	public const int BUILDING_TYPE_FENCE 		= 13;//Забор
	public const int BUILDING_TYPE_ROAD 		= 14;//Дорога
	public const int BUILDING_TYPE_ROAD_CUSTOM 	= 15;//Кастомизированная дорога
	
	//не активная постройка стоит в инвентаре
	public const int BUILDING_TYPE_GOOD_STALL	= 16;//Лавка ремесленника
	
	//супер-ферма
	public const int BUILDING_TYPE_SUPERFARM_BUILDING = 17;//construction
	public const int BUILDING_TYPE_LOTTERY 		= 18; //Лотерейный автомат


	
	public const int BUILDING_TYPE_EVENT 		= 20;//Эвент
	public const int BUILDING_TYPE_ELEVATOR 	= 21;//лифт
	
	//type
	public const int BUILDING_SUBTYPE_COOP 		= 210;
	/// <summary>
	/// Codes for the sub_type field, which IsAvaliable and the static helpers use to group a
	/// player's buildings.
	/// </summary>
	public const int BUILDING_SUBTYPE_COWSHED 	= 200;
	public const int BUILDING_SUBTYPE_PIGSTY	= 230;
	public const int BUILDING_SUBTYPE_FOLD 		= 220;
	public const int BUILDING_SUBTYPE_BED		= 1;
	public const int BUILDING_SUBTYPE_PUMPKIN	= 1365;
	public const int BUILDING_SUBTYPE_HEATER_FRONT = 1366;
	public const int BUILDING_SUBTYPE_HEATER_BACK = 1367;
	/// <summary>
	/// These are static rather than const, so they can be reassigned at run time; they start equal
	/// to the two heater sub-type codes, 1366 and 1367.
	/// </summary>
	public static int BUILDING_ID_HEATER_1		= 1366;
	public static int BUILDING_ID_HEATER_2		= 1367;
	public const int BUILDING_SUBTYPE_WINTER_BALL = 1374;
	public const int BUILDING_SUBTYPE_ELEVATOR  = 1387;
	
	//group
	public const int BUILDING_GROUP_TYPE_BED 	= 1; 
	/// <summary>
	/// Codes for the group_type field. For the TRSH entries the value is 1199 plus the suffix, e.g.
	/// TRSH_1 is 1200 and TRSH_43 is 1242, but they are not declared in numeric order.
	/// </summary>
	public const int BUILDING_GROUP_TYPE_TRSH_1 = 1200; 
	public const int BUILDING_GROUP_TYPE_TRSH_2 = 1201;
	public const int BUILDING_GROUP_TYPE_TRSH_18 = 1217;
	public const int BUILDING_GROUP_TYPE_TRSH_19 = 1218;
	public const int BUILDING_GROUP_TYPE_TRSH_3 = 1202;
	public const int BUILDING_GROUP_TYPE_TRSH_4 = 1203;
	public const int BUILDING_GROUP_TYPE_TRSH_11 = 1210;
	public const int BUILDING_GROUP_TYPE_TRSH_31 = 1230;
	public const int BUILDING_GROUP_TYPE_TRSH_7 = 1206;
	public const int BUILDING_GROUP_TYPE_TRSH_5 = 1204;
	public const int BUILDING_GROUP_TYPE_TRSH_6 = 1205;
	public const int BUILDING_GROUP_TYPE_TRSH_14 = 1213;
	public const int BUILDING_GROUP_TYPE_TRSH_29 = 1228;
	public const int BUILDING_GROUP_TYPE_TRSH_30 = 1229;
	public const int BUILDING_GROUP_TYPE_TRSH_23 = 1222;
	public const int BUILDING_GROUP_TYPE_TRSH_10 = 1209;
	public const int BUILDING_GROUP_TYPE_TRSH_32 = 1231;
	public const int BUILDING_GROUP_TYPE_TRSH_8 = 1207;
	public const int BUILDING_GROUP_TYPE_TRSH_9 = 1208;
	public const int BUILDING_GROUP_TYPE_TRSH_12 = 1211;
	
	public const int BUILDING_GROUP_TYPE_TRSH_20 = 1219;
	public const int BUILDING_GROUP_TYPE_TRSH_22 = 1221;
	public const int BUILDING_GROUP_TYPE_TRSH_25 = 1224;
	public const int BUILDING_GROUP_TYPE_TRSH_26 = 1225;
	public const int BUILDING_GROUP_TYPE_TRSH_27 = 1226;
	public const int BUILDING_GROUP_TYPE_TRSH_28 = 1227;
	public const int BUILDING_GROUP_TYPE_TRSH_17 = 1216; 

	public const int BUILDING_GROUP_TYPE_BD_1 	= 1000; 
	public const int BUILDING_GROUP_TYPE_BD_2 	= 10; 
	public const int BUILDING_GROUP_TYPE_BD_3 	= 20; 

	public const int BUILDING_GROUP_TYPE_FC_1 	= 400; 
	public const int BUILDING_GROUP_TYPE_FC_2_0  = 300; 
	public const int BUILDING_GROUP_TYPE_FC_3 	= 410;
	public const int BUILDING_GROUP_TYPE_FC_4 	= 420; 
	public const int BUILDING_GROUP_TYPE_FC_6_0 	= 200; 
	public const int BUILDING_GROUP_TYPE_FC_6_1 	= 201;
	public const int BUILDING_GROUP_TYPE_FC_6_2 	= 202;
	public const int BUILDING_GROUP_TYPE_FC_7_0 	= 230;
	public const int BUILDING_GROUP_TYPE_FC_5_0 	= 210; 
	public const int BUILDING_GROUP_TYPE_FC_5_1 	= 211;
	public const int BUILDING_GROUP_TYPE_FC_5_2 	= 212;
	public const int BUILDING_GROUP_TYPE_FC_8_0 	= 220; 
	public const int BUILDING_GROUP_TYPE_FC_8_1 	= 221;
	/// <summary>
	/// Shares the value 1 with BUILDING_GROUP_TYPE_BED, so both names match the same group_type.
	/// </summary>
	public const int BUILDING_GROUP_TYPE_FL_1 	= 1; 
	public const int BUILDING_GROUP_TYPE_FC_9    = 580;
	public const int BUILDING_GROUP_TYPE_FC_10   = 540;
	public const int BUILDING_GROUP_TYPE_FC_11   = 480; 
	public const int BUILDING_GROUP_TYPE_FC_12   = 520; 
	public const int BUILDING_GROUP_TYPE_FC_13   = 450;
	public const int BUILDING_GROUP_TYPE_FC_14   = 440;
	public const int BUILDING_GROUP_TYPE_FC_15   = 430;
	public const int BUILDING_GROUP_TYPE_FC_16   = 560;
	public const int BUILDING_GROUP_TYPE_FC_2_1 = 310;
	public const int BUILDING_GROUP_TYPE_PRISTAN	 = 30;
	public const int BUILDING_GROUP_TYPE_AIRPORT     = 40;
	public const int BUILDING_GROUP_TYPE_MINE   = 460;

	public const int BUILDING_GROUP_TYPE_TR_1 	= 151; 
	public const int BUILDING_GROUP_TYPE_TR_2 	= 155; 
	public const int BUILDING_GROUP_TYPE_TR_7 	= 156; 
	public const int BUILDING_GROUP_TYPE_TR_8 	= 154; 
	public const int BUILDING_GROUP_TYPE_TR_9 	= 152; 
	public const int BUILDING_GROUP_TYPE_TR_10 	= 153; 
	public const int BUILDING_GROUP_TYPE_TR_11 	= 150; 
	public const int BUILDING_GROUP_TYPE_TR_12 	= 157; 

	/// <summary>
	/// Decoration group codes run from 1300 through 1321, then continue with fences at 1322–1325
	/// and roads at 1326–1337.
	/// </summary>
	public const int BUILDING_GROUP_TYPE_DC_F 	= 1300; 
	public const int BUILDING_GROUP_TYPE_DC_FLOWERBED 	= 1301; 
	public const int BUILDING_GROUP_TYPE_DC_FLOWERBED2 	= 1302;
	public const int BUILDING_GROUP_TYPE_DC_FLOWERBED3 	= 1303;
	public const int BUILDING_GROUP_TYPE_DC_FLOWERBED4 	= 1304;
	public const int BUILDING_GROUP_TYPE_DC_FLOWERBED5 	= 1305;
	public const int BUILDING_GROUP_TYPE_DC_BUSH_1 	= 1306;
	public const int BUILDING_GROUP_TYPE_DC_TULIP 	= 1307;
	public const int BUILDING_GROUP_TYPE_DC_BUSH2 	= 1308;
	public const int BUILDING_GROUP_TYPE_DC_LOGS 	= 1309;
	public const int BUILDING_GROUP_TYPE_DC_STRAW	= 1310;
	public const int BUILDING_GROUP_TYPE_DC_STUMP 	= 1311;
	public const int BUILDING_GROUP_TYPE_DC_GNOME 	= 1312;
	public const int BUILDING_GROUP_TYPE_DC_HOURGLASS 	= 1313;
	public const int BUILDING_GROUP_TYPE_DC_BIRDHOUSE 	= 1314;
	public const int BUILDING_GROUP_TYPE_DC_BENCH2	= 1315;
	public const int BUILDING_GROUP_TYPE_DC_STREETLIGHT 	= 1316;
	public const int BUILDING_GROUP_TYPE_DC_TABLE 	= 1317;
	public const int BUILDING_GROUP_TYPE_DC_WELL 	= 1318;
	public const int BUILDING_GROUP_TYPE_DC_GRILL 	= 1319;
	public const int BUILDING_GROUP_TYPE_DC_SEESAW 	= 1320;
	public const int BUILDING_GROUP_TYPE_DC_BENCH	= 1321;

	public const int BUILDING_GROUP_TYPE_TRSH_33 = 1232;

	
	public const int BUILDING_GROUP_TYPE_DC_FENCE1 	= 1322; 
	public const int BUILDING_GROUP_TYPE_DC_FENCE2 	= 1323; 
	public const int BUILDING_GROUP_TYPE_DC_FENCE3 	= 1324;
	public const int BUILDING_GROUP_TYPE_DC_FENCE4 	= 1325;
	
	public const int BUILDING_GROUP_TYPE_DC_ROAD1 	= 1326;
	public const int BUILDING_GROUP_TYPE_DC_ROAD2 	= 1327; 
	public const int BUILDING_GROUP_TYPE_DC_ROAD3 	= 1328;
	public const int BUILDING_GROUP_TYPE_DC_ROAD4 	= 1329;
	public const int BUILDING_GROUP_TYPE_DC_ROAD5 	= 1330;
	public const int BUILDING_GROUP_TYPE_DC_ROAD6 	= 1331;
	public const int BUILDING_GROUP_TYPE_DC_ROAD7 	= 1332;
	public const int BUILDING_GROUP_TYPE_DC_ROAD8 	= 1333;
	public const int BUILDING_GROUP_TYPE_DC_ROAD9 	= 1334;
	public const int BUILDING_GROUP_TYPE_DC_ROAD10 	= 1335;
	public const int BUILDING_GROUP_TYPE_DC_ROAD11 	= 1336;
	public const int BUILDING_GROUP_TYPE_DC_ROAD12 	= 1337;

	public const int BUILDING_GROUP_TYPE_TRSH_34 = 1233;
	public const int BUILDING_GROUP_TYPE_TRSH_35 = 1234;
	public const int BUILDING_GROUP_TYPE_TRSH_36 = 1235;
	public const int BUILDING_GROUP_TYPE_TRSH_37 = 1236;
	public const int BUILDING_GROUP_TYPE_TRSH_38 = 1237; 
	public const int BUILDING_GROUP_TYPE_TRSH_39 = 1238;
	public const int BUILDING_GROUP_TYPE_TRSH_40 = 1239;
	public const int BUILDING_GROUP_TYPE_TRSH_41 = 1240;
	public const int BUILDING_GROUP_TYPE_TRSH_42 = 1241;
	public const int BUILDING_GROUP_TYPE_TRSH_43 = 1242;

	public const int BUILDING_GROUP_TYPE_FC_19   = 500; 
	public const int BUILDING_GROUP_TYPE_FC_18   = 470;
	public const int BUILDING_GROUP_TYPE_FC_20   = 128;
	
	/// <summary>
	/// Same value, 1387, as BUILDING_SUBTYPE_ELEVATOR.
	/// </summary>
	public const int BUILDING_GROUP_TYPE_ELEVATOR  = 1387; 
	
	/// <summary>
	/// One of the BUILDING_TYPE_* codes; it selects the branch in both cap properties and decides
	/// whether IsAvaliable skips the count check.
	/// </summary>
	public int type;
	public int upgrade_time;
	/// <summary>
	/// The value GetFirstAvailableBuildingBySubTypeExcludingList compares against the id list it is
	/// given.
	/// </summary>
	public int group_type;
	/// <summary>
	/// Groups definitions for counting: the player's existing buildings and the allowed maximum are
	/// both taken per sub_type.
	/// </summary>
	public int sub_type;
	public int width;
	public int height;
	/// <summary>
	/// The static helpers only look at entries where this is 1, so higher-level entries of the same
	/// sub_type never add to a count.
	/// </summary>
	public int level;
	public string image;
	
	/// <summary>
	/// Minimum player level. IsAvaliable returns false below it, and
	/// GetBuildingsCountBySubTypeAndLevel counts entries whose value is at most the level passed
	/// in.
	/// </summary>
	public int user_level;
	
	/// <summary>
	/// Of the specific fields, only specific_4 is read here, as the count cap for tree buildings.
	/// </summary>
	public int specific_1;
	public int specific_2;
	public int specific_3;
	public int specific_4;
	
	// When 1 building can be upgraded by paying finalize cost.
	public int need_finalize;
	public int in_shop; //нужно показывть пользователю в магазине
	public int notification;
	
	/// <summary>
	/// Build cost rows, kept apart from the finalize cost and finalize reward lists.
	/// </summary>
	public List<BuildingCostConfiguration> cost;
	
	public List<BuildingFinalizeCostConfiguration> finalizeCost;
	public List<BuildingFinalizeRewardConfiguration> finalizeReward;

	/// <summary>
	/// Icon sprite name is the image name with an _i suffix, e.g. image tree gives tree_i.
	/// </summary>
	public string iconName {
		get {
			return image + "_i";
		}
	}

	/// <summary>
	/// Cap on how many buildings of this kind the player may own at the current level. For
	/// factories and animals it counts level-1 definitions of the same sub_type unlocked by now.
	/// With three such entries at user_level 5, 10 and 20 and a player at level 12, the cap is 2.
	/// </summary>
	public int MaxBuildingCountByLevel {
		get {
			switch (type) {
				case BUILDING_TYPE_PLANT:
					return LevelConfiguration.getCurrentLevelConfiguration().max_beds; 
				case BUILDING_TYPE_FACTORY:
				case BUILDING_TYPE_ANIMALS:
				{
					int maxUserLevel = GameState.Instance.getUserLevel();
					return GetBuildingsCountBySubTypeAndLevel(sub_type, maxUserLevel);
				}
				case BUILDING_TYPE_TREE:
					return specific_4;
				default:
					return 1;
			}

			
		}
	}

	/// <summary>
	/// Cap at the highest level. Plants read max_beds from the last entry of the levels list, and
	/// factories and animals pass 10000 as the level, so every level-1 definition with user_level
	/// up to 10000 counts. Trees and other types give the same value as MaxBuildingCountByLevel.
	/// </summary>
	public int MaxBuildingCountTotal {
		get {
			switch (type) {
				case BUILDING_TYPE_PLANT:
					return GameConfiguration.levels.list[GameConfiguration.levels.list.Count - 1].max_beds; 
				case BUILDING_TYPE_FACTORY:
				case BUILDING_TYPE_ANIMALS:
				{
					return GetBuildingsCountBySubTypeAndLevel(sub_type, 10000);
				}
				case BUILDING_TYPE_TREE:
					return specific_4;
				default:
					return 1;
			}
		}
	}

	/// <summary>
	/// True when the player may place one more of this building. Checks run in order: a player
	/// below user_level gets false, and decorations get true with no count limit. Otherwise the
	/// player's count for this sub_type must be under MaxBuildingCountByLevel; e.g. 2 owned with a
	/// cap of 2 gives false.
	/// </summary>
	public bool IsAvaliable {
		get {
			int maxUserLevel = GameState.Instance.getUserLevel();
			if (maxUserLevel < user_level)
				return false;

			if (IsDecoration(type))
				return true;

			// Only sub_type is passed, so the count is per sub_type, not per group_type or id.
			List<UserBuilding> buildings = GameState.Instance.GetBuildingsBySubType(sub_type);
			
			var currentBuildingsCount = buildings.Count;
			if (currentBuildingsCount < MaxBuildingCountByLevel)
				return true;

			return false;
		}
	}

	/// <summary>
	/// Fences, both road types and decor count as decorations, and IsAvaliable lets these through
	/// without checking counts.
	/// </summary>
	public static bool IsDecoration(int buildingType) {
		return buildingType == BUILDING_TYPE_FENCE || buildingType == BUILDING_TYPE_ROAD || buildingType == BUILDING_TYPE_ROAD_CUSTOM || buildingType == BUILDING_TYPE_DECOR;
	}

	/// <summary>
	/// Covers both plain and customized roads.
	/// </summary>
	public static bool isRoad(int buildingType) {
		return buildingType == BUILDING_TYPE_ROAD || buildingType == BUILDING_TYPE_ROAD_CUSTOM;
	}

	public static bool isFence(int buildingType) {
		return buildingType == BUILDING_TYPE_FENCE;
	}

	/// <summary>
	/// Counts definitions in GameConfiguration.buildings.list with the given sub_type, level 1 and
	/// user_level at most maxUserLevel; a sub_type with no entries gives 0.
	/// </summary>
	public static int GetBuildingsCountBySubTypeAndLevel(int subType, int maxUserLevel)
	{
		return GameConfiguration.buildings.list.Count(building => building.sub_type == subType
		                                               && building.level == 1
		                                               && building.user_level <= maxUserLevel);
	}
	
	/// <summary>
	/// Returns the first level-1 definition, in list order, with the given sub_type whose
	/// group_type is not in the list. It returns null when every match is excluded or none match.
	/// Despite the parameter name, the list is compared with group_type values.
	/// </summary>
	public static BuildingConfiguration GetFirstAvailableBuildingBySubTypeExcludingList(int subType, List<int> builtBuildingsIds)
	{
		foreach (BuildingConfiguration building in GameConfiguration.buildings.list)
		{
			if (building.level == 1 && building.sub_type == subType && !builtBuildingsIds.Contains(building.group_type))
				return building;
		}
		return null;
	}
}
