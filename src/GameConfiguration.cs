/*
 * Holds the game's configuration tables as public static fields and builds them from one server
 * response. LoadConfigurationFromServer reads each named table out of a JSON object, turns every
 * row into a typed record and wraps each record list in a StateHolder. Once every table is loaded,
 * the Fill methods attach cost, reward and result lists to building, seed, animal and room records
 * and rebuild the building-to-animal map, so they must run after the tables they read. The other
 * static methods are lookups over the loaded tables, mostly linear filters by an id, plus weighted
 * random picks for daily and mine rewards, a restriction check for item packs and animal counts
 * read from live game state. Most of these read the static fields, so they need
 * LoadConfigurationFromServer to have run first.
 */
using System;
using System.Linq;
using System.Collections.Generic;

using UnityEngine;

using SimpleJSON;

public class GameConfiguration {
	//---------------------------------------------------------------------------
	// Поля.
	//---------------------------------------------------------------------------

	public static StateHolder<BuildingConfiguration> buildings;
	/// <summary>
	/// Every holder below is replaced by a fresh instance on each call to
	/// LoadConfigurationFromServer. Until that first call, each field holds its type's default
	/// value, so no lookup in this class can be used before loading.
	/// </summary>
	public static StateHolder<ItemConfiguration> items;
	public static StateHolder<LevelConfiguration> levels;
	public static StateHolder<StartBuildingConfiguration> startBuildings;
	public static StateHolder<BuildingCostConfiguration> buildingsCost;
	public static StateHolder<BuildingFinalizeCostConfiguration> buildingsFinalizeCost;
	public static StateHolder<BuildingFinalizeRewardConfiguration> buildingFinalizeReward;
	public static StateHolder<FriendsOrderConfiguration> friendsOrderConfiguration;
	public static StateHolder<JewelryOrderConfiguration> jewelryOrderConfiguration;
	public static StateHolder<JewelryOrderCostConfiguration> jewelryOrderCostConfiguration;
	public static StateHolder<JewelryOrderRewardConfiguration> jewelryOrderRewardConfiguration;
	public static StateHolder<NewOrderProbsConfiguration> newOrderProbsConfiguration;
	public static StateHolder<OrderCostConfiguration> orderCostConfiguration;
	public static StateHolder<OrderRandomRewardConfiguration> orderRandomRewardConfiguration;
	public static StateHolder<OrderResultConfiguration> orderResultConfiguration;
	public static StateHolder<OrderSlotsProbConfiguration> orderSlotsProbConfiguration;
	public static StateHolder<SpecialOrderConfiguration> specialOrderConfiguration;
	public static StateHolder<SpecialOrderCostConfiguration> specialOrderCostConfiguration;
	public static StateHolder<SpecialOrderLinkConfiguration> specialOrderLinkConfiguration;
	public static StateHolder<SpecialOrderRewardConfiguration> specialOrderRewardConfiguration;
	public static StateHolder<ExtensionConfiguration> extensionConfiguration;
	public static StateHolder<ExtensionCostConfiguration> extensionCostConfiguration;
	public static StateHolder<ExtensionFinalizeCostConfiguration> extensionFinalizeCostConfiguration;
	public static StateHolder<ExtensionFinalizeRewardConfiguration> extensionFinalizeRewardConfiguration;
	public static StateHolder<HeroConfiguration> heroConfiguration;
	public static StateHolder<StartInventoryConfiguration> startInventoryConfiguration;
	public static StateHolder<RecipeConfiguration> recipeConfiguration;
	public static StateHolder<RecipeBuildingConfiguration> recipeBuildingConfiguration;
	public static StateHolder<RecipeIngredientConfiguration> recipeIngredientConfiguration;
	public static StateHolder<RecipeResultConfiguration> recipeResultConfiguration;
	public static StateHolder<SeedConfiguration> seedConfiguration;
	public static StateHolder<SeedCostConfiguration> seedCostConfiguration;
	public static StateHolder<SeedRewardConfiguration> seedRewardConfiguration;
	public static StateHolder<SpeedUpConfiguration> speedUpConfiguration;
	public static StateHolder<AnimalConfiguration> animalConfiguration;
	public static StateHolder<AnimalCostConfiguration> animalCostConfiguration;
	public static StateHolder<AnimalRecipeResultConfiguration> animalRecipeResultConfiguration;
	public static StateHolder<AnimalBuildingConfiguration> animalBuildingConfiguration;
	public static StateHolder<LevelRewardConfiguration> levelRewardConfiguration;
	public static StateHolder<BoatHardCostConfiguration> boatHardCostConfiguration;
	public static StateHolder<BoatHardRewardConfiguration> boatHardRewardConfiguration;
	/// <summary>
	/// GetTranslation falls back to this table, keyed by an integer id, when the localization
	/// manager has no matching key.
	/// </summary>
	public static StateHolder<TranslateStringConfiguration> translateStringConfiguration;
	public static StateHolder<TreeRewardConfiguration> treeRewardConfiguration;
	public static StateHolder<DailyConfiguration> dailyConfiguration;
	public static StateHolder<DailyRewardConfiguration> dailyRewardConfiguration;
	public static StateHolder<NewBoatCostConfiguration> newBoatCostConfiguration;
	public static StateHolder<ItemPackConfiguration> itemPackConfiguration;
	public static StateHolder<ItemPackCostConfiguration> itemPackCostConfiguration;
	public static StateHolder<ItemPackResultConfiguration> itemPackResultConfiguration;
	public static StateHolder<MineCostConfiguration> mineCostConfiguration;
	public static StateHolder<MineRewardConfiguration> mineRewardConfiguration;
	public static StateHolder<ActionRestrictionConfiguration> actionRestrictionConfiguration;
	public static StateHolder<HeroOrderTextConfiguration> heroOrderTextConfiguration;
	public static StateHolder<BuildingQuestConfiguration> buildingQuestConfiguration;
	public static StateHolder<HeroRewardStringConfiguration> heroRewardStringConfiguration;
	public static StateHolder<CustomVariables> customVariables;
	public static StateHolder<OrderCollectionProbabilityConfiguration> orderCollectionProbabilityConfiguration;
	public static StateHolder<RoomConfiguration> roomConfiguration;
	public static StateHolder<RoomCostConfiguration> roomCostConfiguration;
	public static StateHolder<RoomCollectionItemConfiguration> roomCollectionItemConfiguration;
	public static StateHolder<CollectionRewardConfiguration> collectionRewardConfiguration;
	public static StateHolder<AdsConditionsConfiguration> adsConditions;
	public static StateHolder<AdsRewardsConfiguration> adsRewards;

	//---------------------------------------------------------------------------
	// Методы.
	//---------------------------------------------------------------------------

	//---------------------------------------------------------------------------
	// Подгрузка конфигурационных файлов.
	//---------------------------------------------------------------------------

	// Подгрузка конфигурационных файлов с сервера.
	public static void LoadConfigurationFromServer(JSONObject config) {
		// Items are loaded first so that item lookups are available to anything that reads them
		// later. The order of the loads below matters only for the Fill calls at the end, which
		// need every table in place.
		items = new StateHolder<ItemConfiguration>(LoadRecordsFromString<ItemConfiguration>("items_10", config));
		buildings = new StateHolder<BuildingConfiguration>(LoadRecordsFromString<BuildingConfiguration>("building_10", config));
		// Re-sorts the building records by user_level and reassigns only the list field. LINQ
		// OrderBy is stable, so buildings with equal user_level keep their server order.
		// FillBuildings, FillAnimals and GetNextLevelBuilding all iterate in this sorted order.
		buildings.list = buildings.list.OrderBy(building => building.user_level).ToList();
		levels = new StateHolder<LevelConfiguration>(LoadRecordsFromString<LevelConfiguration>("levels_10", config));
		startBuildings = new StateHolder<StartBuildingConfiguration>(LoadRecordsFromString<StartBuildingConfiguration>("start_buildings_10", config));
		buildingsCost = new StateHolder<BuildingCostConfiguration>(LoadRecordsFromString<BuildingCostConfiguration>("building_cost_10", config));
		buildingsFinalizeCost = new StateHolder<BuildingFinalizeCostConfiguration>(LoadRecordsFromString<BuildingFinalizeCostConfiguration>("building_finalize_cost_10", config));
		buildingFinalizeReward = new StateHolder<BuildingFinalizeRewardConfiguration>(LoadRecordsFromString<BuildingFinalizeRewardConfiguration>("building_finalize_reward_10", config));
		friendsOrderConfiguration = new StateHolder<FriendsOrderConfiguration>(LoadRecordsFromString<FriendsOrderConfiguration>("friends_orders_10", config));
		jewelryOrderConfiguration = new StateHolder<JewelryOrderConfiguration>(LoadRecordsFromString<JewelryOrderConfiguration>("jewelry_orders_10", config));
		jewelryOrderCostConfiguration = new StateHolder<JewelryOrderCostConfiguration>(LoadRecordsFromString<JewelryOrderCostConfiguration>("jewelry_orders_cost_10", config));
		jewelryOrderRewardConfiguration = new StateHolder<JewelryOrderRewardConfiguration>(LoadRecordsFromString<JewelryOrderRewardConfiguration>("jewelry_orders_reward_10", config));
		newOrderProbsConfiguration = new StateHolder<NewOrderProbsConfiguration>(LoadRecordsFromString<NewOrderProbsConfiguration>("new_orders_probs_10", config));
		orderCostConfiguration = new StateHolder<OrderCostConfiguration>(LoadRecordsFromString<OrderCostConfiguration>("orders_cost_10", config));
		orderRandomRewardConfiguration = new StateHolder<OrderRandomRewardConfiguration>(LoadRecordsFromString<OrderRandomRewardConfiguration>("orders_random_reward_10", config));
		orderResultConfiguration = new StateHolder<OrderResultConfiguration>(LoadRecordsFromString<OrderResultConfiguration>("orders_result_10", config));
		orderSlotsProbConfiguration = new StateHolder<OrderSlotsProbConfiguration>(LoadRecordsFromString<OrderSlotsProbConfiguration>("orders_slots_prob_10", config));
		specialOrderConfiguration = new StateHolder<SpecialOrderConfiguration>(LoadRecordsFromString<SpecialOrderConfiguration>("special_orders_10", config));
		specialOrderCostConfiguration = new StateHolder<SpecialOrderCostConfiguration>(LoadRecordsFromString<SpecialOrderCostConfiguration>("special_orders_cost_10", config));
		specialOrderLinkConfiguration = new StateHolder<SpecialOrderLinkConfiguration>(LoadRecordsFromString<SpecialOrderLinkConfiguration>("special_orders_links_10", config));
		specialOrderRewardConfiguration = new StateHolder<SpecialOrderRewardConfiguration>(LoadRecordsFromString<SpecialOrderRewardConfiguration>("special_orders_reward_10", config));
		extensionConfiguration = new StateHolder<ExtensionConfiguration>(LoadRecordsFromString<ExtensionConfiguration>("extensions_10", config));
		extensionCostConfiguration = new StateHolder<ExtensionCostConfiguration>(LoadRecordsFromString<ExtensionCostConfiguration>("extensions_cost_10", config));
		extensionFinalizeCostConfiguration = new StateHolder<ExtensionFinalizeCostConfiguration>(LoadRecordsFromString<ExtensionFinalizeCostConfiguration>("extensions_finalize_cost_10", config));
		extensionFinalizeRewardConfiguration = new StateHolder<ExtensionFinalizeRewardConfiguration>(LoadRecordsFromString<ExtensionFinalizeRewardConfiguration>("extensions_finalize_reward_10", config));
		heroConfiguration = new StateHolder<HeroConfiguration>(LoadRecordsFromString<HeroConfiguration>("heroes_10", config));
		startInventoryConfiguration = new StateHolder<StartInventoryConfiguration>(LoadRecordsFromString<StartInventoryConfiguration>("start_inventory_10", config));
		recipeConfiguration = new StateHolder<RecipeConfiguration>(LoadRecordsFromString<RecipeConfiguration>("recipe_10", config));
		recipeBuildingConfiguration = new StateHolder<RecipeBuildingConfiguration>(LoadRecordsFromString<RecipeBuildingConfiguration>("recipe_buildings_10", config));
		recipeIngredientConfiguration = new StateHolder<RecipeIngredientConfiguration>(LoadRecordsFromString<RecipeIngredientConfiguration>("recipe_ingridients_10", config));
		recipeResultConfiguration = new StateHolder<RecipeResultConfiguration>(LoadRecordsFromString<RecipeResultConfiguration>("recipe_results_10", config));
		seedConfiguration = new StateHolder<SeedConfiguration>(LoadRecordsFromString<SeedConfiguration>("seeds_10", config));
		seedCostConfiguration = new StateHolder<SeedCostConfiguration>(LoadRecordsFromString<SeedCostConfiguration>("seeds_cost_10", config));
		seedRewardConfiguration = new StateHolder<SeedRewardConfiguration>(LoadRecordsFromString<SeedRewardConfiguration>("seeds_reward_10", config));
		speedUpConfiguration = new StateHolder<SpeedUpConfiguration>(LoadRecordsFromString<SpeedUpConfiguration>("speed_ups_10", config));
		animalConfiguration = new StateHolder<AnimalConfiguration>(LoadRecordsFromString<AnimalConfiguration>("animals_10", config)); 
		animalCostConfiguration = new StateHolder<AnimalCostConfiguration>(LoadRecordsFromString<AnimalCostConfiguration>("animals_cost_10", config)); 
		animalRecipeResultConfiguration = new StateHolder<AnimalRecipeResultConfiguration>(LoadRecordsFromString<AnimalRecipeResultConfiguration>("animals_recipe_result_10", config));
		levelRewardConfiguration = new StateHolder<LevelRewardConfiguration>(LoadRecordsFromString<LevelRewardConfiguration>("levels_rewards_10", config));
		animalBuildingConfiguration = new StateHolder<AnimalBuildingConfiguration>(LoadRecordsFromString<AnimalBuildingConfiguration>("animals_buildings_10", config));
		boatHardCostConfiguration = new StateHolder<BoatHardCostConfiguration>(LoadRecordsFromString<BoatHardCostConfiguration>("boat_hard_cost_10", config));
		boatHardRewardConfiguration = new StateHolder<BoatHardRewardConfiguration>(LoadRecordsFromString<BoatHardRewardConfiguration>("boat_hard_reward_10", config));
		// Table names must match the keys in the server JSON exactly. Some keys carry a suffix and
		// some do not, so each name here is looked up as written.
		translateStringConfiguration = new StateHolder<TranslateStringConfiguration>(LoadRecordsFromString<TranslateStringConfiguration>("translate_strings", config));
		treeRewardConfiguration = new StateHolder<TreeRewardConfiguration>(LoadRecordsFromString<TreeRewardConfiguration>("trees_reward_10", config));
		dailyConfiguration = new StateHolder<DailyConfiguration>(LoadRecordsFromString<DailyConfiguration>("daily_10", config));
		dailyRewardConfiguration = new StateHolder<DailyRewardConfiguration>(LoadRecordsFromString<DailyRewardConfiguration>("daily_reward_10", config));
		newBoatCostConfiguration = new StateHolder<NewBoatCostConfiguration>(LoadRecordsFromString<NewBoatCostConfiguration>("new_boat_cost_10", config));
		itemPackConfiguration = new StateHolder<ItemPackConfiguration>(LoadRecordsFromString<ItemPackConfiguration>("item_pack_10", config));
		itemPackCostConfiguration = new StateHolder<ItemPackCostConfiguration>(LoadRecordsFromString<ItemPackCostConfiguration>("item_pack_cost_10", config));
		itemPackResultConfiguration = new StateHolder<ItemPackResultConfiguration>(LoadRecordsFromString<ItemPackResultConfiguration>("item_pack_result_10", config));
		mineCostConfiguration = new StateHolder<MineCostConfiguration>(LoadRecordsFromString<MineCostConfiguration>("mine_cost_10", config));
		mineRewardConfiguration = new StateHolder<MineRewardConfiguration>(LoadRecordsFromString<MineRewardConfiguration>("mine_reward_10", config));
		actionRestrictionConfiguration = new StateHolder<ActionRestrictionConfiguration>(LoadRecordsFromString<ActionRestrictionConfiguration>("action_restrictions_10", config));
		heroOrderTextConfiguration = new StateHolder<HeroOrderTextConfiguration>(LoadRecordsFromString<HeroOrderTextConfiguration>("hero_order_texts_10", config));
		buildingQuestConfiguration = new StateHolder<BuildingQuestConfiguration>(LoadRecordsFromString<BuildingQuestConfiguration>("building_quest_10", config));
		heroRewardStringConfiguration = new StateHolder<HeroRewardStringConfiguration>(LoadRecordsFromString<HeroRewardStringConfiguration>("hero_reward_strings_10", config));
		customVariables = new StateHolder<CustomVariables>(LoadRecordsFromString<CustomVariables>("custom_variables", config));
		orderCollectionProbabilityConfiguration = new StateHolder<OrderCollectionProbabilityConfiguration>(LoadRecordsFromString<OrderCollectionProbabilityConfiguration>("order_collection_probability", config));
		roomConfiguration = new StateHolder<RoomConfiguration>(LoadRecordsFromString<RoomConfiguration>("rooms", config));
        roomCostConfiguration = new StateHolder<RoomCostConfiguration>(LoadRecordsFromString<RoomCostConfiguration>("rooms_cost", config));
        roomCollectionItemConfiguration = new StateHolder<RoomCollectionItemConfiguration>(LoadRecordsFromString<RoomCollectionItemConfiguration>("rooms_collection_items", config));
        collectionRewardConfiguration = new StateHolder<CollectionRewardConfiguration>(LoadRecordsFromString<CollectionRewardConfiguration>("rooms_collection_rewards", config));
        adsConditions = new StateHolder<AdsConditionsConfiguration>(LoadRecordsFromString<AdsConditionsConfiguration>("ads_conditions", config));
        adsRewards = new StateHolder<AdsRewardsConfiguration>(LoadRecordsFromString<AdsRewardsConfiguration>("ads_rewards", config));

		// The Fill steps run only after all tables are loaded, because each one reads cost,
		// reward, result or building tables that were loaded above.
		FillBuildings();
		FillSeeds();
		FillAnimals();
        FillRooms();
	}

	
	// Добавление конфигурационного файла построек.
	static void FillBuildings() {
		foreach (BuildingConfiguration buildingConf in buildings.list) {
			// Each building gets three new lists built by linear scans of the cost, finalize-cost
			// and finalize-reward tables. A building id with no matching rows gets an empty list,
			// not null. The total work grows with buildings times rows in each table.
			buildingConf.cost = GetBuildingCost(buildingConf.id);
			buildingConf.finalizeCost = GetBuildingFinalizeCost(buildingConf.id);
			buildingConf.finalizeReward = GetBuildingFinalizeReward(buildingConf.id);
		}
	}


	//Добавление конфигурационного файла семян.
	public static void FillSeeds() {
		foreach (SeedConfiguration seedConf in seedConfiguration.list)
		{
			// Attaches this seed's cost and reward rows as new lists filtered by seed_id. A seed
			// with no rows gets empty lists.
			seedConf.cost = GetSeedCost(seedConf.id);
			seedConf.reward = GetSeedReward(seedConf.id);
		}
	}


	//Добавление конфигурационного файла животных.
	public static void FillAnimals() {
		foreach (AnimalConfiguration animalConf in animalConfiguration.list)
		{
			// Stores every animal recipe result row whose animal_id matches this animal.
			animalConf.result = GetAnimalResult(animalConf.id);
		}
		// Each building whose group type houses an animal maps its sub_type to that animal.
		AnimalConfiguration.buildingAnimal.Clear();
		// The map is cleared first, so loading again keeps no entries from the previous
		// configuration. For each animal-building row, every building in that group is written
		// under its sub_type. If two rows cover the same sub_type, the row processed later wins
		// through the indexer assignment.
		foreach (AnimalBuildingConfiguration animalBuilding in animalBuildingConfiguration.list)
			foreach (BuildingConfiguration building in buildings.list.Where(building => building.group_type == animalBuilding.building_group_type))
				AnimalConfiguration.buildingAnimal[building.sub_type] = animalBuilding.animal_id;
	}

    //Добавление конфигурационного файла комнат.
    public static void FillRooms() {
        foreach (RoomConfiguration roomConf in roomConfiguration.list) {
            // Attaches this room's cost rows, filtered by room_id. A room with no cost rows gets
            // an empty list.
            roomConf.cost = GetRoomCost(roomConf.id);
        }
    }

	//---------------------------------------------------------------------------
	//---------------------------------------------------------------------------

	// Получить коллекцию записей из ответа с сервера.
	public static List<T> LoadRecordsFromString<T>(string tableName, JSONObject config) {
		// Rows are returned in the same order as the JSON array.
		List<T> result = new List<T>();
		
		// The table is read as a list of JSON objects. An empty array yields an empty result list.
		List<JSONObject> data = config[tableName].list;
		
		foreach (JSONObject obj in data) {
			// Each row is turned back into a JSON string so that Unity's JsonUtility can map it
			// onto T. JsonUtility fills only the fields it can serialize whose names match the
			// JSON keys.
			string record = obj.ToString();
			result.Add(JsonUtility.FromJson<T>(record));
		}
		
		return result;
	}

	// Получить сущность ITEM из конфигурационного файла.
	public static ItemConfiguration GetItem(int itemId) {
		ItemConfiguration itemConfig;

		// Looks the item up by id in the holder's dictionary. A missing id leaves itemConfig at
		// its type's default value, so callers must handle that case.
		items.dict.TryGetValue(itemId, out itemConfig);

		return itemConfig;
	}

	// Получить сущность BUILDING из конфигурационного файла.
	public static BuildingConfiguration GetBuilding(int buildingId) {
		BuildingConfiguration buildingConfig;

		// A missing building id returns the type's default value, as in GetItem.
		buildings.dict.TryGetValue(buildingId, out buildingConfig);
		return buildingConfig;
	}

	// Получить сущности BUILDING_COST из конфигурационного файла.
	public static List<BuildingCostConfiguration> GetBuildingCost(int buildingId) {
		// Builds a new list on every call from a full scan of the cost table, keeping rows whose
		// building_id matches, in table order.
		List<BuildingCostConfiguration> result = new List<BuildingCostConfiguration> ();
		foreach (BuildingCostConfiguration buildingCostConfig in buildingsCost.list) {
			if (buildingCostConfig.building_id == buildingId) {
				result.Add (buildingCostConfig);
			}
		}
		return result;
	}

	// Получить сущности BUILDING_FINALIZE_COST из конфигурационного файла.
	public static List<BuildingFinalizeCostConfiguration> GetBuildingFinalizeCost(int buildingId) {
		List<BuildingFinalizeCostConfiguration> result = new List<BuildingFinalizeCostConfiguration>();

		// Same filter as GetBuildingCost, applied to the finalize-cost table.
		foreach(BuildingFinalizeCostConfiguration buildingCostConfig in buildingsFinalizeCost.list) {
			if(buildingCostConfig.building_id == buildingId) {
				result.Add(buildingCostConfig);
			}
		}

		return result;
	}

	// Получить сущности BUILDING_FINALIZE_REWARD из конфигурационного файла.
	public static List<BuildingFinalizeRewardConfiguration> GetBuildingFinalizeReward(int buildingId) {
		List<BuildingFinalizeRewardConfiguration> result = new List<BuildingFinalizeRewardConfiguration>();

		// Same filter applied to the finalize-reward table. The loop variable name does not limit
		// what rows are read; every reward row for the building is kept.
		foreach(BuildingFinalizeRewardConfiguration buildingCostConfig in buildingFinalizeReward.list) {
			if(buildingCostConfig.building_id == buildingId) {
				result.Add(buildingCostConfig);
			}
		}

		return result;
	}

	// Получить сущности SEED из конфигурационного файла.
	public static SeedConfiguration GetSeed(int seedId) {
		SeedConfiguration seedConfig;

		// A missing seed id returns the type's default value.
		seedConfiguration.dict.TryGetValue(seedId, out seedConfig);

		return seedConfig;
	}

	// Получить сущности SEED_COST из конфигурационного файла.
	public static List<SeedCostConfiguration> GetSeedCost(int seedId) {
		List<SeedCostConfiguration> result = new List<SeedCostConfiguration> ();
		// Keeps every seed cost row for this seed, in table order. FillSeeds calls this once per
		// seed.
		foreach (SeedCostConfiguration seedCostConfig in seedCostConfiguration.list) {
			if (seedCostConfig.seed_id == seedId) {
				result.Add (seedCostConfig);
			}
		}
		return result;
	}

	// Получить сущности SEED_REWARD из конфигурационного файла.
	public static List<SeedRewardConfiguration> GetSeedReward(int seedId) {
		List<SeedRewardConfiguration> result = new List<SeedRewardConfiguration> ();
		// Keeps every reward row for the seed. The loop variable is named like a cost, but it
		// reads the reward table.
		foreach (SeedRewardConfiguration seedCostConfig in seedRewardConfiguration.list) {
			if (seedCostConfig.seed_id == seedId) {
				result.Add (seedCostConfig);
			}
		}
		return result;
	}

	// Получить сущности RECIPE_COST из конфигурационного файла.
	public static List<RecipeIngredientConfiguration> GetRecipeCost(int recipeId) {
		List<RecipeIngredientConfiguration> result = new List<RecipeIngredientConfiguration> ();

		// The recipe's cost is its ingredient rows: every ingredient record whose recipe_id
		// matches.
		foreach (RecipeIngredientConfiguration recipeCostConfig in recipeIngredientConfiguration.list) {
			if (recipeCostConfig.recipe_id == recipeId) {
				result.Add(recipeCostConfig);
			}
		}

		return result;
	}

	// Получить сущности RECIPE_RESULT из конфигурационного файла.
	public static List<RecipeResultConfiguration> GetRecipeResult(int recipeId) {
		List<RecipeResultConfiguration> result = new List<RecipeResultConfiguration> ();
		
		// Returns all result rows of the recipe. A recipe with no rows yields an empty list.
		foreach (RecipeResultConfiguration recipeResultConfig in recipeResultConfiguration.list) {
			if (recipeResultConfig.recipe_id == recipeId) {
				result.Add(recipeResultConfig);
			}
		}
		
		return result;
	}

	/// <summary>
	/// Lists the building group types where a recipe can be made, one entry per matching row, in
	/// table order. Duplicate rows give duplicate entries.
	/// </summary>
	public static List<int> GetRecipeBuildingGroupTypes(int recipeId) {
		List<int> result = new List<int>();

		foreach(RecipeBuildingConfiguration config in recipeBuildingConfiguration.list) {
			if(config.recipe_id == recipeId) {
				result.Add(config.building_group_type);
			}
		}

		return result;
	}

	public static List<int> GetAnimalBuildingGroupTypes(int itemId) {
		// Looks up the item, then takes the first animal-building row whose building_group_type
		// equals the item's item_sub_type and reads its animal_id. This needs at least one such
		// row and a known item; otherwise the lookup or the [0] index throws.
		int animalId = animalBuildingConfiguration.list.Where(animalBuilding => animalBuilding.building_group_type == GetItem(itemId).item_sub_type).ToList()[0].animal_id;

		// Returns every building group type linked to that animal. For example, if the animal is
		// housed by rows with groups 7 and 9, the result is [7, 9] whichever of the two matched
		// the item.
		return animalBuildingConfiguration.list.Where(animalBuilding => animalBuilding.animal_id == animalId).Select(animalBuilding => animalBuilding.building_group_type).ToList();
	}

	// Получить следующий уровень постройки.
	public static BuildingConfiguration GetNextLevelBuilding(BuildingConfiguration building) {
		// Scans the level-sorted building list for the first building in the same group_type whose
		// level is exactly one higher. For example, a level 2 building finds the level 3 record of
		// its group.
		for(int i = 0; i < buildings.list.Count; i++) {
			if(buildings.list[i].group_type == building.group_type &&
				buildings.list[i].level - 1 == building.level) {
				return buildings.list[i];
			}
		}

		// Null means no higher level exists in this group, so the building is at its top level.
		return null;
	}

	// Получить значение из конфигурации языка.
	public static string GetTranslation(string stringId) {
		// The localization manager is checked first, under the key made of the prefix and the id.
		// When that key exists, its text wins over the server table.
		if(SmartLocalization.LanguageManager.Instance.HasKey("z_database_" + stringId)) {
			return SmartLocalization.LanguageManager.Instance.GetTextValue("z_database_" + stringId);
		}

		// The fallback needs stringId to be numeric. Convert.ToInt32 throws FormatException for
		// non-numeric text, and a null string converts to 0. The fallback always returns the en_US
		// text, whatever the current language.
		if(translateStringConfiguration.dict.ContainsKey(Convert.ToInt32(stringId))) {
			return translateStringConfiguration.dict[Convert.ToInt32(stringId)].en_US;
		}

		// An empty string means neither source knows the id.
		return string.Empty;
	}

	// Получить животное по ID.
	public static AnimalConfiguration GetAnimal(int animalId) {
		AnimalConfiguration result;
		// A missing animal id returns the type's default value.
		animalConfiguration.dict.TryGetValue(animalId, out result);
		return result;
	}

	// Получить результат животного по ID.
	public static List<AnimalRecipeResultConfiguration> GetAnimalResult(int animalId) {
		List<AnimalRecipeResultConfiguration> result = new List<AnimalRecipeResultConfiguration> ();
		// Keeps every result row for this animal, in table order. FillAnimals stores the list on
		// each animal record.
		foreach (AnimalRecipeResultConfiguration animalRecipeResultConfig in animalRecipeResultConfiguration.list) {
			if (animalRecipeResultConfig.animal_id == animalId) {
				result.Add(animalRecipeResultConfig);
			}
		}
		return result;
	}

	// Получить число животных.
	public static int GetAnimalsCount(int aminalId, int buildingSubType) {
		// Counts come from live game state, not from configuration. It takes every user building
		// of the given sub type that the game state holds.
		List<UserBuilding> userAnimalBuildings = GameState.Instance.GetBuildingsBySubType(buildingSubType);
		// Each user building is mapped to its placed scene object in the current location and cast
		// to AnimalBuilding. This requires every such building to be present in PlacedBuildings.
		List<AnimalBuilding> animalBuildings = userAnimalBuildings.Select(userAnimalBuilding => GameManager.instance.location.PlacedBuildings[userAnimalBuilding] as AnimalBuilding).ToList();
		// Sums the animals across all of those buildings. For example, two pens with 3 and 2
		// animals give 5. No buildings gives 0.
		return animalBuildings.Sum(animalBuilding => animalBuilding.animals.Count);
	}

	// Получить голодных животных.
	public static int GetHungryAnimalsCount(int aminalId, int buildingSubType) {
		// Same building lookup as GetAnimalsCount.
		List<UserBuilding> userAnimalBuildings = GameState.Instance.GetBuildingsBySubType(buildingSubType);
		List<AnimalBuilding> animalBuildings = userAnimalBuildings.Select(userAnimalBuilding => GameManager.instance.location.PlacedBuildings[userAnimalBuilding] as AnimalBuilding).ToList();
		// Sums the animals each building reports as hungry.
		return animalBuildings.Sum(animalBuilding => animalBuilding.GetHungryAnimals().Count);
	}

	// Получить кушающих животных.
	public static int GetEatingAnimalsCount(int aminalId, int buildingSubType) {
		// Same building lookup as GetAnimalsCount.
		List<UserBuilding> userAnimalBuildings = GameState.Instance.GetBuildingsBySubType(buildingSubType);
		List<AnimalBuilding> animalBuildings = userAnimalBuildings.Select(userAnimalBuilding => GameManager.instance.location.PlacedBuildings[userAnimalBuilding] as AnimalBuilding).ToList();
		// Sums the animals each building reports as eating.
		return animalBuildings.Sum(animalBuilding => animalBuilding.GetEatingAnimals().Count);
	}

	// Получить толстых животных.
	public static int GetFatAnimalsCount(int aminalId, int buildingSubType) {
		// Same building lookup as GetAnimalsCount.
		List<UserBuilding> userAnimalBuildings = GameState.Instance.GetBuildingsBySubType(buildingSubType);
		List<AnimalBuilding> animalBuildings = userAnimalBuildings.Select(userAnimalBuilding => GameManager.instance.location.PlacedBuildings[userAnimalBuilding] as AnimalBuilding).ToList();
		// Sums the animals each building reports as fat.
		return animalBuildings.Sum(animalBuilding => animalBuilding.GetFatAnimals().Count);
	}

	// Получить цену животного.
	public static List<AnimalCostConfiguration> GetAnimalCost(int animalId, int buildingSubType) {
		// The price is for the next animal to be bought, so the current count is raised by one.
		// For example, 2 owned animals select the cost rows whose animal_count is 3.
		int totalAnimalsCount = GetAnimalsCount(animalId, buildingSubType) + 1;
		// Returns the rows that match both the animal and that count. If the table has no row for
		// the count, the list is empty.
		return animalCostConfiguration.list.Where(animalCostItem => (animalCostItem.animal_count == totalAnimalsCount) && (animalId == animalCostItem.animal_id)).ToList();
	}

	/// <summary>
	/// Returns an extension's cost rows in table order.
	/// </summary>
	public static List<ExtensionCostConfiguration> GetExtensionCost(int extensionId) {
		List<ExtensionCostConfiguration> result = new List<ExtensionCostConfiguration> ();

		foreach (ExtensionCostConfiguration extensionCostConfig in extensionCostConfiguration.list) {
			// Rows with an item_count of zero or less are left out, so they never appear as a
			// cost.
			if (extensionCostConfig.extension_id == extensionId && extensionCostConfig.item_count > 0) {
				result.Add(extensionCostConfig);
			}
		}

		return result;
	}

	/// <summary>
	/// Collects every finalize-reward row for the extension. No rows yields an empty list.
	/// </summary>
	public static List<ExtensionFinalizeRewardConfiguration> GetExtensionReward(int extensionId) {
		List<ExtensionFinalizeRewardConfiguration> result = new List<ExtensionFinalizeRewardConfiguration> ();

		foreach (ExtensionFinalizeRewardConfiguration reward in extensionFinalizeRewardConfiguration.list) {
			if (reward.extension_id == extensionId) {
				result.Add (reward);
			}
		}

		return result;
	}

	// Получить сумму необходимых ресурсов для строительства дополнений к дому.
	public static List<ExtensionFinalizeCostConfiguration> GetExtesionFinalizeCost(int extensionId) {
		// Returns every finalize-cost row for the extension, with no filter on item count, unlike
		// GetExtensionCost.
		List<ExtensionFinalizeCostConfiguration> result = new List<ExtensionFinalizeCostConfiguration>();

		foreach(ExtensionFinalizeCostConfiguration cost in extensionFinalizeCostConfiguration.list) {
			if(cost.extension_id == extensionId) {
				result.Add(cost);
			}
		}

		return result;
	}

	// Получить награды дерева для указанного шага роста.
	public static List<TreeRewardConfiguration> GetTreeReward(int treeId, int step) {
		// Both the tree id and the growth step must match. For example, tree 4 at step 2 returns
		// only the rows with tree_id 4 and step 2.
		List<TreeRewardConfiguration> result = new List<TreeRewardConfiguration>();

		foreach(TreeRewardConfiguration reward in treeRewardConfiguration.list) {
			if(reward.tree_id == treeId && reward.step == step) {
				result.Add(reward);
			}
		}

		return result;
	}

	//Получить награду для ежедневного бонуса.
	public static DailyRewardConfiguration GetDailyReward(int day) {
		// The player's level decides which daily group applies.
		int userLevel = GameState.Instance.getUserLevel(-1, false);

		// Stays 0 when no daily row covers the level, so rewards are then looked up under group 0.
		int dailyId = 0;

		foreach(DailyConfiguration dailyConfig in dailyConfiguration.list) {
			// Both bounds are inclusive. The first matching row in list order wins if ranges
			// overlap. For example, ranges 1..10 and 11..20 put level 10 in the first group.
			if(dailyConfig.min_level <= userLevel && userLevel <= dailyConfig.max_level) {
				dailyId = dailyConfig.id;
				break;
			}
		}

		// Keeps the rewards for the given day number in the chosen group.
		List<DailyRewardConfiguration> rewards = dailyRewardConfiguration.list.Where(dailyReward => dailyReward.daily_id == day
																				&& dailyReward.group_id == dailyId).ToList();

		// A single candidate is returned directly, without a random draw.
		if(rewards.Count == 1) {
			return rewards[0];
		}

		// The total weight of all candidates is the upper end of the random draw.
		int sum = 0;
		for(int i = 0; i < rewards.Count; i++) {
			sum += rewards[i].prob;
		}

		// UnityEngine.Random.Range with int arguments excludes the upper bound, so randomValue
		// falls in 1..sum inclusive. Each reward owns the slice that ends at its running total.
		// For example, probs 30 and 70 give sum 100: a value of 1..30 picks the first reward and
		// 31..100 picks the second.
		int randomValue = UnityEngine.Random.Range(1, sum + 1);

		// Running total of weights, compared against the drawn value below.
		int temp = 0;

		for(int i = 0; i < rewards.Count; i++) {
			temp += rewards[i].prob;

			// Picks the first reward whose running total reaches the drawn value.
			if(temp >= randomValue) {
				return rewards[i];
			}
		}

		// Reached only when no running total reaches the draw. For example, if every prob is 0,
		// Random.Range(1, 1) returns 1 and no total reaches it, so the first reward is returned.
		return rewards[0];
	}

	// Получить список наград.
	public static List<int> GenerateMineRewards(ItemConfiguration toolConfiguration)
	{
		// Item ids of the rewards, in the order they were granted. The same id can appear more
		// than once.
		List<int> result = new List<int>();

		// узнаем сколько наград получить
		int rewardsCount = mineCostConfiguration.list.Where(mineCost => mineCost.item_id == toolConfiguration.id).ToList()[0].reward_count;

		// получим список всех наград
		List<MineRewardConfiguration> mineRewards = mineRewardConfiguration.list.Where(mineReward => mineReward.cost_item_id == toolConfiguration.id).ToList();

		// Rows with f equal to 1 are guaranteed rewards. The others share a weighted draw whose
		// total weight is gathered here.
		int probSum = 0;
		foreach(MineRewardConfiguration mineReward in mineRewards)
		{
			if(mineReward.f == 1)
			{
				// Each guaranteed row is always added and uses up one of the reward slots.
				result.Add(mineReward.item_id);
				rewardsCount--;
			}
			else
			{
				// Only non-guaranteed rows add weight, so guaranteed rows never take part in the
				// draw.
				probSum += mineReward.prob;
			}
		}

		// One weighted draw for each slot left. For example, reward_count 3 with one guaranteed
		// row leaves two draws. If guaranteed rows outnumber reward_count, the count goes
		// negative, no draw runs, and every guaranteed item is still returned.
		for(int i = 1; i <= rewardsCount; i++)
		{
			// Random.Range with int bounds excludes the upper bound, so the value lies in
			// 1..probSum. If probSum is 0, the value is 1 and no row can reach it, so that draw
			// adds nothing.
			int randomValue = UnityEngine.Random.Range(1, probSum + 1);
			int temp = 0;

			// Each draw starts a fresh scan, so the same item can be picked in several draws. For
			// example, probs 20 and 80 give value 1..20 to the first row and 21..100 to the
			// second.
			foreach(MineRewardConfiguration mineReward in mineRewards)
			{
				// Guaranteed rows are skipped here so the running total matches the probSum
				// computed above.
				if(mineReward.f == 1)
				{
					continue;
				}

				temp += mineReward.prob;

				if(temp >= randomValue)
				{
					result.Add(mineReward.item_id);
					break;
				}
			}
		}

		return result;
	}

	// Определяем можем ли мы сделать действие с объектом.
	public static bool CheckActionRestrictions(ItemPackConfiguration itemPackConfiguration)
	{
		// Every restriction row whose action_id equals the pack's id applies to this pack.
		List<ActionRestrictionConfiguration> actionRestrictions = actionRestrictionConfiguration.list.Where(actionRestriction => actionRestriction.action_id == itemPackConfiguration.id).ToList();

		// With no matching restrictions, the action is allowed.
		bool result = true;

		// Every restriction must pass. Once a row fails, the result stays false, and the loop
		// still checks the remaining rows.
		foreach(ActionRestrictionConfiguration actionRestriction in actionRestrictions)
		{
			// ограничение по уровню
			if(actionRestriction.condition_type == 1 && GameState.Instance.getUserLevel(-1, false) < actionRestriction.condition_value)
			{
				// Type 1 fails when the player's level is below condition_value.
				result = false;
			}
			else if(actionRestriction.condition_type == 2 && GameState.Instance.PaySum < actionRestriction.condition_value)
			{
				// Type 2 fails when the player's PaySum is below condition_value.
				result = false;
			}
			else if(actionRestriction.condition_type == 5 && GameState.Instance.PaySum > actionRestriction.condition_value)
			{
				// Type 5 fails when PaySum is above condition_value. Any other condition_type is
				// ignored by this check.
				result = false;
			}
		}

		return result;
	}

	/// <summary>
	/// Looks a custom variable up by exact name.
	/// </summary>
	public static string GetCustomVariable(string name)
	{
		// Names are compared with case-sensitive string equality.
		List<CustomVariables> variables = customVariables.list.Where(variable => variable.name == name).ToList();

		if(variables.Count > 0)
		{
			// When several rows share the name, the first one in table order wins.
			return variables[0].value;
		}

		// Null signals that no variable has this name; callers must check for it before using the
		// value.
		return null;
	}

    // Получить сущность комнаты из конфигурационного файла.
    public static RoomConfiguration GetRoom(int roomId) {
        // The local variable shares its name with the static field, so the field is reached below
        // through the class name.
        RoomConfiguration roomConfiguration;
        // A missing room id returns the type's default value.
        GameConfiguration.roomConfiguration.dict.TryGetValue(roomId, out roomConfiguration);

        return roomConfiguration;
    }

    // Получить список комнат региона.
    public static List<RoomConfiguration> GetRegionRooms(int regionId) {
        // Returns the rooms whose Region equals regionId, in table order.
        List<RoomConfiguration> result = new List<RoomConfiguration>();

        foreach (RoomConfiguration rc in roomConfiguration.list) {
            if (rc.Region == regionId) {
                result.Add(rc);
            }
        }

        return result;
    }

    // Получить сущности ROOM_COST из конфигурационного файла.
    public static List<RoomCostConfiguration> GetRoomCost(int roomId) {
        // Keeps every cost row for this room. FillRooms calls this once per room.
        List<RoomCostConfiguration> result = new List<RoomCostConfiguration>();
        foreach (RoomCostConfiguration roomCost in roomCostConfiguration.list) {
            if (roomCost.room_id == roomId) {
                result.Add(roomCost);
            }
        }

        return result;
    }

    // Получить предметы для сбора из комнаты.
    public static List<ItemConfiguration> GetRoomItems(int roomId) {
        // Turns each collection row for the room into its item record through GetItem, in table
        // order.
        List<ItemConfiguration> result = new List<ItemConfiguration>();
        foreach (RoomCollectionItemConfiguration roomItemConfig in roomCollectionItemConfiguration.list) {
            if (roomItemConfig.room_id == roomId) {
                // An item id that is not in the item table adds GetItem's default value to the
                // list instead of being skipped.
                result.Add(GetItem(roomItemConfig.item_id));
            }
        }

        return result;
    }

    // Получить вероятность выпадения предмета с рецепта байера.
    public static float GetOrderCollectionProbability(int regionId) {
        // The first row for the region wins if the table holds several.
        foreach (OrderCollectionProbabilityConfiguration o in orderCollectionProbabilityConfiguration.list) {
            if (o.region_id == regionId) {
                return o.probability;
            }
        }

        // A region with no row gets probability 0.
        return 0;
    }

    // Получить награду за сбор комнаты.
    public static List<CollectionRewardConfiguration> GetRoomRewards(int roomId) {
        // Collects every collection reward row for the room. No rows yields an empty list.
        List<CollectionRewardConfiguration> result = new List<CollectionRewardConfiguration>();
        foreach (CollectionRewardConfiguration crc in collectionRewardConfiguration.list) {
            if (crc.room_id == roomId) {
                result.Add(crc);
            }
        }

        return result;
    }
}
