using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

// Farming on the start farm: beds, trees, debris, animals, crafting, the girl's walk and the item hints.
public class FarmingTests
{
	static GameState GS { get { return GameState.Instance; } }
	static MainGUI GUI { get { return GameManager.instance.GUI; } }
	static int Now { get { return Helpers.GetCurrentTime(); } }

	/// <summary>
	/// First throws when no placed building of type T has that id, so a test stops here if the
	/// start farm lacks the building.
	/// </summary>
	static T Placed<T>(int buildingId) where T : Building
	{
		return GameManager.instance.location.PlacedBuildings.Values.OfType<T>().First(b => b.userBuilding.building_id == buildingId);
	}

	// A button of the bottom bar, once the frame has cleared the bar's old ones.
	static Draggable Item(string name)
	{
		GameRun.Frames(1);
		// A missing path is not reported at this point, because the stub's Find builds a blank
		// placeholder for it.
		return GUI.Panels["BottomItemsPanel"].transform.Find("ScrollView/Viewport/Content/" + name).GetComponent<Draggable>();
	}

	static PointerEventData At(Vector3 world)
	{
		// Only the screen position is filled in, projected from the world point through the main
		// camera.
		return new PointerEventData { position = Camera.main.WorldToScreenPoint(world) };
	}

	// A finger drags the bar's item onto the target on the map.
	static void Drag(string item, Component target)
	{
		var draggable = Item(item);
		var at = At(target.transform.position);
		// One event serves begin, drag and end, so the drop lands exactly on the target's
		// projected position with no movement in between.
		draggable.OnBeginDrag(at);
		draggable.OnDrag(at);
		draggable.OnEndDrag(at);
	}

	static Button Slot(string path)
	{
		GameRun.Frames(1);
		return GUI.Panels["Craft"].transform.Find(path).GetComponent<Button>();
	}

	// A finger taps the map on the cell.
	static void Tap(Vector2 cell)
	{
		// The cell is shifted by half a cell on both axes before conversion: cell (42, 2) becomes
		// Grid.isoToScr((41.5, 1.5)), a point within the grid layer's transform.
		GameRun.Tap(GameManager.instance.background.gridLayer.transform, Grid.isoToScr(cell - new Vector2(0.5f, 0.5f)));
	}

	[Fact]
	public void ASeedDraggedOnABedGrowsAndTheSickleHarvestsIt()
	{
		GameRun.Start();
		var bed = Placed<BedBuilding>(1);
		// The touch opens the bed's bottom bar, where Drag finds the pl_1 button.
		bed.ProcessTouch();
		Drag("pl_1", bed);
		// Planting takes one of item 100, which starts at 8 (the next test removes 8 to leave
		// none): 8 - 1 = 7.
		Assert.Equal(7, GS.getItemCount(100));
		Assert.True(bed.IsGrowing);

		// With the seed's finish time at Now its growth is over, so the next touch offers the
		// pl_c_i tool.
		bed.seed.finishTime = Now;
		bed.ProcessTouch();
		Drag("pl_c_i", bed);
		// The harvest gives two of item 100 back, 7 + 2 = 9, and one of item 1, and the seed
		// leaves seedsHolder.
		Assert.Equal(9, GS.getItemCount(100));
		Assert.Equal(1, GS.getItemCount(1));
		Assert.Empty(GS.seedsHolder.list);
	}

	[Fact]
	public void WithoutSeedsTheBedOffersToBuyThem()
	{
		GameRun.Start();
		GS.DecreaseItems(new List<UserItem> { new UserItem(100, 8) }, "test", "0");
		var bed = Placed<BedBuilding>(1);
		bed.ProcessTouch();
		Drag("pl_1", bed);
		Assert.True(GUI.Windows["BuyWindow"].activeSelf);
		Assert.False(bed.HasSeed);
	}

	[Fact]
	public void ATreeIsHarvestedAndWhenDeadCutWithTheSaw()
	{
		GameRun.Start();
		var tree = Placed<TreeBuilding>(10);
		// With the finish time at Now the touch alone harvests, without a drag: two of item 150
		// and one grow counted.
		tree.userTree.finishTime = Now;
		tree.ProcessTouch();
		Assert.Equal(2, GS.getItemCount(150));
		Assert.Equal(1, tree.userTree.growCount);

		// growCount at maxGrowCount with the time due puts the tree in the state the saw acts on;
		// one of item 481 is added, and the saw drag uses it up.
		tree.userTree.growCount = tree.maxGrowCount;
		tree.userTree.finishTime = Now;
		GS.AddItems(new List<UserItem> { new UserItem(481, 1) }, "test");
		tree.ProcessTouch();
		Drag("saw", tree);
		Assert.Equal(0, GS.getItemCount(481));
		Assert.Equal(110, GS.getItemCount(2));
		Assert.DoesNotContain(tree.userBuilding, GS.buildingsHolder.list);
		Assert.Empty(GS.treesHolder.list);
	}

	[Fact]
	public void ADeadTreeWithoutASawStays()
	{
		GameRun.Start();
		var tree = Placed<TreeBuilding>(10);
		tree.userTree.growCount = tree.maxGrowCount;
		tree.userTree.finishTime = Now;
		// The same full-grown, due tree as above, but item 481 is never added, so the saw drag
		// opens BuyWindow and the building stays.
		tree.ProcessTouch();
		Drag("saw", tree);
		Assert.True(GUI.Windows["BuyWindow"].activeSelf);
		Assert.Contains(tree.userBuilding, GS.buildingsHolder.list);
	}

	[Fact]
	public void TheAxeClearsDebrisFromTheMapAndTheStateAndItsRewardsAreReportedToGameAnalytics()
	{
		GameRun.Start();
		var trash = Placed<TrashBuilding>(60);
		var userBuilding = trash.userBuilding;
		trash.ProcessTouch();
		Drag("axe", trash);
		// The stub loop removes destroyed objects at the end of a frame, so one frame runs before
		// trash is compared with null.
		GameRun.Frames(1);
		Assert.Equal(1, GS.getItemCount(480));
		Assert.Equal(110, GS.getItemCount(2));
		Assert.Equal(3, GS.getItemCount(1));
		Assert.True(trash == null);
		Assert.DoesNotContain(userBuilding, GS.buildingsHolder.list);
		// The cell read from the debris's old userBuilding must be free again for buildings.
		Assert.True(GameManager.instance.location.cellIsFree(userBuilding.coords_x, userBuilding.coords_y, LocationController.CELL_TYPE_BUILDING));
		Assert.True(GameRun.Logged("[GameAnalytics] resource Source: 10 Coins, Trash 0"));
		Assert.True(GameRun.Logged("[GameAnalytics] resource Source: 3 Exp, Trash 0"));
	}

	[Fact]
	public void DebrisNeedsItsOwnTool()
	{
		GameRun.Start();
		var trash = Placed<TrashBuilding>(61);
		trash.ProcessTouch();
		Drag("saw", trash);
		Assert.True(GUI.Windows["BuyWindow"].activeSelf);
		Assert.Contains(trash.userBuilding, GS.buildingsHolder.list);
	}

	[Fact]
	public void ACowIsBoughtFedAndMilked()
	{
		GameRun.Start();
		var pen = Placed<AnimalBuilding>(30);
		pen.ProcessTouch();
		// Each a_fc_6 drag onto the pen buys one cow; here item 2 falls to 90.
		Drag("a_fc_6", pen);
		Assert.Equal(90, GS.getItemCount(2));
		var cow = Assert.Single(pen.animals);
		Assert.Equal(cow.userAnimal, Assert.Single(GS.animalsHolder.list));

		// Panels are hidden and the pen touched again, so that the cow-food button is taken from a
		// freshly opened bar.
		GUI.HideAllPanels();
		pen.ProcessTouch();
		Drag("cow-food", cow);
		Assert.Equal(2, GS.getItemCount(300));
		Assert.True(cow.userAnimal.isEating);

		// Due finish time again: the a_fc_6_c_i drag collects one of item 200 and leaves the cow
		// hungry.
		cow.userAnimal.finish_time = Now;
		GUI.HideAllPanels();
		pen.ProcessTouch();
		Drag("a_fc_6_c_i", cow);
		Assert.Equal(1, GS.getItemCount(200));
		Assert.True(cow.userAnimal.isHungry);
		// An exception caught by the stub loop is logged through Debug.LogException with its type
		// name, such as NullReferenceException, and this checks that no such text was logged.
		Assert.False(GameRun.Logged("Exception"));
	}

	// A tap on a cow standing in its pen: hungry, the pen's bar to feed it; fed, the speed-up panel of that cow, found
	// through its catcher, rather than of the cow that the pen would show first.
	[Fact]
	public void ATapOnACowOffersItsFeedAndOnceFedItsOwnSpeedUp()
	{
		GameRun.Start();
		GameManager.instance.TutorialEngine.FinishAllTutorials();
		var pen = Placed<AnimalBuilding>(30);
		pen.ProcessTouch();
		Drag("a_fc_6", pen);
		Drag("a_fc_6", pen);
		var cow = pen.animals[1];
		GUI.HideAllPanels();
		GameRun.Frames(2);
		GameRun.Tap(cow.transform);
		Assert.Equal(pen, GUI.Panels["BottomItemsPanel"].GetComponent<Panel>().Building);
		// Both cows are fed, so either could have a speed-up panel and only the Animal check below
		// tells which one was opened.
		Drag("cow-food", pen.animals[0]);
		Drag("cow-food", cow);
		Assert.True(cow.userAnimal.isEating);

		GUI.HideAllPanels();
		GameRun.Frames(2);
		GameRun.Tap(cow.transform);
		Assert.True(GUI.Panels["SpeedUpPanel"].activeSelf);
		Assert.Equal(cow, GUI.Panels["SpeedUpPanel"].GetComponent<Panel>().Animal);
	}

	[Fact]
	public void AFullPenTakesNoMoreCows()
	{
		GameRun.Start();
		var pen = Placed<AnimalBuilding>(30);
		pen.ProcessTouch();
		// The loop runs animalLimit + 1 times, one drag more than the pen holds; the count stays
		// at animalLimit and item 2 is spent down to 0.
		for (int i = 0; i <= pen.animalLimit; i++)
			Drag("a_fc_6", pen);
		Assert.Equal(pen.animalLimit, pen.animals.Count);
		Assert.Equal(0, GS.getItemCount(2));
	}

	[Fact]
	public void TheMillCraftsIsSpedUpCollectedAndGetsASlot()
	{
		GameRun.Start();
		var mill = Placed<CraftBuilding>(23);
		mill.ProcessTouch();
		// Starting the cow-food craft takes two of item 100, 8 - 2 = 6, and queues one craft.
		Drag("cow-food", mill);
		Assert.Equal(6, GS.getItemCount(100));
		Assert.Single(mill.userBuilding.crafts);

		// The running slot's green button speeds the craft up, and item 3 falls to 19; the ready
		// slot then collects, bringing item 300 to 6.
		Slot("cow-food_active/GreenButton").onClick.Invoke();
		Assert.Equal(19, GS.getItemCount(3));
		Slot("cow-food_ready").onClick.Invoke();
		Assert.Equal(6, GS.getItemCount(300));
		Assert.Empty(mill.userBuilding.crafts);

		// Buying a slot costs 10 of item 3, 19 to 9, and moves the mill's building id from 23 to
		// 24.
		Slot("CraftBuy(Clone)").onClick.Invoke();
		Assert.Equal(9, GS.getItemCount(3));
		Assert.Equal(24, mill.userBuilding.building_id);
		Assert.False(GameRun.Logged("Exception"));
	}

	// The bakery's last level has four slots: past them there is no upgrade to buy, and the last two are locked.
	[Fact]
	public void AtItsLastLevelTheBakeryOffersNoUpgrade()
	{
		GameRun.Start();
		GS.AddItems(new List<UserItem> { new UserItem(3, 30) }, "test");
		var bakery = Placed<CraftBuilding>(20);
		bakery.ProcessTouch();
		// After the FinalizeWindow action, 30 frames run, one second of game time at the stub's
		// fixed step of 1/30 s, before the bakery is touched again.
		GUI.Windows["FinalizeWindow"].GetComponent<FinalizeWindow>().DoAction();
		GameRun.Frames(30);
		bakery.ProcessTouch();
		// Two slot purchases take the bakery's building id from 20 to 22.
		Slot("CraftBuy(Clone)").onClick.Invoke();
		Slot("CraftBuy(Clone)").onClick.Invoke();
		Assert.Equal(22, bakery.userBuilding.building_id);
		GameRun.Frames(1);
		// Enumerating the panel's transform walks its direct children only; exactly two must be
		// locked slots.
		Assert.Equal(2, GUI.Panels["Craft"].transform.Cast<Transform>().Count(slot => slot.name == "CraftBuyLocked(Clone)"));
		Assert.False(GameRun.Logged("Exception"));
	}

	// The running slot's countdown redraws the open panel when its craft ends, so that the collect button comes.
	[Fact]
	public void WhenACraftEndsTheOpenPanelOffersToCollectIt()
	{
		GameRun.Start();
		// The recipe of item 300 is cut to 1, so that the two-second sleep below outlasts it.
		GameConfiguration.recipeConfiguration.dict[300].time = 1;
		var mill = Placed<CraftBuilding>(23);
		mill.ProcessTouch();
		Drag("cow-food", mill);
		// A real sleep with no frame running; the frame that Slot runs before its lookup is the
		// first to see the craft ended.
		System.Threading.Thread.Sleep(2000);
		Slot("cow-food_ready").onClick.Invoke();
		Assert.Equal(6, GS.getItemCount(300));
		Assert.Empty(mill.userBuilding.crafts);
	}

	[Fact]
	public void AFullQueueTakesNoMoreCrafts()
	{
		GameRun.Start();
		var mill = Placed<CraftBuilding>(23);
		mill.ProcessTouch();
		// Three drags against a queue that takes two: the third costs nothing, so item 100 ends at
		// 8 - 2 - 2 = 4.
		for (int i = 0; i < 3; i++)
			Drag("cow-food", mill);
		Assert.Equal(2, mill.userBuilding.crafts.Count);
		Assert.Equal(4, GS.getItemCount(100));
		Assert.Equal("No free space in the queue", GUI.transform.Find("AnimNewTextMessage(Clone)").GetComponent<AnimTextMessage>().text);
	}

	// An open panel covers only its part of the screen: the map around it still takes taps.
	[Fact]
	public void WithTheBarOpenOnABedATapOnTheTreeOpensItsPanel()
	{
		GameRun.Start();
		GameManager.instance.TutorialEngine.FinishAllTutorials();
		var bed = Placed<BedBuilding>(1);
		var tree = Placed<TreeBuilding>(10);
		// Show gets the bed and half the bed-to-tree vector, the point midway between the two.
		GameRun.Show(bed.transform, (tree.transform.position - bed.transform.position) / 2);
		GameRun.Tap(bed.transform);
		Assert.Equal(bed, GUI.Panels["BottomItemsPanel"].GetComponent<Panel>().Building);
		GameRun.Tap(tree.transform);
		Assert.Contains(GUI.Panels.Values, panel => panel.activeSelf && panel.GetComponent<Panel>().Building == tree);
	}

	[Fact]
	public void TheGirlWalksAlongTheRoadToAFreeCellButNotOntoTheRoad()
	{
		GameRun.Start();
		var girl = GameManager.instance.background.girl;
		// Cell (42, 1) is refused with a Can't go there log, while (42, 2) beside it is reachable.
		Tap(new Vector2(42, 1));
		Assert.True(GameRun.Logged("Can't go there"));
		var free = new Vector2(42, 2);
		Tap(free);
		// Once she stands on the cell, 30 frames (one game second) and then 5 more must leave her
		// position unchanged.
		GameRun.Until(() => (Vector2)Helpers.WorldToIso(girl.transform.position) == free);
		GameRun.Frames(30);
		var stop = girl.transform.localPosition;
		GameRun.Frames(5);
		Assert.Equal(stop, girl.transform.localPosition);
		Assert.Equal(free, (Vector2)Helpers.WorldToIso(girl.transform.position));
	}

	// Past the beds and along the row below the pens, the girl heads straight for the cell: she never steps back on
	// either axis.
	[Fact]
	public void TheGirlWalksToACellWithoutSteppingBack()
	{
		GameRun.Start();
		var girl = GameManager.instance.background.girl;
		var goal = new Vector2(50, 11);
		var cells = new List<Vector2> { Helpers.WorldToIso(girl.transform.position) };
		Tap(goal);
		// At most 600 frames, 20 seconds of game time at 1/30 s a frame, recording her cell after
		// each one.
		for (int i = 0; i < 600 && cells.Last() != goal; i++)
		{
			GameRun.Frames(1);
			cells.Add(Helpers.WorldToIso(girl.transform.position));
		}
		Assert.Equal(goal, cells.Last());
		for (int i = 1; i < cells.Count; i++)
			Assert.True(cells[i].x >= cells[i - 1].x && cells[i].y <= cells[i - 1].y, cells[i - 1] + " to " + cells[i]);
	}

	[Fact]
	public void TheGirlDoesNotWalkOntoBlockedGround()
	{
		GameRun.Start();
		var girl = GameManager.instance.background.girl;
		var start = girl.transform.localPosition;
		// Cell (65, 10) is blocked: after 30 frames the girl has not left her start.
		Tap(new Vector2(65, 10));
		GameRun.Frames(30);
		Assert.True(GameRun.Logged("Can't go there"));
		Assert.Equal(start, girl.transform.localPosition);
	}

	[Fact]
	public void PressingARecipeOrHoldingAnItemShowsItsHint()
	{
		GameRun.Start();
		Placed<CraftBuilding>(23).ProcessTouch();
		// The handlers get null event data; pressing shows RecipePanel and releasing hides it.
		Item("cow-food").OnPointerDown(null);
		var hint = GUI.Panels["BottomItemsPanel"].transform.Find("RecipePanel");
		Assert.Equal("Cow feed", hint.Find("ItemName").GetComponent<Text>().text);
		Assert.Equal("8", hint.Find("RecipeItems/ItemYes(Clone)/ItemCounter/Have").GetComponent<Text>().text);
		Item("cow-food").OnPointerUp(null);
		Assert.False(hint.gameObject.activeSelf);

		GUI.showWindow("BuyWindow", new List<UserItem> { new UserItem(481, 1) }, null);
		GameRun.Frames(1);
		var row = GUI.Windows["BuyWindow"].transform.Find("ItemContainer/Item(Clone)");
		// The stub's Input keeps a touch for the next frame only, so this Began touch on the
		// BuyWindow row is read during the frame run below.
		Input.SetTouches(new Touch { position = At(row.position).position, phase = TouchPhase.Began });
		GameRun.Frames(1);
		Assert.Equal("Saw", GUI.transform.Find("HintPanel(Clone)/TextName").GetComponent<Text>().text);
	}

	[Fact]
	public void ALockedRecipeOnlyShowsTheLevelItNeeds()
	{
		GameRun.Start();
		var mill = Placed<CraftBuilding>(23);
		mill.ProcessTouch();
		Item("chicken-food").OnPointerDown(null);
		var hint = GUI.Panels["BottomItemsPanel"].transform.Find("RecipePanel");
		Assert.Equal("Level needed: 3", hint.Find("RecipeItems/ItemRestriction(Clone)/Text").GetComponent<Text>().text);
		// Dragging the recipe still locked by level onto the mill queues nothing.
		Drag("chicken-food", mill);
		Assert.Empty(mill.userBuilding.crafts);
	}
}
