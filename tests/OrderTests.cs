/*
 * Checks orders sent by truck and boats loaded at the dock, from the state's holders through the
 * Orders and Dock windows. Farm boots a farm past the tutorial at a chosen level and returns its
 * first placed building of the asked type. Give adds exactly the items of a cost list.
 * AssertOrderShapes checks each order list after the list has changed. Several tests raise the
 * level part way through, or restart from a saved folder, so that new orders or boats are made
 * under known conditions.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class OrderTests
{
	static GameState State { get { return GameState.Instance; } }

	// A farm past the tutorial at the given level.
	static T Farm<T>(int level) where T : Building
	{
		// The truck's state is updated after the tutorials are finished, then item 1 is raised to
		// the experience of the asked level.
		GameRun.Start();
		GameManager.instance.TutorialEngine.FinishAllTutorials();
		GameManager.instance.Truck.UpdateState();
		State.AddItems(new List<UserItem> { new UserItem(1, GameConfiguration.levels.dict[level].exp) }, "test");
		return GameManager.instance.location.PlacedBuildings.Values.OfType<T>().First();
	}

	static GameObject Window(string name) { return GameManager.instance.GUI.Windows[name]; }

	static void Give<T>(List<T> items) where T : ItemWithCount
	{
		// Adds each cost line as it stands, so a cost list given once is exactly enough to pay it.
		State.AddItems(items.Select(i => new UserItem(i.item_id, i.item_count)).ToList(), "test");
	}

	// G28: at most 6 cost lines and one hero item to an order (a super order excepted).
	static void AssertOrderShapes()
	{
		// The list is full at the level's orders_max. Every order has at most six cost lines.
		// Unless its pattern is 2, it has exactly one result item with an id from 10 to 99.
		Assert.Equal(LevelConfiguration.getCurrentLevelConfiguration().orders_max, State.ordersHolder.list.Count);
		Assert.All(State.ordersHolder.list, o => Assert.True(o.cost.Count <= 6 && (o.pattern == 2 || o.result.Count(r => r.item_id >= 10 && r.item_id <= 99) == 1)));
	}

	[Fact]
	public void AnOrderGoesByTruckItsRewardIsUnloadedAndACancelIsSpedUp()
	{
		var house = Farm<OrdersBuilding>(1);
		AssertOrderShapes();
		// At level 1 the slots hold the starter orders 1, 2 and 3.
		Assert.Equal(new[] { 1, 2, 3 }, State.ordersHolder.list.Select(o => o.start_order_id));
		var order = State.ordersHolder.list[1];
		Give(order.cost);
		GameRun.Tap(house.transform);
		var orders = Window("Orders").GetComponent<OrdersWindow>();
		// Taps the child button of the order's pin to select the order before sending it.
		orders.regions[order.region].pins[order.pin].pinObject.transform.GetChild(0).GetComponent<Button>().onClick.Invoke();
		orders.SendCurrentOrder();
		// Sending takes the goods and sends the truck away.
		Assert.False(State.HasItems(order.cost));
		Assert.True(GameManager.instance.Truck.IsAway());

		GameRun.Until(() => GameManager.instance.Truck.IsWaitingForUnLoading());
		// At level 8 the starter orders are over: the freed slots get random orders, one of them special.
		State.AddItems(new List<UserItem> { new UserItem(1, GameConfiguration.levels.dict[8].exp - State.getItemCount(1)) }, "test");
		// The truck is tapped after the counts are read, so the rise in each count is the order's
		// coin and experience reward.
		var coins = State.getItemCount(2);
		var exp = State.getItemCount(1);
		GameRun.Tap(GameManager.instance.Truck.transform);
		Assert.Equal(coins + order.result.First(r => r.item_id == 2).item_count, State.getItemCount(2));
		Assert.Equal(exp + order.result.First(r => r.item_id == 1).item_count, State.getItemCount(1));
		Assert.DoesNotContain(order, State.ordersHolder.list);
		AssertOrderShapes();
		Assert.Contains(State.ordersHolder.list, o => o.pattern == 1);

		house.OnClick();
		// Picks a random order, one that is neither a starter order nor special; the name says
		// these can be cancelled.
		var random = State.ordersHolder.list.First(o => o.pattern == 0 && o.start_order_id == 0);
		orders.SelectOrder(random.id);
		orders.CancelCurrentOrder();
		Assert.True(random.cancel_finish_time > Helpers.GetCurrentTime());
		// A wait of 100 seconds reads 00:01:40 on the label. Only the prefix is compared, so the
		// frame that passes does not matter.
		random.cancel_finish_time = Helpers.GetCurrentTime() + 100;
		GameRun.Frames(1);
		Assert.StartsWith("00:01:4", GameObject.Find("ButtonInactive/ExpProgress/Label").GetComponent<Text>().text);
		var crystals = State.getItemCount(3);
		orders.SpeedUpCurrentCanceledOrder();
		GameRun.Frames(2);
		// Speeding up the cancel costs some of item 3 and removes the order.
		Assert.True(State.getItemCount(3) < crystals);
		Assert.DoesNotContain(random, State.ordersHolder.list);
		AssertOrderShapes();
		Assert.False(GameRun.Logged("Exception"));
	}

	// An order sent by truck has no pin while it waits for its reward; when a cancelled order's wait is sped up, the
	// pin that comes is the new order's. The farm is started again at level 8, which fills its free slots with random
	// orders, the ones that can be cancelled.
	[Fact]
	public void WhenACancelEndsTheNewOrderGetsAPinAndTheOrderOnTheTruckNone()
	{
		var folder = GameRun.NewFolder();
		GameRun.Start(folder);
		GameManager.instance.TutorialEngine.FinishAllTutorials();
		State.NextDailyBonusAt = Helpers.GetCurrentTime() + 86400;
		State.AddItems(new List<UserItem> { new UserItem(1, GameConfiguration.levels.dict[8].exp) }, "test");
		PlayerLoop.Broadcast("OnApplicationPause");
		GameRun.Start(folder);
		var house = GameManager.instance.location.PlacedBuildings.Values.OfType<OrdersBuilding>().First();
		var orders = Window("Orders").GetComponent<OrdersWindow>();
		System.Func<UserOrder, Button> pin = order => orders.regions[order.region].pins[order.pin].pinObject.transform.GetChild(0).GetComponent<Button>();
		var sent = State.ordersHolder.list[1];
		Give(sent.cost);
		GameRun.Tap(house.transform);
		pin(sent).onClick.Invoke();
		orders.SendCurrentOrder();
		// A finish value of -1 marks the order as on the truck.
		Assert.Equal(-1, sent.finish);

		GameRun.Tap(house.transform);
		// The last random order is cancelled. A copy of the list taken before the speed-up lets
		// the order that replaces it be found.
		var cancelled = State.ordersHolder.list.Last(o => o.pattern == 0 && o.start_order_id == 0);
		pin(cancelled).onClick.Invoke();
		orders.CancelCurrentOrder();
		var before = State.ordersHolder.list.ToList();
		orders.SpeedUpCurrentCanceledOrder();
		GameRun.Frames(2);
		var fresh = State.ordersHolder.list.Single(o => !before.Contains(o));
		// Collects the tab id of every pin in every region. The new order must be among them and
		// the sent order must not.
		var pinned = orders.regions.SelectMany(r => r.pins).SelectMany(p => p.pinObject.transform.Cast<Transform>()).Select(p => p.GetComponent<TabSwitcher>().customTabId).ToList();
		Assert.Contains(fresh.id, pinned);
		Assert.DoesNotContain(sent.id, pinned);
	}

	// A farm at level 19 that starts with no orders gets the special order first; its random slots
	// differ from start to start, so the farm is started again a number of times.
	[Fact]
	public void TheSpecialOrderMadeAtAStartHoldsAtMostSixCostLines()
	{
		var folder = GameRun.NewFolder();
		GameRun.Start(folder);
		GameManager.instance.TutorialEngine.FinishAllTutorials();
		for (int i = 0; i < 20; i++)
		{
			// Each round sets experience straight to the level-19 count and empties the orders.
			// After the save and restart, the start makes all of them again, special order
			// included.
			State.itemsHolder.dict[1].item_count = GameConfiguration.levels.dict[19].exp;
			State.ordersHolder = new StateHolder<UserOrder>(new List<UserOrder>());
			PlayerLoop.Broadcast("OnApplicationPause");
			GameRun.Start(folder);
			Assert.Contains(State.ordersHolder.list, o => o.pattern == 1);
			AssertOrderShapes();
		}
	}

	[Fact]
	public void AnOrderWithoutItsGoodsIsNotSent()
	{
		var house = Farm<OrdersBuilding>(1);
		house.OnClick();
		var order = State.ordersHolder.list[0];
		Window("Orders").GetComponent<OrdersWindow>().SelectOrder(order.id);
		Window("Orders").GetComponent<OrdersWindow>().SendCurrentOrder();
		Assert.True(Window("BuyWindow").activeSelf);
		// No goods: the buy window opens, the order is not marked sent, and the truck stays
		// waiting to load.
		Assert.NotEqual(-1, order.finish);
		Assert.True(GameManager.instance.Truck.IsWaitingForLoading());
	}

	[Fact]
	public void BoatsAreLoadedSentSpedUpCollectedAndBought()
	{
		var dock = Farm<DockBuilding>(10);
		dock.OnClick();
		var docks = Window("DockWindow").GetComponent<DocksWindow>();
		var boat = State.boatsHolder.list.Single();
		var boxes = Window("DockWindow").transform.Find("Mask/Ship1/ShipBack/Mask/BoxesGroup/Boxes/BoxesX" + boat.cost.Count);
		boxes.Find("ShipBox1").GetComponent<Button>().onClick.Invoke();
		docks.RequestHelp();
		// Polls the server's file until it records a help request for this boat's first box.
		GameRun.Until(() => File.ReadAllText(Path.Combine(StandIn.ServerPath, "server.json")).Contains("\"help_id\":" + boat.id + ",\"help_sub_id\":0"));

		var goods = boat.cost.Select(c => new UserItem(c.item_id, c.need_item_count)).ToList();
		var stock = goods.Sum(g => State.getItemCount(g.item_id));
		Give(goods);
		for (int i = 1; i <= boat.cost.Count; i++)
		{
			boxes.Find("ShipBox" + i).GetComponent<Button>().onClick.Invoke();
			docks.LoadBox();
		}
		// The goods given were all loaded, so the total of those items falls back to the stock
		// from before.
		Assert.Equal(stock, goods.Sum(g => State.getItemCount(g.item_id)));
		Assert.True(boat.finish_time > Helpers.GetCurrentTime());

		var crystals = State.getItemCount(3);
		// Speeding up the boat costs some of item 3. Collecting adds the coin results and replaces
		// the boat with a new one of three to five boxes.
		docks.SpeedUpShip(0);
		Assert.True(State.getItemCount(3) < crystals);
		var coins = State.getItemCount(2);
		docks.CollectBoxes(0);
		Assert.Equal(coins + boat.result.Where(r => r.item_id == 2).Sum(r => r.item_count), State.getItemCount(2));
		var next = State.boatsHolder.list.Single();
		Assert.NotEqual(boat, next);
		Assert.InRange(next.cost.Count, 3, 5);

		// Twenty of item 3 pays for a second boat, so there are two boats.
		State.AddItems(new List<UserItem> { new UserItem(3, 20) }, "test");
		docks.BuyNewBoat();
		Assert.Equal(2, State.BoughtBoats);
		Assert.Equal(2, State.boatsHolder.list.Count);
		Assert.False(GameRun.Logged("Exception"));
	}

	// Boats of four or five boxes have room past the building materials: with the storage at its first level, each
	// brings the first of angle iron, nails and paint that the player lacks. The second boat's slot is sailed over.
	[Fact]
	public void ABoatOfFourOrMoreBoxesBringsTheStorageMaterialThePlayerLacks()
	{
		var dock = Farm<DockBuilding>(10);
		dock.OnClick();
		var docks = Window("DockWindow").GetComponent<DocksWindow>();
		State.AddItems(new List<UserItem> { new UserItem(3, 20) }, "test");
		docks.BuyNewBoat();
		// Ids 1053 to 1055 are the three storage materials. The loop sails at most twenty boats
		// and ends once none of them is at zero.
		var storage = new[] { 1053, 1054, 1055 };
		var seen = 0;
		for (int sailed = 0; sailed < 20 && storage.Any(id => State.getItemCount(id) == 0); sailed++)
		{
			var boat = State.boatsHolder.list.Single(b => b.index == 1);
			// The bought boat has index 1, so its boxes are under Ship2.
			var boxes = Window("DockWindow").transform.Find("Mask/Ship2/ShipBack/Mask/BoxesGroup/Boxes/BoxesX" + boat.cost.Count);
			Give(boat.cost.Select(c => new UserItem(c.item_id, c.need_item_count)).ToList());
			for (int i = 1; i <= boat.cost.Count; i++)
			{
				boxes.Find("ShipBox" + i).GetComponent<Button>().onClick.Invoke();
				docks.LoadBox();
			}
			State.AddItems(new List<UserItem> { new UserItem(3, 100) }, "test");
			docks.SpeedUpShip(1);
			if (boat.cost.Count >= 4)
			{
				// A boat of four or more boxes must bring the first of the three that is still at
				// zero, and its count is read before collecting. Each such boat raises one more
				// material from zero, so seen ends between one and three.
				Assert.Contains(boat.result, r => r.item_id == storage.First(id => State.getItemCount(id) == 0));
				seen++;
			}
			docks.CollectBoxes(1);
			Assert.NotEqual(boat, State.boatsHolder.list.Single(b => b.index == 1));
		}
		Assert.InRange(seen, 1, 3);
	}

	[Fact]
	public void TheDockShowsItsTeaserBelowLevelFive()
	{
		// At level 4 the dock opens its teaser instead of the dock window.
		Farm<DockBuilding>(4).OnClick();
		Assert.True(Window("TeaserWindow").activeSelf);
		Assert.False(Window("DockWindow").activeSelf);
	}
}
