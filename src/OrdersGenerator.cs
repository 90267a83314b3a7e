/*
 * Builds the player's open orders: each order lists items to deliver (cost) and rewards (result),
 * and is placed on a region and pin of the orders map before going into game state. CheckCount
 * tops the list up to the level's limit, first with scripted starting orders from configuration
 * and then with random orders; at level 6 and up it also tries to add a super order.
 * GenerateRandomOrder may start from a special order template, fills the remaining cost slots with
 * weighted random items, and derives coin, experience and hero reputation rewards from the items'
 * configured values. InsertOrder assigns region, pin and id, and stamps each cost item with that
 * id.
 */
using UnityEngine;
using System;
using System.Linq;
using System.Collections.Generic;

public class OrdersGenerator
{
	/// <summary>
	/// Tops up open orders to orders_max: for example, orders_max 8 with 5 open gives count 3.
	/// Starting orders are used only below level 8 and while lastStartOrderId is under the highest
	/// order_id in the cost configuration. They are taken in id order and stop at the first id with
	/// no cost or no result rows. Random orders fill whatever count remains.
	/// </summary>
	public static void CheckCount(){
		int userLevel = GameState.Instance.getUserLevel(-1, false);
		LevelConfiguration levelConfiguration = LevelConfiguration.getCurrentLevelConfiguration();
		int count = levelConfiguration.orders_max - GameState.Instance.ordersHolder.list.Count;
		if( count > 0 ){
			int maxStartOrderId = Helpers.GetMaxFieldValueFromList<OrderCostConfiguration>(GameConfiguration.orderCostConfiguration.list, "order_id");
			if( maxStartOrderId > GameState.Instance.lastStartOrderId && userLevel < 8 ){
				// есть стартовые, достаем их
				UserOrder gStart;
				// lastStartOrderId advances only after an insert, so the next call resumes at the
				// following id. An id that yields null ends the loop without advancing, so later
				// calls retry that same id.
				while( count > 0 && ( gStart = GenerateNextStartOrder(GameState.Instance.lastStartOrderId + 1) ) != null ){
					InsertOrder(gStart);
					GameState.Instance.lastStartOrderId++;
					count--;
				}
			}
			for( ; count > 0; count-- ){
				InsertOrder(GenerateRandomOrder());
			}
		}
		// Runs even when the list is already full; CheckSuperOrders adds nothing while a super
		// order is open.
		if( userLevel >= 6 )
			CheckSuperOrders();
	}

	/// <summary>
	/// Adds one random order without checking orders_max.
	/// </summary>
	public static void GetTyphoonOrder(){
		InsertOrder(GenerateRandomOrder());
	}

	/// <summary>
	/// Adds at most one PATTERN_SUPER order, and only when none is open. A candidate must be absent
	/// from completedHeroOrders, have super == 1 and have user_level at or below the current level.
	/// It is chosen only if some link row names it as order_id and that row's need_order_id is
	/// completed, so a candidate without link rows is never picked here. The first match in
	/// configuration order wins.
	/// </summary>
	public static void CheckSuperOrders(){
		List<UserOrder> gSuperOrders = GameState.Instance.getOrdersByPattern(UserOrder.PATTERN_SUPER);
		if( gSuperOrders.Count > 0 )
			return;
		int userLevel = GameState.Instance.getUserLevel(-1, false);
		List<SpecialOrderConfiguration> gPosibleSuperOrders = new List<SpecialOrderConfiguration>();
		for(int i = 0; i < GameConfiguration.specialOrderConfiguration.list.Count; i++ ){
			if( !GameState.Instance.completedHeroOrders.Contains(GameConfiguration.specialOrderConfiguration.list[i].id)
					&& GameConfiguration.specialOrderConfiguration.list[i].super == 1
					&& GameConfiguration.specialOrderConfiguration.list[i].user_level <= userLevel )
				gPosibleSuperOrders.Add (GameConfiguration.specialOrderConfiguration.list[i]);
		}
		int idOrderSel = -1;
		int sm;
		for( int i = 0; i < gPosibleSuperOrders.Count; i++ ){
			for( sm = 0; sm < GameConfiguration.specialOrderLinkConfiguration.list.Count; sm++ ){
				if( GameConfiguration.specialOrderLinkConfiguration.list[sm].order_id == gPosibleSuperOrders[i].id 
					&& GameState.Instance.completedHeroOrders.Contains( GameConfiguration.specialOrderLinkConfiguration.list[sm].need_order_id ) ){
					idOrderSel = GameConfiguration.specialOrderLinkConfiguration.list[sm].order_id;
					break;
				}
			}
			if( idOrderSel != -1 ){
				break;
			}
		}
		if( idOrderSel == -1 )
			return;
		// All three lookups filter by the chosen id; orderStarter[0] supplies the hero for the
		// reward.
		List<SpecialOrderConfiguration> orderStarter = Helpers.GetAllItemsWithFieldValueFromList<SpecialOrderConfiguration>( GameConfiguration.specialOrderConfiguration.list, "id", idOrderSel );
		List<SpecialOrderCostConfiguration> orderCost = Helpers.GetAllItemsWithFieldValueFromList<SpecialOrderCostConfiguration>( GameConfiguration.specialOrderCostConfiguration.list, "special_order_id", idOrderSel );
		List<SpecialOrderRewardConfiguration> orderResult = Helpers.GetAllItemsWithFieldValueFromList<SpecialOrderRewardConfiguration>( GameConfiguration.specialOrderRewardConfiguration.list, "special_order_id", idOrderSel );
		UserOrder gStart = new UserOrder();
		gStart.pattern = UserOrder.PATTERN_SUPER;
		gStart.start_order_id = idOrderSel;
		UserOrderCost costItem;
		for( sm = 0; sm < orderCost.Count; sm++ ){
			costItem = new UserOrderCost();
			costItem.item_id = orderCost[sm].item_id;
			costItem.item_count = orderCost[sm].item_count;
			gStart.cost.Add(costItem);
		}
		UserOrderResult resultItem;
		for( sm = 0; sm < orderResult.Count; sm++ ){
			resultItem = new UserOrderResult();
			resultItem.item_id = orderResult[sm].item_id;
			resultItem.item_count = orderResult[sm].item_count;
			gStart.result.Add(resultItem);
		}
		// The hero reward is appended after the configured rewards, so it is the last result
		// entry.
		UserOrderResult heroItem = new UserOrderResult();
		heroItem.item_id = orderStarter[0].hero_id + 9;
		heroItem.item_count = GetRandomHeroReputation();
		gStart.result.Add(heroItem);
		InsertOrder(gStart);
	}

	/// <summary>
	/// Puts the order in a region holding the fewest open orders, chosen at random among ties. It
	/// then picks a pin index of that region not used by another open order there. Example:
	/// regions_max 3 with counts {0:2, 1:1, 2:1} gives min 1, so region 1 or 2 with equal chance.
	/// </summary>
	public static void InsertOrder(UserOrder order)
	{
        LevelConfiguration levelConfiguration = LevelConfiguration.getCurrentLevelConfiguration();
        /// Рассчитываю сколько всего заказов в регионах, чтобы потом заполнить региона по очереди
        Dictionary<int, int> regionCount = new Dictionary<int, int>();
        Dictionary<int, List<int>> regionsPins = new Dictionary<int, List<int>>();
        // Every region index below regions_max starts at count 0 with no pins, so empty regions
        // take part in the minimum.
        for (int i = 0; i < levelConfiguration.regions_max; i++)
        {
            regionCount[i] = 0;
            regionsPins[i] = new List<int>();
        }
        for (int i = 0; i < GameState.Instance.ordersHolder.list.Count; i++)
        {
            // Each open order's region must be below regions_max, since the dictionaries only hold
            // those keys.
            regionCount[GameState.Instance.ordersHolder.list[i].region] = regionCount[GameState.Instance.ordersHolder.list[i].region] + 1;
            regionsPins[GameState.Instance.ordersHolder.list[i].region].Add(GameState.Instance.ordersHolder.list[i].pin);
        }

        // Starting ceiling that the first region's count replaces.
        int min = 100000;
        for (int i = 0; i < levelConfiguration.regions_max; i++)
        {
            if (regionCount.ContainsKey(i))
            {
                min = Mathf.Min(min, regionCount[i]);
            }
        }
        List<int> availableRegion = new List<int>();
        // Collects every region whose count equals the minimum.
        for (int i = 0; i < levelConfiguration.regions_max; i++)
        {
            if (regionsPins.ContainsKey(i) && regionCount[i] == min)
            {
                availableRegion.Add(i);
            }
            else if (!regionsPins.ContainsKey(i))
            {
                availableRegion.Add(i);
            }

        }

        int region = availableRegion[UnityEngine.Random.Range(0, availableRegion.Count)];
        order.region = region;
        List<int> availablePin = new List<int>();
        // Pin indices are positions in that region's pins list in the Orders window; indices
        // already taken by open orders in the same region are left out.
        for (int i = 0; i < GameManager.instance.GUI.Windows["Orders"].GetComponent<OrdersWindow>().regions[region].pins.Count; i++)
        {
            if (!regionsPins.ContainsKey(order.region) || (regionsPins.ContainsKey(order.region) && !regionsPins[order.region].Contains(i)))
            {
                availablePin.Add(i);
            }
        }

        order.pin = availablePin[UnityEngine.Random.Range(0, availablePin.Count)];
		// The id is one past lastGeneratedOrderId, and the counter is raised after the add, so it
		// equals this order's id in the loop below.
		order.id = GameState.Instance.lastGeneratedOrderId + 1;
		GameState.Instance.ordersHolder.add(order);
		GameState.Instance.lastGeneratedOrderId++;
		
		// Stamps this order's id on each cost item's lastOrderIdWithItem. An item not yet in the
		// warehouse is first added with count 0 so its entry exists.
		for(int i = 0; i < order.cost.Count; i++)
		{
			if(GameState.Instance.itemsHolder.dict.ContainsKey(order.cost[i].item_id))
			{
				GameState.Instance.itemsHolder.dict[order.cost[i].item_id].lastOrderIdWithItem = GameState.Instance.lastGeneratedOrderId;
			}
			else
			{
				GameState.Instance.addWarehouse(order.cost[i].item_id, 0, false);
				GameState.Instance.itemsHolder.dict[order.cost[i].item_id].lastOrderIdWithItem = GameState.Instance.lastGeneratedOrderId;
			}
		}
		// Listeners are notified once per inserted order.
		EventManager.TriggerEvent("EventManager.OrdersUpdated");
		
		
	}
	
	/// <summary>
	/// Builds the scripted starting order with the given id from the cost and result rows whose
	/// order_id matches. It returns null when either list is empty, which CheckCount takes as the
	/// end of the starting orders.
	/// </summary>
	public static UserOrder GenerateNextStartOrder(int nextStartOrderId){
		List<OrderCostConfiguration> orderCost = Helpers.GetAllItemsWithFieldValueFromList<OrderCostConfiguration>( GameConfiguration.orderCostConfiguration.list, "order_id", nextStartOrderId );
		List<OrderResultConfiguration> orderResult = Helpers.GetAllItemsWithFieldValueFromList<OrderResultConfiguration>( GameConfiguration.orderResultConfiguration.list, "order_id", nextStartOrderId );
		if( orderCost.Count > 0 && orderResult.Count > 0 ){
			UserOrder gStart = new UserOrder();
			gStart.start_order_id = nextStartOrderId;
			UserOrderCost costItem;
			for( int i = 0; i < orderCost.Count; i++ ){
				costItem = new UserOrderCost();
				costItem.item_id = orderCost[i].item_id;
				costItem.item_count = orderCost[i].item_count;
				gStart.cost.Add(costItem);
			}
			UserOrderResult resultItem;
			for( int i = 0; i < orderResult.Count; i++ ){
				resultItem = new UserOrderResult();
				resultItem.item_id = orderResult[i].item_id;
				// For ids 1 and 2, hero rewards keep their configured count; from id 3 on, any
				// result item in the hero id range gets a random reputation instead.
				if( nextStartOrderId > 2 && orderResult[i].item_id >= ItemConfiguration.ITEM_MIN_HERO_ID && orderResult[i].item_id <= ItemConfiguration.ITEM_MAX_HERO_ID ){
					resultItem.item_count = GetRandomHeroReputation();
				}
				else{
					resultItem.item_count = orderResult[i].item_count;
				}
				gStart.result.Add(resultItem);
			}
			return gStart;
		}
		return null;
	}

	/// <summary>
	/// Returns the base order that GenerateRandomOrder builds on. It is left empty, with no cost,
	/// no result and the default pattern, below level 6, while a special order is open, or when no
	/// template qualifies. Otherwise it is filled from the chosen template and marked
	/// PATTERN_SPECIAL.
	/// </summary>
	public static UserOrder GetSpecialOrderModifications(){
		int userLevel = GameState.Instance.getUserLevel(-1, false);
		UserOrder order = new UserOrder();
		if( userLevel < 6 )
			return order;
		List<UserOrder> gSpecialOrders = GameState.Instance.getOrdersByPattern(UserOrder.PATTERN_SPECIAL);
		if( gSpecialOrders.Count > 0 ){
			return order;
		}

		// Candidates are not completed, have super == 0, and have a user_level requirement that is
		// met.
		List<SpecialOrderConfiguration> gPosibleSpecialOrders = new List<SpecialOrderConfiguration>();
		for(int i = 0; i < GameConfiguration.specialOrderConfiguration.list.Count; i++ ){
			if( !GameState.Instance.completedHeroOrders.Contains(GameConfiguration.specialOrderConfiguration.list[i].id)
					&& GameConfiguration.specialOrderConfiguration.list[i].super == 0
					&& GameConfiguration.specialOrderConfiguration.list[i].user_level <= userLevel ){
				gPosibleSpecialOrders.Add( GameConfiguration.specialOrderConfiguration.list[i] );
				Debug.Log( GameConfiguration.specialOrderConfiguration.list[i].id );
				}

		}
		int idOrderSel = -1;
		int sm;
		bool flag;
		// A candidate that appears in no link row qualifies at once. One with link rows qualifies
		// when any of its need_order_id values is completed. The first qualifying candidate in
		// configuration order is used.
		for( int i = 0; i < gPosibleSpecialOrders.Count; i++ ){
			// flag records whether the candidate appears as order_id in any link row.
			flag = false;
			for( sm = 0; sm < GameConfiguration.specialOrderLinkConfiguration.list.Count; sm++ ){
				if( GameConfiguration.specialOrderLinkConfiguration.list[sm].order_id == gPosibleSpecialOrders[i].id ){
					flag = true;
					if( GameState.Instance.completedHeroOrders.Contains( GameConfiguration.specialOrderLinkConfiguration.list[sm].need_order_id ) ){
						idOrderSel = GameConfiguration.specialOrderLinkConfiguration.list[sm].order_id;
						break;
					}
				}
			}
			if( !flag ){
				idOrderSel = gPosibleSpecialOrders[i].id;
				break;
			}
			if( idOrderSel != -1 ){
				break;
			}
		}
		if( idOrderSel == -1 )
			return order;

		order.pattern = UserOrder.PATTERN_SPECIAL;
		order.start_order_id = idOrderSel;
		List<SpecialOrderConfiguration> orderStarter = Helpers.GetAllItemsWithFieldValueFromList<SpecialOrderConfiguration>( GameConfiguration.specialOrderConfiguration.list, "id", idOrderSel );
		List<SpecialOrderCostConfiguration> orderCost = Helpers.GetAllItemsWithFieldValueFromList<SpecialOrderCostConfiguration>( GameConfiguration.specialOrderCostConfiguration.list, "special_order_id", idOrderSel );
		List<SpecialOrderRewardConfiguration> orderResult = Helpers.GetAllItemsWithFieldValueFromList<SpecialOrderRewardConfiguration>( GameConfiguration.specialOrderRewardConfiguration.list, "special_order_id", idOrderSel );


		UserOrderCost costItem;
		for( sm = 0; sm < orderCost.Count; sm++ ){
			costItem = new UserOrderCost();
			costItem.item_id = orderCost[sm].item_id;
			costItem.item_count = orderCost[sm].item_count;
			order.cost.Add(costItem);
		}
		UserOrderResult resultItem;
		for( sm = 0; sm < orderResult.Count; sm++ ){
			resultItem = new UserOrderResult();
			resultItem.item_id = orderResult[sm].item_id;
			resultItem.item_count = orderResult[sm].item_count;
			order.result.Add(resultItem);
		}
		// Appended after the configured rewards; its amount is re-rolled later in
		// GenerateRandomOrder.
		UserOrderResult heroItem = new UserOrderResult();
		heroItem.item_id = orderStarter[0].hero_id + 9;
		heroItem.item_count = GetRandomHeroReputation();
		order.result.Add(heroItem);
		return order;
	}
	
	public static int GetRandomHeroReputation(){
		// The integer overload excludes the upper bound, so the result is 31 to 35.
		return UnityEngine.Random.Range(31, 36);
	}
	
	/// <summary>
	/// Returns the hero item that appears in the fewest open non-super orders, which spreads hero
	/// rewards across heroes. Each order counts only the first hero-range entry in its result. Hero
	/// items held in itemsHolder but absent from every order count as 0, so they win over any hero
	/// already in use.
	/// </summary>
	public static int GetRandomHeroItemId(){

		List<int> availableHeroItems = GameState.Instance.itemsHolder.list
			.Where(item => item.item_id >= ItemConfiguration.ITEM_MIN_HERO_ID && item.item_id <= ItemConfiguration.ITEM_MAX_HERO_ID)
			.Select(item => item.item_id)
			.ToList();

		Dictionary<int, int> heroItemsCount = new Dictionary<int, int>();
		foreach(UserOrder order in GameState.Instance.ordersHolder.list){
			if( order.pattern == UserOrder.PATTERN_SUPER ){
				continue;
			}
			int heroItemId = order.result.Where(item => item.item_id >= ItemConfiguration.ITEM_MIN_HERO_ID && item.item_id <= ItemConfiguration.ITEM_MAX_HERO_ID).ToList()[0].item_id;
			
			if( !heroItemsCount.ContainsKey(heroItemId) ){
				heroItemsCount.Add(heroItemId, 1);
			}
			else{
				heroItemsCount[heroItemId]++;
			}
		}
		
		foreach(int itemId in availableHeroItems ){
			if( !heroItemsCount.ContainsKey(itemId) ){
				heroItemsCount.Add(itemId, 0);
			}
		}
		
		return heroItemsCount.OrderBy(hero => hero.Value).First().Key;
	}

	/// <summary>
	/// Starts from GetSpecialOrderModifications and adds random cost slots, capped so the order has
	/// at most 6 cost lines. Example: a template with 2 cost lines and ChooseOrderSlotsCount 5 adds
	/// min(5, 4) = 4 slots. Money and experience rewards come from every cost line, template ones
	/// included.
	/// </summary>
	public static UserOrder GenerateRandomOrder()
	{
		UserOrder order = GetSpecialOrderModifications();
		List<UserOrderCost> costItems = FillSlotsWithRandomItems(Mathf.Min(ChooseOrderSlotsCount(), 6 - order.cost.Count));

		for(int i = 0; i < costItems.Count; i++)
			order.cost.Add(costItems[i]);

		KeyValuePair<int, int> costSum = CalculateSumOfItems(order.cost);
		KeyValuePair<int, int> orderValue = CalculateOrderValue(order.cost);

		UserOrderResult resultItem = new UserOrderResult();
		resultItem.item_id = ItemConfiguration.ITEM_MONEY;
		resultItem.item_count = orderValue.Value;
		order.result.Add(resultItem);
		
		resultItem = new UserOrderResult();
		resultItem.item_id = ItemConfiguration.ITEM_EXP;
		resultItem.item_count = orderValue.Key;
		order.result.Add(resultItem);

		int heroItemId = -1;
		
		// A hero reward already present from a template has its amount re-rolled. When there is
		// none, a hero chosen by GetRandomHeroItemId is added.
		for(int i=0; i < order.result.Count; i++){
			if( order.result[i].item_id >= ItemConfiguration.ITEM_MIN_HERO_ID && order.result[i].item_id <= ItemConfiguration.ITEM_MAX_HERO_ID ){
				heroItemId = order.result[i].item_id;
				order.result[i].item_count = GetRandomHeroReputation();
			}

		}
		
		if( heroItemId == -1 ){
			resultItem = new UserOrderResult();
			resultItem.item_id = GetRandomHeroItemId();
			resultItem.item_count = GetRandomHeroReputation();
			order.result.Add(resultItem);
		}


		// Every cost line, template lines included, gets the same count: the smaller of 80% of
		// max_beds (rounded) and getXPK() divided by the summed orders_exp, and never less than 1.
		// Example: max_beds 10 gives 8; getXPK 300 with an exp sum of 50 gives 6; so count is 6.
		int xpPerItem = LevelConfiguration.getCurrentLevelConfiguration().max_beds;
		int count = Mathf.Max( 1, Mathf.Min(Mathf.RoundToInt(0.8f*xpPerItem), Mathf.FloorToInt( getXPK() / costSum.Key )) );
		for(int i = 0; i < order.cost.Count; i++)
			order.cost[i].item_count = count;
		
		return order;
	}
	public static float GetCollectionProbability( int regionId )
	{
		// The result is the region's base probability scaled by the level's collection_coef.
		float basicProb = GameConfiguration.GetOrderCollectionProbability( regionId );
		float levelUpp = LevelConfiguration.getCurrentLevelConfiguration().collection_coef;
		return basicProb * levelUpp;
	}
	
	/// <summary>
	/// Divides the owned units of a room's items by items times reward count. Example: 4 items and
	/// 3 rewards give 12 slots; owning 6 units in total gives 0.5. Owned counts are not capped, so
	/// the result can exceed 1, and a room with no items gives 0/0, which is NaN.
	/// </summary>
	public static float GetRoomFullness( int roomId )
	{
		List<ItemConfiguration> items = GameConfiguration.GetRoomItems( roomId );
		int maxCount = GameConfiguration.GetRoomRewards( roomId ).Count;
		int count = items.Count*maxCount;
		int filled = 0;
		foreach( ItemConfiguration item in items )
		{
			int itemCount = GameState.Instance.getItemCount( item.id, false );
			filled += itemCount;
		}
		return ((float)filled) / ((float)count);
	}
	
	/// <summary>
	/// Chained over room indices this yields 1, 0.3, 0.09 and so on.
	/// </summary>
	public static float GetCollectionIndexWeight( int roomIndex, float previousWeight )
	{
		if( roomIndex == 0 ) return 1f;
		return previousWeight*0.3f;
	}
	
	public static int GetCollectionItemId( int roomId )
	{
		return 0;
	}
	
	/// <summary>
	/// Draws the number of cost lines, 1 to 6, by weight. Sizes unlock above level thresholds: 2
	/// above level 1, 3 above 3, 4 above 9, 5 above 14 and 6 above 18. Sizes with open orders are
	/// weighted down; unused ones are weighted up. Example at level 5 with two 1-line orders and
	/// one 3-line order: weight 1 = 1/(5×3) ≈ 0.067, weight 2 = 3.125, weight 3 = 0.5, and weights
	/// 4 to 6 stay 0.
	/// </summary>
	public static int ChooseOrderSlotsCount()
	{
		int userLevel = GameState.Instance.getUserLevel(-1, false);
		
		Dictionary<int, int> ordersBySlots = getOrdersCountBySlots();
		Dictionary<int, float> slotProbability = new Dictionary<int, float>();
		slotProbability.Add(1, 1f);
		slotProbability.Add(2, userLevel <= 1 ? 0f : 1f);
		slotProbability.Add(3, userLevel <= 3 ? 0f : 1f);
		slotProbability.Add(4, userLevel <= 9 ? 0f : 1f);
		slotProbability.Add(5, userLevel <= 14 ? 0f : 1f);
		slotProbability.Add(6, userLevel <= 18 ? 0f : 1f);
		if(ordersBySlots[1] > 0)
		{
			// The damping for single-line orders is milder from level 6 (factor 1.25) than below
			// it (factor 5).
			slotProbability[1] /= (userLevel >= 6 ? 1.25f : 5f) * (ordersBySlots[1] + 1);
		}

		foreach(KeyValuePair<int, int> item in ordersBySlots)
		{
			if(item.Key == 1) continue;
			if(item.Value > 0)
			{
				slotProbability[item.Key] /= 2f * ordersBySlots[item.Key];
			}
			else
			{
				// Locked sizes stay at 0, since 0 × 3.125 is 0.
				slotProbability[item.Key] *= 3.125f;
			}
		}

		return Helpers.GetRandomByWeight<int, float>( slotProbability );
	}
	
	/// <summary>
	/// Returns Key = experience and Value = money, the same order as CalculateSumOfItems. Each
	/// reward is the largest of 14, a random 30–50% of order_need_xp, and a value scaled from the
	/// items' sums. Gold uses goldFactor times the level multiplier, which runs from 1.5 at levels
	/// 1–2 down to 1.1 at level 7 and is 1 above that. Experience uses xpFactor times order_xp_mp,
	/// capped at a random 250–300% of order_need_xp.
	/// </summary>
	public static KeyValuePair<int, int> CalculateOrderValue( List<UserOrderCost> items )
	{
		int userLevel = GameState.Instance.getUserLevel(-1, false);
		float socketGold;
		float socketXP;
		KeyValuePair<int, int> costSum = CalculateSumOfItems( items );
		socketGold = costSum.Value;
		socketXP = costSum.Key;

		float neededXP = LevelConfiguration.getCurrentLevelConfiguration().order_need_xp;
		float levelUppXP = LevelConfiguration.getCurrentLevelConfiguration().order_xp_mp;

		Dictionary<int, float> levelUppGold = new Dictionary<int, float>();
		levelUppGold.Add(1, 1.5f);
		levelUppGold.Add(2, 1.5f);
		levelUppGold.Add(3, 1.4f);
		levelUppGold.Add(4, 1.4f);
		levelUppGold.Add(5, 1.3f);
		levelUppGold.Add(6, 1.2f);
		levelUppGold.Add(7, 1.1f);

		// goldFactor scales the coin reward up and xpFactor scales the experience reward down, and the
		// reverse. Example: goldFactor 1.3 gives xpFactor 3.5, goldFactor 1.8 gives 2.0.
		float goldFactor = UnityEngine.Random.Range(1f, 1.8f);
		float xpFactor = 3.5f - (goldFactor - 1.3f)*3f;

		socketGold = Mathf.Max ( 14f, UnityEngine.Random.Range(neededXP*0.3f, neededXP*0.5f), goldFactor*socketGold*((!levelUppGold.ContainsKey(userLevel)) ? 1f : levelUppGold[userLevel]) );
		// Example: order_need_xp 100, exp sum 20, order_xp_mp 1 and goldFactor 1.3 give xpFactor
		// 3.5 and a scaled value of 70. The cap of 250–300 leaves it alone and the floor of 30–50
		// is lower, so experience is 70.
		socketXP = Mathf.Max ( 14f, UnityEngine.Random.Range(neededXP*0.3f, neededXP*0.5f), Mathf.Min(UnityEngine.Random.Range(neededXP*2.5f, neededXP*3.0f), xpFactor*socketXP*levelUppXP) );

		return new KeyValuePair<int, int>( Mathf.RoundToInt(socketXP), Mathf.RoundToInt(socketGold) );
	}

	/// <summary>
	/// Key sums orders_exp and Value sums orders_money, counting each cost line once whatever its
	/// item_count, and each sum is rounded.
	/// </summary>
	public static KeyValuePair<int, int> CalculateSumOfItems( List<UserOrderCost> items )
	{
		float sum1 = 0f;
		float sum2 = 0f;

		for(int i = 0; i < items.Count; i++)
		{
			sum1 += GameConfiguration.GetItem(items[i].item_id).orders_exp;
			sum2 += GameConfiguration.GetItem(items[i].item_id).orders_money;
		}

		return new KeyValuePair<int, int>( Mathf.RoundToInt(sum1), Mathf.RoundToInt(sum2) );
	}

	/// <summary>
	/// Builds slotsCount cost lines, each with count 1. For a bit over half of calls, the first 1
	/// to 4 slots are seeds (plant, tree or trash items) and the rest are products. Each pick first
	/// excludes canceled items, then allows them. As a last resort it takes any fittable item at
	/// random, which may repeat an item already chosen.
	/// </summary>
	public static List<UserOrderCost> FillSlotsWithRandomItems(int slotsCount)
	{
		List<UserOrderCost> items = new List<UserOrderCost>();
		List<GeneratorItem> fittableItems = GeneratorItem.PrepareFittableItems( GeneratorItem.PURPOSE_ORDERS );
		float neededXP = LevelConfiguration.getCurrentLevelConfiguration().order_need_xp;
		float xpPerItem = UnityEngine.Random.Range(0.3f, 0.6f)*neededXP;
		int countOfSeeds = UnityEngine.Random.Range(0f, 99f) < 50f ? UnityEngine.Random.Range(1, 5) : 0;
		int foundSeeds = 0;
		for(int i = 0; i < slotsCount; i++)
		{
			GeneratorItem foundItem = null;

			if( foundSeeds < countOfSeeds ){
				// Ищу семена
				foundItem = PickRandomSeed( fittableItems, false );
				if(foundItem == null) 
					foundItem = PickRandomSeed( fittableItems, true );
				// Counts the slot as a seed slot even when no seed was found and the fallback was
				// used.
				foundSeeds++;
			}
			else{
				// Ищу что-то другое
				foundItem = PickRandomProduct( fittableItems, false, xpPerItem );
				if(foundItem == null) 
					foundItem = PickRandomProduct( fittableItems, true, xpPerItem );
			}


			if(foundItem == null) 
				foundItem = fittableItems[UnityEngine.Random.Range(0, fittableItems.Count)];

			UserOrderCost socketItem = new UserOrderCost();
			socketItem.item_id = foundItem.itemConfiguration.id;
			socketItem.item_count = 1;
			items.Add(socketItem);
			// Raising currentGeneratedCount makes both pickers skip this item in later slots of
			// the same order.
			foundItem.currentGeneratedCount ++;
		}
		return items;
	}

	/// <summary>
	/// Candidates are seed-type items not yet chosen for this order and, unless ignoreCanceled, not
	/// canceled. Each starts at weight 1/(open orders with the item + 1): an item in 2 open orders
	/// gets 1/3. CorrectItemsWeights then adjusts these fresh weights in place before the weighted
	/// draw.
	/// </summary>
	public static GeneratorItem PickRandomSeed(List<GeneratorItem> items, bool ignoreCanceled = false)
	{
		List<GeneratorItem> goodSeeds = new List<GeneratorItem>();
		for(int i = 0; i < items.Count; i++)
		{
			if(items[i].itemConfiguration.item_building_type == ItemConfiguration.ITEM_BUILDING_TYPE_PLANT ||
			   items[i].itemConfiguration.item_building_type == ItemConfiguration.ITEM_BUILDING_TYPE_TREE ||
			   items[i].itemConfiguration.item_building_type == ItemConfiguration.ITEM_BUILDING_TYPE_TRASH)
			{
				if(items[i].currentGeneratedCount > 0) continue;
				if(!ignoreCanceled && items[i].wasCanceled) continue;
				items[i].weight = 1f / (items[i].currentOrdersCountWithItem + 1);
				goodSeeds.Add(items[i]);
			}
		}
		CorrectItemsWeights(items);
		return goodSeeds.Count > 0 ? Helpers.GetRandomByWeight(goodSeeds) : null;
	}

	/// <summary>
	/// Keeps products that are not yet chosen, not canceled unless ignoreCanceled, worth at least
	/// xpPerItem/9 in orders_exp, and whose factory conditions pass. If any product has
	/// ordersWithoutProduct above the threshold, the one with the largest value is returned
	/// directly and weights are skipped.
	/// </summary>
	public static GeneratorItem PickRandomProduct(List<GeneratorItem> items, bool ignoreCanceled, float xpPerItem)
	{
		int userLevel = GameState.Instance.getUserLevel(-1, false);
		List<GeneratorItem> goodItems = new List<GeneratorItem>();
		int currBestVicariousOrdersCount = 0;
		int currBestVicariousOrdersCountId = -1;
		for(int i = 0; i < items.Count; i++)
		{
			if(items[i].itemConfiguration.item_building_type == ItemConfiguration.ITEM_BUILDING_TYPE_PLANT ||
			   items[i].itemConfiguration.item_building_type == ItemConfiguration.ITEM_BUILDING_TYPE_TREE ||
			   items[i].itemConfiguration.item_building_type == ItemConfiguration.ITEM_BUILDING_TYPE_TRASH)
			{
				continue;
			}
			
			if(items[i].currentGeneratedCount > 0) continue;
			if(!ignoreCanceled && items[i].wasCanceled) continue;
			if(items[i].itemConfiguration.orders_exp < xpPerItem / 9f) continue;
			// Skips the first product of a factory at the current level once it already sits in an
			// open order.
			if(items[i].itemConfiguration.level == userLevel && items[i].isFirstProductInFactory && items[i].currentOrdersCountWithItem > 0) continue;
			if(!items[i].factoryWasBuilt && items[i].hasOrderWithProductFromThisFactory) continue;
			if(!items[i].factoryForIngridientsWasBuilt) continue;
			int bestWithoutProductsOrders = 0; 
			if(items[i].itemConfiguration.level == userLevel && items[i].isFirstProductInFactory && items[i].currentOrdersCountWithItem == 0 && bestWithoutProductsOrders > 2)
			{
				return items[i];
			}
			// log10(userLevel×16) stays below 10 at ordinary levels, so the threshold is 10: level
			// 20 gives log10(320) ≈ 2.5, which rounds up to 3 and is then replaced by 10.
			int vicariousGenerateRateByLevel = Mathf.CeilToInt( Mathf.Max(10f, Mathf.Log(userLevel*16f, 10f)) );
			if(items[i].ordersWithoutProduct > vicariousGenerateRateByLevel && currBestVicariousOrdersCount < items[i].ordersWithoutProduct)
			{
				currBestVicariousOrdersCountId = i;
				currBestVicariousOrdersCount = items[i].ordersWithoutProduct;
			}
			// Base weight falls with the number of open orders already holding the item; items at
			// the current level are doubled.
			items[i].weight = 1f / (items[i].currentOrdersCountWithItem + 1);
			int minUnfilledOrdersToFactoryBonus = 0;
			if(items[i].ordersWithoutProductsFromThisFactory >= minUnfilledOrdersToFactoryBonus)
			{
				items[i].weight *= 50f;
			}
			if(items[i].itemConfiguration.level == userLevel && items[i].currentGeneratedCount == 0)
			{
				items[i].weight *= 2f;
			}
			goodItems.Add(items[i]);
		}
		
		if(currBestVicariousOrdersCountId != -1)
		{
			return items[currBestVicariousOrdersCountId];
		}

		CorrectItemsWeights(items);
		return goodItems.Count > 0 ? Helpers.GetRandomByWeight(goodItems) : null;
	}

	/// <summary>
	/// For each item already chosen in this order, it halves each ingredient's weight and halves
	/// the item's own weight once for every chosen ingredient. For each item present in open
	/// orders, it divides its same-factory products' weights by 1.5. The pickers reset candidate
	/// weights before calling this, so the changes land on fresh values.
	/// </summary>
	public static void CorrectItemsWeights(List<GeneratorItem> items)
	{
		for(int i = 0; i < items.Count; i++)
		{
			if(items[i].currentGeneratedCount > 0)
			{
				for(int j = 0; j < items[i].ingridients.Count; j++)
				{
					items[i].ingridients[j].weight /= 2f;
					if(items[i].ingridients[j].currentGeneratedCount > 0)
					{
						items[i].weight /= 2f;
					}
				}
			}

			if(items[i].currentOrdersCountWithItem > 0)
			{
				for(int j = 0; j < items[i].sameFactoryProducts.Count; j++)
				{
					items[i].sameFactoryProducts[j].weight /= 1.5f;
				}
			}
		}
	}

	public static float getXPK()
	{
		// Example: order_need_xp 300 gives a value between 100 and 200.
		return LevelConfiguration.getCurrentLevelConfiguration().order_need_xp / UnityEngine.Random.Range(1.5f, 3f);
	}
	
	public static Dictionary<int, int> getOrdersCountBySlots()
	{
		// Keys 1 to 6 are preset so ChooseOrderSlotsCount can read each size without a key check.
		Dictionary<int, int> res = new Dictionary<int, int>();
		res.Add(1, 0);
		res.Add(2, 0);
		res.Add(3, 0);
		res.Add(4, 0);
		res.Add(5, 0);
		res.Add(6, 0);
		for(int i = 0; i < GameState.Instance.ordersHolder.list.Count; i++)
		{
			// Counts the open orders with that many cost lines, and throws for an order with more
			// than six cost lines.
			res[GameState.Instance.ordersHolder.list[i].cost.Count]++;
		}
		return res;
	}
}
