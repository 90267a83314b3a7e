/*
 * Builds a per-item snapshot that order and boat generation can weigh. The constructor reads the
 * item's configuration and the live game state into counters and flags: open orders, unfinished
 * boats, factory crafts and warehouse order history. PrepareFittableItems is the entry point. It
 * builds one instance per configured item that the user's level and the purpose allow, drops boat
 * candidates whose production chain is unavailable or too slow, then links each survivor to its
 * ingredients and same-sub_type products among the survivors.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;

public class GeneratorItem : WeightedItem {
	public ItemConfiguration itemConfiguration;
	public UserBuilding itemFactory;

	public int currentGeneratedCount;
	/// <summary>
	/// Counts cost entries, not orders, so an order listing the item in two cost lines adds two.
	/// </summary>
	public int currentOrdersCountWithItem;
	public int currentBoatsCountWithItem;
	public int ordersWithoutProduct;
	public int ordersWithoutProductsFromThisFactory;

	public bool factoryWasBuilt;
	public bool factoryForIngridientsWasBuilt;
	public bool hasOrderWithProductFromThisFactory;
	public bool isFirstProductInFactory;

	public const int PURPOSE_ORDERS = 1;
	public const int PURPOSE_BOATS = 2;

	public List<GeneratorItem> ingridients = new List<GeneratorItem>();
	public List<GeneratorItem> sameFactoryProducts = new List<GeneratorItem>();

	public bool wasCanceled = false;

	public int readyToPickCount;

	public GeneratorItem(int itemId, int purpose) {
		itemConfiguration = GameConfiguration.GetItem(itemId);

		// Creates an empty warehouse entry when it is missing, so the itemsHolder.dict[itemId]
		// lookup in the orders branch below cannot miss.
		if (!GameState.Instance.itemsHolder.dict.ContainsKey(itemId)) {
			GameState.Instance.addWarehouse(itemId, 0, false);
		}

		for (int i = 0; i < GameState.Instance.ordersHolder.list.Count; i++) {
			for (int j = 0; j < GameState.Instance.ordersHolder.list[i].cost.Count; j++) {
				if (GameState.Instance.ordersHolder.list[i].cost[j].item_id == itemId) {
					currentOrdersCountWithItem++;
				}
				// Set when any open order asks for a different item of the same sub_type.
				if (GameConfiguration.GetItem(GameState.Instance.ordersHolder.list[i].cost[j].item_id).item_sub_type == itemConfiguration.item_sub_type && GameState.Instance.ordersHolder.list[i].cost[j].item_id != itemConfiguration.id) {
					hasOrderWithProductFromThisFactory = true;
				}
			}
		}

		foreach (UserBoat userBoat in GameState.Instance.boatsHolder.list) {
			// Only boats whose finish_time is still 0 are counted.
			if (userBoat.finish_time == 0) {
				foreach (UserBoatCost boatCost in userBoat.cost) {
					if (boatCost.item_id == itemId) {
						currentBoatsCountWithItem++;
					}
				}
			}
		}

		List<UserBuilding> factoriesByType = GameState.Instance.GetBuildingsByType(BuildingConfiguration.BUILDING_TYPE_FACTORY);

		foreach (UserBuilding factory in factoriesByType) {
			if (factory.crafts.Count > 0) {
				int currentTime = Helpers.GetCurrentTime();
				// A craft is ready to pick once its finish_time is at or before the current time.
				List<UserCraft> craftsReadyToPick = factory.crafts.Where(userCraft => userCraft.finish_time <= currentTime).ToList();

				readyToPickCount = craftsReadyToPick.Count;
			}
		}

		if (purpose == PURPOSE_ORDERS) {
			// Example: a lastGeneratedOrderId of 40 with the item last seen in order 35 gives 5.
			ordersWithoutProduct = GameState.Instance.lastGeneratedOrderId - GameState.Instance.itemsHolder.dict[itemId].lastOrderIdWithItem;

			// Starts at the largest gap and takes the minimum over all warehouse items of this
			// sub_type, this item included; siblings last seen in orders 35 and 38 out of 40 give
			// 2.
			ordersWithoutProductsFromThisFactory = GameState.Instance.lastGeneratedOrderId;
			for (int i = 0; i < GameState.Instance.itemsHolder.list.Count; i++) {
				if (GameConfiguration.GetItem(GameState.Instance.itemsHolder.list[i].item_id).item_sub_type == itemConfiguration.item_sub_type) {
					ordersWithoutProductsFromThisFactory = Mathf.Min(ordersWithoutProductsFromThisFactory, GameState.Instance.lastGeneratedOrderId - GameState.Instance.itemsHolder.list[i].lastOrderIdWithItem);
				}
			}
		}

		if (itemConfiguration.item_building_type == ItemConfiguration.ITEM_BUILDING_TYPE_FACTORY ||
		    itemConfiguration.item_building_type == ItemConfiguration.ITEM_BUILDING_TYPE_ANIMAL) {
			if (GameConfiguration.recipeConfiguration.dict.ContainsKey(itemId)) {
				// Both flags start false; items without a recipe entry, or of other building
				// types, count as fully available.
				factoryWasBuilt = IsFactoryBuiltForItem(itemId);

				if (itemConfiguration.item_building_type == ItemConfiguration.ITEM_BUILDING_TYPE_FACTORY) {
					List<RecipeIngredientConfiguration> costItems = GameConfiguration.GetRecipeCost(itemId);

					// Non-factory ingredients count as available, and the first factory ingredient
					// without a finalized building stops the loop with false. An empty recipe
					// leaves the flag false.
					for (int j = 0; j < costItems.Count; j++) {
						if (GameConfiguration.GetItem(costItems[j].item_id).item_building_type != ItemConfiguration.ITEM_BUILDING_TYPE_FACTORY) {
							factoryForIngridientsWasBuilt = true;
							continue;
						}

						factoryForIngridientsWasBuilt = IsFactoryBuiltForItem(costItems[j].item_id);
						if (!factoryForIngridientsWasBuilt) {
							break;
						}
					}
				}
				else {
					// Animal items have no ingredient chain to check.
					factoryForIngridientsWasBuilt = true;
				}
			}
			else {
				factoryWasBuilt = true;
				factoryForIngridientsWasBuilt = true;
			}
		}
		else {
			factoryWasBuilt = true;
			factoryForIngridientsWasBuilt = true;
		}

		isFirstProductInFactory = itemConfiguration.is_first == 1;
	}

	/// <summary>
	/// The availability filters below apply to PURPOSE_BOATS only, so order candidates keep items
	/// whose factories are not built yet.
	/// </summary>
	public static List<GeneratorItem> PrepareFittableItems(int purpose) {
		int level = GameState.Instance.getUserLevel();

		List<GeneratorItem> generatorItems = new List<GeneratorItem>();

		for (int i = 0; i < GameConfiguration.items.list.Count; i++) {
			if (GameConfiguration.items.list[i].level <= level) {
				if (((purpose == PURPOSE_ORDERS &&
				    GameConfiguration.items.list[i].for_orders == 1)
				    ||
				    (purpose == PURPOSE_BOATS &&
				    GameConfiguration.items.list[i].for_boats == 1))) {
					GeneratorItem generatorItem = new GeneratorItem(GameConfiguration.items.list[i].id, purpose);

					if (purpose == PURPOSE_BOATS && !generatorItem.factoryWasBuilt) {
						continue;
					}

					if (purpose == PURPOSE_BOATS && !generatorItem.factoryForIngridientsWasBuilt) {
						continue;
					}

					// Skips an item unlocked at exactly the current level when it is its factory's
					// first product.
					if (purpose == PURPOSE_BOATS && generatorItem.itemConfiguration.level == level && generatorItem.isFirstProductInFactory) {
						continue;
					}

					// Below level 8 a sum_time of 3000 or more is dropped, and below 10 one of
					// 10000 or more; level 9 with 5000 passes, level 7 with 3000 does not.
					if (purpose == PURPOSE_BOATS && level < 8) {
						if (generatorItem.itemConfiguration.sum_time >= 3000) {
							continue;
						}
					}

					if (purpose == PURPOSE_BOATS && level < 10) {
						if (generatorItem.itemConfiguration.sum_time >= 10000) {
							continue;
						}
					}
					generatorItems.Add(generatorItem);
				}
			}
		}

		// Links are made only within the filtered list, so a dropped ingredient never appears in
		// ingridients; sameFactoryProducts includes the item itself.
		for (int i = 0; i < generatorItems.Count; i++) {
			List<RecipeIngredientConfiguration> costItems = GameConfiguration.GetRecipeCost(generatorItems[i].itemConfiguration.id);

			for (int j = 0; j < generatorItems.Count; j++) {
				for (int k = 0; k < costItems.Count; k++) {
					if (generatorItems[j].itemConfiguration.id == costItems[k].item_id) {
						generatorItems[i].ingridients.Add(generatorItems[j]);
					}
				}

				if (generatorItems[j].itemConfiguration.item_sub_type == generatorItems[i].itemConfiguration.item_sub_type) {
					generatorItems[i].sameFactoryProducts.Add(generatorItems[j]);
				}
			}
		}

		return generatorItems;
	}

	/// <summary>
	/// Non-factory, non-animal items return true; otherwise any Finalized building among the item's
	/// group types gives true, and no groups gives false.
	/// </summary>
	private static bool IsFactoryBuiltForItem(int itemId) {
		List<int> factories;
		if (GameConfiguration.GetItem(itemId).item_building_type == ItemConfiguration.ITEM_BUILDING_TYPE_FACTORY) {
			factories = GameConfiguration.GetRecipeBuildingGroupTypes(itemId);
		}
		else if (GameConfiguration.GetItem(itemId).item_building_type == ItemConfiguration.ITEM_BUILDING_TYPE_ANIMAL) {
			factories = GameConfiguration.GetAnimalBuildingGroupTypes(itemId);
		}
		else {
			return true;
		}

		List<UserBuilding> factoriesToCompare = new List<UserBuilding>();
		for (int j = 0; j < factories.Count; j++) {
			factoriesToCompare.AddRange(GameState.Instance.GetBuildingsByGroupType(factories[j]));
		}

		for (int j = 0; j < factoriesToCompare.Count; j++) {
			if (factoriesToCompare[j].Finalized) {
				return true;
			}
		}

		return false;
	}
}
