/*
 * Holds one player's saved farm state as a lazily created singleton and provides the inventory,
 * order, building and persistence operations the game runs against it. Load chooses a source
 * (local save, a passed-in encoded string, or a fresh start), and FillGameState copies or builds
 * every StateHolder and then applies the daily chest and ad resets. Load must run before the other
 * methods, because the holders stay null until then. Inventory changes go through addWarehouse and
 * decreaseWarehouse, which raise EventManager events. The generic list helpers read item_id and
 * item_count by reflection, and TryToBuy and TryToCollect combine these checks with UI fallbacks.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Random = UnityEngine.Random;

/// <summary>
/// Serializable so the whole object can be written and read back through DataSaver. myItemsHolder
/// is marked NonSerialized and is left out of that round trip.
/// </summary>
[System.Serializable]
public class GameState
{
	/// <summary>
	/// Defaults of -1 in this class mark a value that has not been set yet. For example,
	/// FillGameState compares LastChestDay against real day timestamps, so its -1 never matches and
	/// the first load counts as a new chest day.
	/// </summary>
	public int typhoonTimer = -1;

	public List<int> completedHeroOrders = new List<int>();

	public List<UserBoatCost> LastBoatCost = new List<UserBoatCost>();

	public List<string> CompletedTutorials = new List<string>();
	public List<string> RememberedTutorialsSteps = new List<string>();
	public int LastSessionStart = -1;
	public int NextDailyBonusAt = -1;

	public SystemInfoContainer systemInfo;
	public int lastGeneratedOrderId;
	public int lastStartOrderId;

	public bool SoundsEnabled = true;
	public bool MusicEnabled = true;

	/// <summary>
	/// Static, so it is not part of the saved object. FillGameState sets it on every load: false
	/// when a save was restored, true for a fresh start.
	/// </summary>
	public static bool newGame = true;

	public int CurrentDailyDay;
	public int BoughtBoats = 1;
	public int LastGeneratedBoatId;
	public int BoatsWithoutExtensionMaterials;

	public float PaySum;
	public int PayCount;
	public bool FacebookIdIsSet;
	public bool LotteryPayed;
	public List<ItemWithCount> LotteryChests = new List<ItemWithCount>();

	public List<int> UnwatchedBuildingGroupTypes = new List<int>();

	public int LastChestDay = -1;
	public int LastOpenedChestDay = -1;
	public int LastChestTime = -1;

	public int RateMeLastTime = -1;
	public int RateMeCanceledTimes = 0;
	public bool RateMeDontShow = false;

	public int AdsLastDay = -1;
	public int AdsDailyCount = 0;

	public int OrdersCompleteCount = 0;
	public int OrdersCanceledCount = 0;
	public int BoatsSendCount = 0;

	public StateHolder<UserItem> itemsHolder;
	public StateHolder<UserBuilding> buildingsHolder;
	public StateHolder<UserOrder> ordersHolder;
	public StateHolder<UserOrderCost> orderCostsHolder;
	public StateHolder<UserOrderResult> orderResultsHolder;
	public StateHolder<UserSeed> seedsHolder;
	public StateHolder<UserAnimal> animalsHolder;
	public StateHolder<UserBoat> boatsHolder;
	public StateHolder<UserBoatCost> boatCostsHolder;
	public StateHolder<UserBoatReward> boatRewardsHolder;
	public StateHolder<UserExtension> extensionsHolder;
	public StateHolder<UserTree> treesHolder;
	public StateHolder<UserMineReward> mineRewardHolder;
	public StateHolder<UserAction> actionsHolder;
	public StateHolder<UserHeroQuest> heroQuests;
	public StateHolder<UserHeroRewards> heroRewards;
	public StateHolder<UserChest> heroChests;
	public StateHolder<UserRoom> roomsHolder;

	public bool isLoaded = false;
	private static GameState instance;
	public const string SAVE_NAME = "gameState.save";

	/// <summary>
	/// Used only when meVisitingFriend is true, in which case the inventory helpers read and write
	/// this holder instead of itemsHolder.
	/// </summary>
	[System.NonSerialized]
	public StateHolder<UserItem> myItemsHolder;

	/// <summary>
	/// Created on first access with field defaults only. All StateHolder fields are null until Load
	/// or FillGameState assigns them.
	/// </summary>
	public static GameState Instance {
		get {
			if(instance == null){
				instance = new GameState();
			}
			return instance;
		}
	}

	/// <summary>
	/// Walks level numbers upward from 1 and keeps the last level whose exp threshold is reached,
	/// stopping at the first one that is not. For example, with thresholds 0, 100 and 250, an exp
	/// of 120 gives level 2. Every key from 1 to the largest key must exist, because the dictionary
	/// indexer is used. Passing userExp skips the inventory lookup.
	/// </summary>
	public int getUserLevel(int userExp = -1, bool meVisitingFriend = false){
		int currentExp = userExp != -1 ? userExp : getItemCount(ItemConfiguration.ITEM_EXP, meVisitingFriend);
		int currentLevel = 1;
		for (int i = 1; i <= GameConfiguration.levels.dict.Keys.Max(); i++) {
			if (currentExp >= GameConfiguration.levels.dict[i].exp) {
				currentLevel = i;
			} else {
				break;
			}
		}
		return currentLevel;
	}

	/// <summary>
	/// Returns 0 for an item the player has never held, so callers never see null.
	/// </summary>
	public int getItemCount(int itemId, bool meVisitingFriend = false) {
		UserItem userItem;
		if(meVisitingFriend)
			myItemsHolder.dict.TryGetValue(itemId, out userItem);
		else
			itemsHolder.dict.TryGetValue(itemId, out userItem);
		return userItem!=null ?userItem.item_count:0;
	}

	public bool heroExists(int itemId) {
		UserItem userItem;
		itemsHolder.dict.TryGetValue(itemId, out userItem);
		return userItem != null;
	}

	/// <summary>
	/// Adds up counts for item ids above 100 only. Lower ids are left out of the total.
	/// </summary>
	public int getWarehouseCount() {
		int retVal = 0;
		foreach (var item in itemsHolder.list) {
			if (item.item_id > 100)
				retVal += item.item_count;
		}
		return retVal;
	}

	/// <summary>
	/// Creates the UserItem entry on the first addition. Otherwise it adds to the count, except for
	/// hero items, where crossing a multiple of 100 triggers a reward.
	/// </summary>
	public void addWarehouse(int itemId, int count, bool meVisitingFriend = false) {
		UserItem userItem;
		if(meVisitingFriend)
			myItemsHolder.dict.TryGetValue(itemId, out userItem);
		else
			itemsHolder.dict.TryGetValue(itemId, out userItem);
		if (userItem != null) {
			// For a hero item, the count is snapped down to the new multiple of 100 when it
			// crosses a hundred boundary. For example, 180 + 50 gives floor(230/100) = 2, which is
			// greater than 1, so the count becomes 200 and the extra 30 is dropped. Without a
			// crossing, the count just grows.
			if (itemId >= ItemConfiguration.ITEM_MIN_HERO_ID && itemId <= ItemConfiguration.ITEM_MAX_HERO_ID) {
				int amount = Mathf.FloorToInt(userItem.item_count/100f);
				if (Mathf.FloorToInt((userItem.item_count+count)/100f) > amount) {
					userItem.item_count = Mathf.FloorToInt((userItem.item_count+count)/100f) * 100;
					// A draw of 0..99 picks the reward type: below 30 (30%), 30–53 (24%), 54–76
					// (23%), 77–99 (23%). The hero numbered 1, crossing its first hundred (amount
					// 0), always gets the letter, whatever the draw.
					int retVal = Random.Range(0, 100);
					if (retVal < 30 || ((itemId - ItemConfiguration.ITEM_MIN_HERO_ID+1) == 1 && amount == 0)) { // Hero
						// The hero number is 1-based, counted from ITEM_MIN_HERO_ID. The reward is
						// stored untaken, to be claimed elsewhere.
						heroRewards.add(new UserHeroRewards(){hero_id = itemId - ItemConfiguration.ITEM_MIN_HERO_ID+1, hero_reward_type = UserHeroRewards.REWARD_TYPE_LETTER, is_taken = 0
						});
					} else if (retVal < 54) { //Wheel
						heroRewards.add(new UserHeroRewards(){hero_id = itemId - ItemConfiguration.ITEM_MIN_HERO_ID+1, hero_reward_type = UserHeroRewards.REWARD_TYPE_ITEM, item_id = 480, item_count = 1, is_taken = 0
						});
					} else if (retVal < 77) { //Tent
						heroRewards.add(new UserHeroRewards(){hero_id = itemId - ItemConfiguration.ITEM_MIN_HERO_ID+1, hero_reward_type = UserHeroRewards.REWARD_TYPE_ITEM, item_id = 481, item_count = 1, is_taken = 0
						});
					} else { //Chest
						heroRewards.add(new UserHeroRewards(){hero_id = itemId - ItemConfiguration.ITEM_MIN_HERO_ID+1, hero_reward_type = UserHeroRewards.REWARD_TYPE_ITEM, item_id = 482, item_count = 1, is_taken = 0
						});
					}
				} else
					userItem.item_count+=count;
			} else
				userItem.item_count+=count;
		} else {
			UserItem item = new UserItem(itemId, count);
			if(meVisitingFriend)
				myItemsHolder.add(item);
			else
				itemsHolder.add(item);
		}
		
		if (itemId == ItemConfiguration.ITEM_MONEY)
			SoundPlayer.instance.PlayMoney();

		// Raises three events: one for this id, one general, and one for the item's configured
		// type. GameConfiguration.GetItem must know the id, because item_type is read from its
		// result.
		EventManager.TriggerEvent("EventManager.ItemCountChanged." + itemId);
		EventManager.TriggerEvent("EventManager.ItemCountChanged");	
		var item_ = GameConfiguration.GetItem(itemId);
		
		EventManager.TriggerEvent("EventManager.ItemCountChangedtype"+ item_.item_type);	
		
		// The tutorial engine is re-evaluated after every addition, since tutorial steps can
		// depend on inventory.
		GameManager.instance.TutorialEngine.Process();
	}
	
	/// <summary>
	/// Subtracts only when the entry exists with enough stock. If there is too little, nothing
	/// changes and no event fires. Unlike addWarehouse, this method raises no item-type event and
	/// does not process the tutorial.
	/// </summary>
	public void decreaseWarehouse(int itemId, int count, bool meVisitingFriend = false) {
		UserItem userItem;
		if(meVisitingFriend)
			myItemsHolder.dict.TryGetValue(itemId, out userItem);
		else
			itemsHolder.dict.TryGetValue(itemId, out userItem);
		if (userItem.item_id == itemId && userItem.item_count >= count) {
			userItem.item_count -= count;
			EventManager.TriggerEvent("EventManager.ItemCountChanged." + itemId);
			EventManager.TriggerEvent("EventManager.ItemCountChanged");
		}
	}

	/// <summary>
	/// Returns true for an empty dictionary. It stops at the first item whose held count is below
	/// the required value.
	/// </summary>
	public bool HasItems(Dictionary<int, int> items, bool meVisitingFriend = false) {
		foreach(KeyValuePair<int, int> entry in items) {
			if (getItemCount(entry.Key, meVisitingFriend) < entry.Value)
				return false;
		}
		return true;
	}
	
	/// <summary>
	/// Reflection lets any list element type work as long as it has public fields named item_id and
	/// item_count. Convert.ToInt32 accepts any numeric field type. The check stops at the first
	/// shortfall.
	/// </summary>
	public bool HasItems<T>(List<T> items, bool meVisitingFriend = false){
		for (int i=0; i < items.Count; i++) {
			Type type = items[i].GetType();
			FieldInfo itemIdField = type.GetField("item_id");
			FieldInfo itemCountField = type.GetField("item_count");
			int itemId = Convert.ToInt32(itemIdField.GetValue(items[i]));
			int itemCount = Convert.ToInt32(itemCountField.GetValue(items[i]));
			if (getItemCount(itemId, meVisitingFriend) < itemCount)
				return false;
		}
		return true;
	}
	
	/// <summary>
	/// Each element is added through addWarehouse, so hero-threshold rewards and events apply to
	/// each one. The increase is then reported to analytics with the given source.
	/// </summary>
	public void AddItems<T>(List<T> items, string source, int sourceId = 0, bool meVisitingFriend = false){
		for (int i=0; i < items.Count; i++) {
			Type type = items[i].GetType();
			FieldInfo itemIdField = type.GetField("item_id");
			FieldInfo itemCountField = type.GetField("item_count");
			
			int itemId = Convert.ToInt32(itemIdField.GetValue(items[i]));
			int itemCount = Convert.ToInt32(itemCountField.GetValue(items[i]));
			addWarehouse(itemId, itemCount, meVisitingFriend);
			AnalyticsProcessor.TrackResourceIncrease(itemId, itemCount, source, sourceId);
		}
	}
	
	/// <summary>
	/// Each element goes through decreaseWarehouse, which skips silently when stock is too low.
	/// Analytics still records the decrease in that case.
	/// </summary>
	public void DecreaseItems<T>(List<T> items, string source, string sourceId, bool meVisitingFriend = false){
		for (int i=0; i < items.Count; i++) {
			Type type = items[i].GetType();
			FieldInfo itemIdField = type.GetField("item_id");
			FieldInfo itemCountField = type.GetField("item_count");
			
			int itemId = Convert.ToInt32(itemIdField.GetValue(items[i]));
			int itemCount = Convert.ToInt32(itemCountField.GetValue(items[i]));
			decreaseWarehouse(itemId, itemCount, meVisitingFriend);
			AnalyticsProcessor.TrackResourceDecrease(itemId, itemCount, source, sourceId);
		}
	}
	
	/// <summary>
	/// Only incoming items at or above MINIMUM_VALUABLE_ITEM count toward capacity, apart from the
	/// four listed tool ids. The incoming total plus the stored valuable total must fit within the
	/// first warehouse building's specific_1. For example, capacity 50, stored 45 and incoming 6
	/// gives 51, which returns false.
	/// </summary>
	public bool CanCollect<T>(List<T> items, bool meVisitingFriend = false) {
		int valuableItemsCount = 0;
		for (int i = 0; i < items.Count; i++) {
			Type type = items[i].GetType();
			FieldInfo itemIdField = type.GetField("item_id");
			FieldInfo itemCountField = type.GetField("item_count");
			int itemId = Convert.ToInt32(itemIdField.GetValue(items[i]));
			int itemCount = Convert.ToInt32(itemCountField.GetValue(items[i]));
			if (itemId >= ItemConfiguration.MINIMUM_VALUABLE_ITEM
				&& itemId != ItemConfiguration.ITEM_MINE_PICK
				&& itemId != ItemConfiguration.ITEM_MINE_SQUIB
				&& itemId != ItemConfiguration.ITEM_MINE_DYNAMITE
				&& itemId != ItemConfiguration.ITEM_WATERING_CAN)
				valuableItemsCount += itemCount;
		}
		// Needs at least one building of warehouse type; index 0 is used directly.
		float maxValuableItemCount = GameConfiguration.GetBuilding(Instance.GetBuildingsByType(BuildingConfiguration.BUILDING_TYPE_WAREHOUSE)[0].building_id).specific_1;
		return valuableItemsCount + GetValuableItemsCount() <= maxValuableItemCount;
	}
	
	/// <summary>
	/// If everything fits, the items are optionally added and onCollect runs. If not, the warehouse
	/// FinalizeWindow opens, and neither the items are added nor onCollect is called on that path.
	/// </summary>
	public void TryToCollect<T>(List<T> items, string source, int sourceId, Action onCollect, bool addAfterCollect = true, bool meVisitingFriend = false) {
		if (CanCollect(items, meVisitingFriend)) {
			if (addAfterCollect)
				AddItems(items, source, sourceId, meVisitingFriend);
			onCollect();
		} else {
			GameManager.instance.GUI.showWindow("FinalizeWindow", null, delegate {
				GameManager.instance.GUI.Windows["FinalizeWindow"].GetComponent<FinalizeWindow>().Init(GameState.Instance.GetBuildingsByType(BuildingConfiguration.BUILDING_TYPE_WAREHOUSE)[0], delegate {
					// On confirm, the warehouse's building_id moves to the next configuration id
					// and its placed scene object is refreshed. This raises specific_1 only if the
					// next configuration has a larger value.
					GetBuildingsByType(BuildingConfiguration.BUILDING_TYPE_WAREHOUSE)[0].building_id += 1;
					GameManager.instance.location.PlacedBuildings[GetBuildingsByType(BuildingConfiguration.BUILDING_TYPE_WAREHOUSE)[0]].UpdateState();
				});
			});
		}
	}
	
	/// <summary>
	/// When every cost is covered, the costs are optionally deducted and callback runs. Otherwise
	/// only the first missing item decides the UI: diamonds open the crystal bank, and anything
	/// else opens BuyWindow. After the purchase, BuyWindow deducts the original costs and runs the
	/// same callback.
	/// </summary>
	public void TryToBuy<T>(List<T> items, string source, string sourceId, Action callback, bool decreaseAfterBuy = true, bool meVisitingFriend = false) {
		if (HasItems(items, meVisitingFriend)) {
			if (decreaseAfterBuy)
				DecreaseItems(items, source, sourceId, meVisitingFriend);
			callback();
		} else {
			List<UserItem> absentItems = GetAbsentItems(items, meVisitingFriend);
			if (absentItems.Count > 0) {
				if (absentItems[0].item_id == ItemConfiguration.ITEM_DIAMONDS) {
					GameManager.instance.GUI.ShowBankWithCrystals();
				} else {
					// The missing list is computed a second time here, from current inventory, to
					// pass as the window's data.
					GameManager.instance.GUI.showWindow("BuyWindow", GetAbsentItems(items, meVisitingFriend), delegate {
						if (decreaseAfterBuy)
							DecreaseItems(items, source, sourceId, meVisitingFriend);
						callback();
					});
				}
			}
		}
	}

	/// <summary>
	/// For each requirement that is not covered, returns the shortfall rounded up to whole packs.
	/// For example, a shortfall of 7 with pack_count 5 gives ceil(1.4) = 2 packs, so 10. When
	/// pack_count is 1 or less, the exact shortfall is kept.
	/// </summary>
	public List<UserItem> GetAbsentItems<T>(List<T> items, bool meVisitingFriend = false){
		List<UserItem> retVal = new List<UserItem>();
		for (int i = 0; i < items.Count; i++) {
			Type type = items[i].GetType();
			FieldInfo itemIdField = type.GetField("item_id");
			FieldInfo itemCountField = type.GetField("item_count");
			
			int itemId = Convert.ToInt32(itemIdField.GetValue(items[i]));
			int itemCount = Convert.ToInt32(itemCountField.GetValue(items[i]));
			int lackingCount = itemCount - getItemCount(itemId, meVisitingFriend);
			if (lackingCount > 0) {
				ItemConfiguration itemConfiguration = GameConfiguration.GetItem(itemId);
				if (itemConfiguration.pack_count > 1) {
					int packCount = Mathf.CeilToInt((float)lackingCount / itemConfiguration.pack_count);
					lackingCount = packCount * itemConfiguration.pack_count;
				}
				retVal.Add(new UserItem(itemId, lackingCount));
			}
		}
		return retVal;
	}
	
	/// <summary>
	/// From item packs with priority above 0 and action_type 2, adds the first one in list order
	/// that passes GameConfiguration.CheckActionRestrictions. At most one action is added, and none
	/// if nothing passes.
	/// </summary>
	public void PickAnyStartingAction() {
		List<ItemPackConfiguration> buyableConfigurations = GameConfiguration.itemPackConfiguration.list;
		List<ItemPackConfiguration> phoneShopConfigurations = buyableConfigurations.Where(itemPack => itemPack.priority > 0 && itemPack.action_type > 0 && itemPack.action_type == 2).ToList();
		foreach(ItemPackConfiguration itemPack in phoneShopConfigurations) {
			if (GameConfiguration.CheckActionRestrictions(itemPack)) {
				AddAction(itemPack);
				break;
			}
		}
	}
	
	/// <summary>
	/// finish_time ends the active period. new_finish_time also adds the cooldown, so for duration
	/// 3600 and cooldown 600 they are now+3600 and now+4200. The player's level at start is stored
	/// with the action.
	/// </summary>
	public void AddAction(ItemPackConfiguration itemPackConfiguration) {
		int currentTime = Helpers.GetCurrentTime();
		actionsHolder.add(new UserAction() {
			action_id = itemPackConfiguration.id,
			start_time = currentTime,
			finish_time = currentTime + itemPackConfiguration.duration,
			get = 0,
			new_finish_time = currentTime + itemPackConfiguration.duration + itemPackConfiguration.cooldown,
			user_level = getUserLevel()
		});
	}
	
	/// <summary>
	/// Pays order.cost through TryToBuy, possibly via the buy window. Only the hero-range results
	/// are granted and animated here, toward the Orders window. finish = -1 marks the order as
	/// sent. The other results are granted later by GetOrderReward.
	/// </summary>
	public void SendOrder(UserOrder order, Action onSend) {
		TryToBuy(order.cost, "Order", order.pattern.ToString(), delegate {
			List<UserOrderResult> itemResults = order.result.Where(result => result.item_id >= ItemConfiguration.ITEM_MIN_HERO_ID && result.item_id <= ItemConfiguration.ITEM_MAX_HERO_ID).ToList();
			AddItems(itemResults, "Order", order.pattern);
			FlyingIcon.AnimateIcons(itemResults, GameManager.instance.GUI.Windows["Orders"].transform);
			order.finish = -1;
			onSend();
			OrdersCompleteCount++;
			AnalyticsProcessor.TrackOrderSend(order.pattern, order.index);
		});
	}
	
	/// <summary>
	/// Records progress before removing the order. A normal order moves lastStartOrderId forward
	/// only, never back. Special and super orders append their start id to completedHeroOrders.
	/// </summary>
	public void GetOrderReward(UserOrder order, Transform transform) {
		if (order.pattern == UserOrder.PATTERN_NORMAL && order.start_order_id > lastStartOrderId) {
			lastStartOrderId = order.start_order_id;
		} else if (order.pattern == UserOrder.PATTERN_SPECIAL || order.pattern == UserOrder.PATTERN_SUPER) {
			completedHeroOrders.Add(order.start_order_id);
		}
		// Grants the results outside the hero id range, which is the exact complement of what
		// SendOrder granted.
		List<UserOrderResult> itemResults = order.result.Where(result => result.item_id < ItemConfiguration.ITEM_MIN_HERO_ID || result.item_id > ItemConfiguration.ITEM_MAX_HERO_ID).ToList();
		AddItems(itemResults, "Order", order.pattern);
		FlyingIcon.AnimateIcons(itemResults, transform);
		// The super-order count is taken before deletion, leaving out this order. If
		// OrdersGenerator.CheckCount then yields more super orders than that, even when replacing
		// this one, the indicator animates.
		int lastSuperCount = ordersHolder.list.Count( userOrder => userOrder.pattern == UserOrder.PATTERN_SUPER && userOrder != order);
		ordersHolder.delete(order);
		OrdersGenerator.CheckCount();

		if (ordersHolder.list.Count( userOrder => userOrder.pattern == UserOrder.PATTERN_SUPER) > lastSuperCount) {
			// Passes the 1-based hero number of the first hero-range result in the first remaining
			// super order. At least one such result must exist, because [0] is indexed directly.
			GameManager.instance.GUI.SuperHeroIndicator.AnimateEntrance(ordersHolder.list.Where(userOrder => userOrder.pattern == UserOrder.PATTERN_SUPER).ToList()[0].result.Where(item => item.item_id >= ItemConfiguration.ITEM_MIN_HERO_ID && item.item_id <= ItemConfiguration.ITEM_MAX_HERO_ID).ToList()[0].item_id - ItemConfiguration.ITEM_MIN_HERO_ID+1, order.result.Count);
		}

		GameManager.instance.TutorialEngine.Process();
	}

	/// <summary>
	/// Does not remove the order. It starts a cancel timer of orders_cancel_time minutes in seconds
	/// (for example, 5 gives 300 s), and CheckCanceledOrders removes the order once that timer
	/// expires.
	/// </summary>
	public void CancelOrder(UserOrder order) {
		int currentTime = Helpers.GetCurrentTime();
		order.cancel_start_time = currentTime;
		order.cancel_finish_time = currentTime + LevelConfiguration.getCurrentLevelConfiguration().orders_cancel_time * 60;
		OrdersCanceledCount++;
		AnalyticsProcessor.TrackOrderCanceled(order.pattern, order.index);
		EventManager.TriggerEvent("EventManager.OrdersUpdated");
	}
	
	/// <summary>
	/// Removes at most one expired canceled order per call. A cancel_finish_time of 0 or less means
	/// the order was never canceled. The break ends the enumeration right after the dictionary is
	/// modified, and additionalAction runs only when something was removed.
	/// </summary>
	public void CheckCanceledOrders(Action additionalAction) {
		int currentTime = Helpers.GetCurrentTime();
		foreach (int orderId in Instance.ordersHolder.dict.Keys) {
			if (Instance.ordersHolder.dict[orderId].cancel_finish_time > 0 && currentTime >= Instance.ordersHolder.dict[orderId].cancel_finish_time) {
				Instance.ordersHolder.deleteById(orderId);
				OrdersGenerator.CheckCount();

				additionalAction();
				break;
			}
		}
	}
	
	/// <summary>
	/// Returns orders in holder list order. The list is empty when no order has the pattern.
	/// </summary>
	public List<UserOrder> getOrdersByPattern(int pattern) {
		List<UserOrder> retVal = new List<UserOrder>();
		for (int i = 0; i < ordersHolder.list.Count; i++) {
			if (ordersHolder.list[i].pattern == pattern)
				retVal.Add(ordersHolder.list[i]);
		}
		return retVal;
	}

	/// <summary>
	/// Considers only valuable items with a positive count. Tab 2 keeps plant and tree items, tab 3
	/// keeps factory, animal and trash items, tab 4 keeps every other building type, and tab 1 or
	/// any other value keeps all of them.
	/// </summary>
	public List<UserItem> getValuableItems(int warehouseTabIndex = 1) {
		List<UserItem> retVal = new List<UserItem>();
		for (int i = 0; i < itemsHolder.list.Count; i++) {
			ItemConfiguration itemConfiguration = GameConfiguration.GetItem(itemsHolder.list[i].item_id);
			if (itemsHolder.list[i].item_id >= ItemConfiguration.MINIMUM_VALUABLE_ITEM && itemsHolder.list[i].item_count > 0) {
				switch(warehouseTabIndex) {
					case 2:
						if (itemConfiguration.item_building_type == ItemConfiguration.ITEM_BUILDING_TYPE_PLANT || itemConfiguration.item_building_type == ItemConfiguration.ITEM_BUILDING_TYPE_TREE) {
							retVal.Add(itemsHolder.list[i]);
						}
						break;
					case 4:
						if (itemConfiguration.item_building_type != ItemConfiguration.ITEM_BUILDING_TYPE_PLANT && itemConfiguration.item_building_type != ItemConfiguration.ITEM_BUILDING_TYPE_TREE && itemConfiguration.item_building_type != ItemConfiguration.ITEM_BUILDING_TYPE_FACTORY && itemConfiguration.item_building_type != ItemConfiguration.ITEM_BUILDING_TYPE_ANIMAL && itemConfiguration.item_building_type != ItemConfiguration.ITEM_BUILDING_TYPE_TRASH) {
							retVal.Add(itemsHolder.list[i]);
						}
						break;
					case 3:
						if (itemConfiguration.item_building_type == ItemConfiguration.ITEM_BUILDING_TYPE_FACTORY || itemConfiguration.item_building_type == ItemConfiguration.ITEM_BUILDING_TYPE_ANIMAL || itemConfiguration.item_building_type == ItemConfiguration.ITEM_BUILDING_TYPE_TRASH) {
							retVal.Add(itemsHolder.list[i]);
						}
						break;
					default:
						retVal.Add(itemsHolder.list[i]);
						break;
				}
			}
		}
		return retVal;
	}

	/// <summary>
	/// Each generated id becomes its own reward entry with count 1, so a repeated id yields
	/// separate entries rather than a combined count.
	/// </summary>
	public void UseMineTool(ItemConfiguration toolConfiguration) {
		List<int> generatedRewards = GameConfiguration.GenerateMineRewards(toolConfiguration);
		foreach(int itemId in generatedRewards) {
			mineRewardHolder.add(new UserMineReward() {
				item_id = itemId,
				item_count = 1
			});
		}
	}

	/// <summary>
	/// Unlike the incoming check in CanCollect, this total includes the tool ids, as long as they
	/// are at or above MINIMUM_VALUABLE_ITEM.
	/// </summary>
	public int GetValuableItemsCount() {
		return itemsHolder.list.Sum(userItem => userItem.item_id < ItemConfiguration.MINIMUM_VALUABLE_ITEM ? 0 : userItem.item_count);
	}
	
	/// <summary>
	/// Linear scan that returns the first seed matching the building id, or null.
	/// </summary>
	public UserSeed getUserSeed(int buildingId){
		foreach(UserSeed userSeed in seedsHolder.list){
			if(userSeed.userBuildingId == buildingId)
				return userSeed;
		}
		return null;
	}
	
	public List<UserAnimal> getUserAnimals(int buildingId) {
		List<UserAnimal> retVal = new List<UserAnimal>();
		foreach(UserAnimal userAnimal in animalsHolder.list) {
			if (userAnimal.city_building_id == buildingId)
				retVal.Add(userAnimal);
		}
		return retVal;
	}
	
	/// <summary>
	/// Matches on the configured type of each building's current building_id, so a building whose
	/// id changes, like an upgraded warehouse, is matched by its new configuration.
	/// </summary>
	public List<UserBuilding> GetBuildingsByType(int type) {
		List<UserBuilding> retVal = new List<UserBuilding>();
		foreach(UserBuilding userBuilding in buildingsHolder.list) {
			if (GameConfiguration.GetBuilding(userBuilding.building_id).type == type)
				retVal.Add(userBuilding);
		}
		return retVal;
	}
	
	public List<UserBuilding> GetBuildingsByGroupType(int groupType) {
		List<UserBuilding> retVal = new List<UserBuilding>();
		foreach(UserBuilding userBuilding in buildingsHolder.list) {
			if (GameConfiguration.GetBuilding(userBuilding.building_id).group_type == groupType)
				retVal.Add(userBuilding);
		}
		return retVal;
	}
	
	public List<UserBuilding> GetBuildingsBySubType(int subType) {
		List<UserBuilding> retVal = new List<UserBuilding>();
		foreach(UserBuilding userBuilding in buildingsHolder.list) {
			if (GameConfiguration.GetBuilding(userBuilding.building_id).sub_type == subType)
				retVal.Add(userBuilding);
		}
		return retVal;
	}
	
	public UserExtension GetUserExtension(int extensionId) {
		foreach(UserExtension userExtension in extensionsHolder.list) {
			if (userExtension.extensionId == extensionId)
				return userExtension;
		}
		return null;
	}
	
	/// <summary>
	/// Counts extensions whose isReady flag is set.
	/// </summary>
	public int GetUserExtensionsReadyCount() {
		int retVal = 0;
		foreach(UserExtension userExtension in extensionsHolder.list) {
			retVal += userExtension.isReady?1:0;
		}
		return retVal;
	}
	
	/// <summary>
	/// Returns the first tree attached to the building id, or null.
	/// </summary>
	public UserTree GetUserTree(int buildignId) {
		foreach(UserTree userTree in treesHolder.list) {
			if (userTree.userBuildingId == buildignId)
				return userTree;
		}
		return null;
	}
	
	/// <summary>
	/// Returns null when the room id has no entry. AddAbsentRooms, which runs on every load, fills
	/// in all configured rooms.
	/// </summary>
	public UserRoom GetUserRoom(int roomId) {
		UserRoom userRoom;
		roomsHolder.dict.TryGetValue(roomId, out userRoom);
		return userRoom;
	}
	
	/// <summary>
	/// Lists every item configured for the room, including ones the player does not hold, with
	/// count 0.
	/// </summary>
	public List<UserItem> GetRoomItems(int roomId) {
		List<UserItem> retVal = new List<UserItem>();
		List<ItemConfiguration> items = GameConfiguration.GetRoomItems(roomId);
		foreach(ItemConfiguration item in items) {
			int count = getItemCount(item.id);
			retVal.Add(new UserItem(item.id, count));
		}
		return retVal;
	}
	
	/// <summary>
	/// Adds an empty UserRoom for each configured room missing from the holder. Existing rooms are
	/// left untouched, so running it repeatedly is harmless.
	/// </summary>
	public void AddAbsentRooms() {
		foreach(RoomConfiguration config in GameConfiguration.roomConfiguration.list) {
			bool contains = roomsHolder.dict.ContainsKey(config.id);
			if (!contains) {
				UserRoom room = new UserRoom(config.id);
				roomsHolder.add(room);
			}
		}
	}
	
	/// <summary>
	/// Tries sources in order: the local save file (only when tryLocalFirst is set and the file is
	/// non-empty), then encodedState, then a new game. An exception from deserializing or from
	/// FillGameState is caught, logged, and moves on to the next source.
	/// </summary>
	public void Load(string encodedState = "", bool tryLocalFirst = false) {
		GameState savedState = null;
		string decoded_string = tryLocalFirst ? DataSaver.LoadLocalSaveString(SAVE_NAME) : string.Empty;
		if (tryLocalFirst && decoded_string != string.Empty) {
			try {
				savedState = DataSaver.DeserializeData<GameState>(decoded_string);
				FillGameState(savedState);
				Debug.Log("LOCAL SAVE");
				return;
			} catch {
				Debug.Log("LOCAL SAVE CORRUPTED");
			}
		}
		if (encodedState != string.Empty) {
			try {
				savedState = DataSaver.DeserializeData<GameState>(encodedState);
				FillGameState(savedState);
				Debug.Log("TAKEN SAVE");
				return;
			} catch {
				Debug.Log("TAKEN SAVE CORRUPTED");
			}
		}
		Debug.Log("START NEW GAME");
		FillGameState(null);
	}

	/// <summary>
	/// When restoring, each holder missing from the save is rebuilt: items and buildings from the
	/// start configuration, and the rest empty. Scalar and list fields are copied as saved. The
	/// chest and ad checks below run for both restored and new states.
	/// </summary>
	private void FillGameState(GameState savedState){
		if (savedState != null) {
			Debug.Log("Load from save");
			newGame = false;
			itemsHolder = savedState.itemsHolder != null ? savedState.itemsHolder : new StateHolder<UserItem>(getStartItems());
			buildingsHolder = savedState.buildingsHolder != null ? savedState.buildingsHolder : new StateHolder<UserBuilding>(getStartBuildings());
			ordersHolder = savedState.ordersHolder != null ? savedState.ordersHolder : new StateHolder<UserOrder>(new List<UserOrder>());
			seedsHolder = savedState.seedsHolder != null ? savedState.seedsHolder : new StateHolder<UserSeed>(new List<UserSeed>());
			animalsHolder = savedState.animalsHolder != null ? savedState.animalsHolder : new StateHolder<UserAnimal>(new List<UserAnimal>());
			boatsHolder = savedState.boatsHolder != null ? savedState.boatsHolder : new StateHolder<UserBoat>(new List<UserBoat>());
			boatCostsHolder = savedState.boatCostsHolder != null ? savedState.boatCostsHolder : new StateHolder<UserBoatCost>(new List<UserBoatCost>());
			boatRewardsHolder = savedState.boatRewardsHolder != null ? savedState.boatRewardsHolder : new StateHolder<UserBoatReward>(new List<UserBoatReward>());
			extensionsHolder = savedState.extensionsHolder != null ? savedState.extensionsHolder : new StateHolder<UserExtension>(new List<UserExtension>());
			treesHolder = savedState.treesHolder != null ? savedState.treesHolder : new StateHolder<UserTree>(new List<UserTree>());
			mineRewardHolder = savedState.mineRewardHolder != null ? savedState.mineRewardHolder : new StateHolder<UserMineReward>(new List<UserMineReward>());
			actionsHolder = savedState.actionsHolder != null ? savedState.actionsHolder : new StateHolder<UserAction>(new List<UserAction>());
			heroQuests = savedState.heroQuests != null ? savedState.heroQuests : new StateHolder<UserHeroQuest>(new List<UserHeroQuest>());
			heroRewards = savedState.heroRewards != null ? savedState.heroRewards : new StateHolder<UserHeroRewards>(new List<UserHeroRewards>());
			heroChests = savedState.heroChests != null ? savedState.heroChests : new StateHolder<UserChest>(new List<UserChest>());
			roomsHolder = savedState.roomsHolder != null ? savedState.roomsHolder : new StateHolder<UserRoom>(new List<UserRoom>());
			lastGeneratedOrderId = savedState.lastGeneratedOrderId;
			typhoonTimer = savedState.typhoonTimer;
			lastStartOrderId = savedState.lastStartOrderId;
			completedHeroOrders = savedState.completedHeroOrders;
			LastBoatCost = savedState.LastBoatCost;
			CompletedTutorials = savedState.CompletedTutorials;
			RememberedTutorialsSteps = savedState.RememberedTutorialsSteps;
			LastSessionStart = savedState.LastSessionStart;
			NextDailyBonusAt = savedState.NextDailyBonusAt;
			CurrentDailyDay = savedState.CurrentDailyDay;
			MusicEnabled = savedState.MusicEnabled;
			SoundsEnabled = savedState.SoundsEnabled;
			BoughtBoats = savedState.BoughtBoats;
			LastGeneratedBoatId = savedState.LastGeneratedBoatId;
			PaySum = savedState.PaySum;
			PayCount = savedState.PayCount;
			UnwatchedBuildingGroupTypes = savedState.UnwatchedBuildingGroupTypes;
			LastChestDay = savedState.LastChestDay;
			LastOpenedChestDay = savedState.LastOpenedChestDay;
			LastChestTime = savedState.LastChestTime;
			FacebookIdIsSet = savedState.FacebookIdIsSet;
			LotteryPayed = savedState.LotteryPayed;
			LotteryChests = savedState.LotteryChests;
			RateMeCanceledTimes = savedState.RateMeCanceledTimes;
			RateMeDontShow = savedState.RateMeDontShow;
			RateMeLastTime = savedState.RateMeLastTime;
			AdsLastDay = savedState.AdsLastDay;
			AdsDailyCount = savedState.AdsDailyCount;
			OrdersCompleteCount = savedState.OrdersCompleteCount;
			OrdersCanceledCount = savedState.OrdersCanceledCount;
			BoatsSendCount = savedState.BoatsSendCount;
		} else {
			Debug.Log("New user");
			newGame = true;
			itemsHolder = new StateHolder<UserItem>(getStartItems());
			buildingsHolder = new StateHolder<UserBuilding>(getStartBuildings());
			ordersHolder = new StateHolder<UserOrder>(new List<UserOrder>());
			seedsHolder = new StateHolder<UserSeed>(new List<UserSeed>());
			animalsHolder = new StateHolder<UserAnimal>(new List<UserAnimal>());
			boatsHolder = new StateHolder<UserBoat>(new List<UserBoat>());
			boatCostsHolder = new StateHolder<UserBoatCost>(new List<UserBoatCost>());
			boatRewardsHolder = new StateHolder<UserBoatReward>(new List<UserBoatReward>());
			extensionsHolder = new StateHolder<UserExtension>(new List<UserExtension>());
			treesHolder = new StateHolder<UserTree>(new List<UserTree>());
			mineRewardHolder = new StateHolder<UserMineReward>(new List<UserMineReward>());
			actionsHolder = new StateHolder<UserAction>(new List<UserAction>());
			heroQuests = new StateHolder<UserHeroQuest>(new List<UserHeroQuest>());
			heroRewards = new StateHolder<UserHeroRewards>(new List<UserHeroRewards>());
			heroChests = new StateHolder<UserChest>(new List<UserChest>());
			roomsHolder = new StateHolder<UserRoom>(new List<UserRoom>());
			// A new game marks its session start and next daily bonus time as the current time.
			LastSessionStart = Helpers.GetCurrentTime();
			NextDailyBonusAt = Helpers.GetCurrentTime();
		}
		// A new chest is considered only at the player's own farm and when no chest is waiting
		// (neither taken nor skipped).
		List<UserChest> usableChests = heroChests.list.Where(chest => !chest.is_taken && !chest.is_skipped).ToList();
		// Local midnight of today as a unix time, used as the day key for chests and ads.
		int dayTime = Helpers.LocalTimeToUnixTime(new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, 0,0,0,0));
		int currentTime = Helpers.GetCurrentTime();
		if (!GameManager.instance.atFriendsFarm && usableChests.Count == 0) {
			// A chest is generated on the first load of a new local day, or on the same day once
			// 14400 seconds (4 hours) have passed since the last one.
			if (dayTime != LastChestDay || (dayTime == LastChestDay && currentTime >= LastChestTime + 14400) ) {
				heroChests.add(FlyingChest.Generate());
				LastChestDay = dayTime;
				LastChestTime = currentTime;
			}
		}
		// Resets the daily ad counter when the stored day differs from today or was never set.
		if (AdsLastDay == -1 || AdsLastDay != dayTime) {
			AdsLastDay = dayTime;
			AdsDailyCount = 0;
		}
		AddAbsentRooms();

		// Set last, after all holders and the daily checks are in place.
		isLoaded = true;
	}

	/// <summary>
	/// Creates one UserBuilding per configured start building, in configuration order.
	/// </summary>
	private List<UserBuilding> getStartBuildings(){
		List<UserBuilding> userBuildings = new List<UserBuilding>();
		foreach(StartBuildingConfiguration startBuilding in GameConfiguration.startBuildings.list){
			UserBuilding userBuilding = new UserBuilding(startBuilding);
			userBuildings.Add(userBuilding);
		}
		return userBuildings;
	}

	/// <summary>
	/// Creates the initial inventory from the start inventory configuration, one entry per record.
	/// </summary>
	private List<UserItem> getStartItems(){
		List<UserItem> userItem = new List<UserItem>();
		foreach(StartInventoryConfiguration invenConfig in GameConfiguration.startInventoryConfiguration.list){
			UserItem user = new UserItem(invenConfig.item_id, invenConfig.item_count);
			userItem.Add(user);
		}
		return userItem;
	}
	
	/// <summary>
	/// Saves the shared instance rather than this object, under SAVE_NAME. The flag is passed
	/// through to DataSaver for saving during application quit.
	/// </summary>
	public void saveGameState(bool whileQuitApplictoin = false){
		DataSaver.Save(instance, SAVE_NAME, whileQuitApplictoin);
	}
	/// <summary>
	/// Writes the current buildings as start-building JSON in a RECORDS array, renumbering ids from
	/// 1 in list order. A comma is placed after every record except the last.
	/// </summary>
	public void saveToStartBuildings(){
		List<StartBuildingConfiguration> startBuildingConfigurations = new List<StartBuildingConfiguration>();
		string json = "{\n\"RECORDS\":[\n";
		for(int i = 0; i < buildingsHolder.list.Count; i++){
			StartBuildingConfiguration config = new StartBuildingConfiguration(buildingsHolder.list[i]);
			config.id = i + 1;
			startBuildingConfigurations.Add(config);
			json += JsonUtility.ToJson(config, true);
			json += i!= buildingsHolder.list.Count - 1 ? ",\n" : "\n";
		}
		json += "\n]\n}";
		DataSaver.saveStartLocation(json);
	}
	
	/// <summary>
	/// Serializes the shared instance through the same DataSaver format that Load reads with
	/// DeserializeData.
	/// </summary>
	public string GetSerialized() {
		return DataSaver.SerializeData(instance);
	}
}
