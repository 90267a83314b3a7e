/*
 * Tests buying, placing, moving and deleting buildings, buying land, finalizing build sites,
 * ending timers with crystals and upgrading the storehouse, each through the buttons and windows a
 * player would use. Each test starts the game with GameRun.Start, reads item counts from the
 * GameState singleton, acts, and compares them afterwards; items 2 and 3 are read as coins and
 * crystals. Shop opens the shop on a tab and clicks a named entry; when something can't be paid
 * for, BuyWindow opens and its onAction chooses between paying with crystals and declining. Drag
 * drives edit mode with simulated fingers in screen space.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class ShopTests
{
	static MainGUI Gui { get { return GameManager.instance.GUI; } }
	static GameState State { get { return GameState.Instance; } }

	static void Shop(int tab, string image)
	{
		Gui.showWindow("ShopWindow", tab, null);
		// GameObject.Find only finds active objects, so the shop window has to be open before this
		// call; the button's object name is the entry's image name.
		GameObject.Find("ScrollView/Viewport/Content/" + image).GetComponent<Button>().onClick.Invoke();
	}

	static Building Placed(int buildingId)
	{
		// If several placed buildings share the id, whichever the dictionary enumerates first is
		// returned; First throws when there is none.
		return GameManager.instance.location.PlacedBuildings.Values.First(b => b.userBuilding.building_id == buildingId);
	}

	static void Take(int itemId, int count)
	{
		State.DecreaseItems(new List<UserItem> { new UserItem(itemId, count) }, "test", "0");
	}

	// Edit mode: the map is moved to show the building, a tap picks it up and a drag moves it by the given cells.
	static void Drag(Building building, int cellsX, int cellsY)
	{
		Gui.setEditMode();
		// Centring the map near the building keeps it on screen, and the 40 frames let the camera
		// finish moving before the building's position is read.
		GameManager.instance.background.MoveToPosition(building.transform.position + new Vector3(4, 2));
		GameRun.Frames(40);
		var at = building.transform.position;
		// isoToScr turns the cell offset into a world offset; Drag(tree, 2, 0) moves the tree from
		// cell 34,12 to 36,12.
		var to = at + (Vector3)Grid.isoToScr(new Vector3(cellsX, cellsY));
		// A press and release in place picks the building up; the second gesture drags it from its
		// position to the target.
		GameRun.Finger(Camera.main.WorldToScreenPoint(at), Camera.main.WorldToScreenPoint(at));
		GameRun.Finger(Camera.main.WorldToScreenPoint(at), Camera.main.WorldToScreenPoint(to), Camera.main.WorldToScreenPoint(to));
	}

	static Extension BuyablePlot()
	{
		// The first extension whose Available marker is active; at the start level, tapping it
		// opens nothing.
		return GameManager.instance.location.extensions.Select(e => e.GetComponent<Extension>()).First(e => e.transform.Find("Available").gameObject.activeSelf);
	}

	// Taps the action of the open FinalizeWindow: finalize, buy land or upgrade.
	static void ConfirmFinalizeWindow()
	{
		Gui.Windows["FinalizeWindow"].GetComponent<FinalizeWindow>().DoAction();
	}

	[Fact]
	public void ABoughtBuildingIsPaidOnceOnPlacingAndKept()
	{
		var folder = GameRun.NewFolder();
		GameRun.Start(folder);
		var coins = State.getItemCount(2);
		// The flowerbed costs 20 coins, taken only when it is placed.
		Shop(ShopWindow.TabIndexDecorations, "dc_flowerbed");
		Assert.True(Gui.buttonSave.interactable);
		// Saving places the flowerbed and selects a next one straight from the shop; cancel drops
		// that next one, unpaid.
		Gui.buttonSave.onClick.Invoke();
		Assert.True(Gui.editFromShop && GameManager.instance.background.currentlySelected != null);
		Gui.buttonCancel.onClick.Invoke();
		Assert.Equal(coins - 20, State.getItemCount(2));
		Assert.Equal(MainGUI.MODE_NORMAL, Gui.currentGameMode);

		PlayerLoop.Broadcast("OnApplicationPause");
		GameRun.Start(folder);
		// After a save and restart exactly one building of subtype 1301 exists, so the purchase
		// was kept and made only once.
		Assert.Single(GameState.Instance.GetBuildingsBySubType(1301));
	}

	// The coins run out with the placed building: the next one is not bought, and the finish button leaves edit mode.
	[Fact]
	public void WhenTheNextBuildingCannotBeBoughtTheFinishButtonLeavesEditMode()
	{
		GameRun.Start();
		// The coins left are exactly one flowerbed's price, so placing it leaves nothing for the
		// next.
		Take(2, State.getItemCount(2) - 20);
		Shop(ShopWindow.TabIndexDecorations, "dc_flowerbed");
		Gui.buttonSave.onClick.Invoke();
		Assert.True(Gui.IsWindowVisible("BuyWindow"));
		// onAction(false) declines the offer to buy the missing coins.
		Gui.Windows["BuyWindow"].GetComponent<BuyWindow>().onAction(false);
		Gui.buttonEnd.onClick.Invoke();
		Assert.Equal(MainGUI.MODE_NORMAL, Gui.currentGameMode);
		Assert.Equal(0, State.getItemCount(2));
		Assert.Single(State.GetBuildingsBySubType(1301));
		// Leaving edit mode with the unbuyable next building pending must log no exception.
		Assert.False(GameRun.Logged("Exception"));
	}

	[Fact]
	public void ABuildingAboveTheLevelCannotBeBought()
	{
		GameRun.Start();
		var coins = State.getItemCount(2);
		Shop(ShopWindow.TabIndexDecorations, "dc_bench");
		Assert.True(Gui.IsWindowVisible("ShopWindow"));
		Assert.Equal(MainGUI.MODE_NORMAL, Gui.currentGameMode);
		Assert.Equal(coins, State.getItemCount(2));
	}

	[Fact]
	public void ABuildingIsMovedAndRotatedInEditMode()
	{
		GameRun.Start();
		var tree = Placed(10);
		Drag(tree, 2, 0);
		Gui.buttonRotate.onClick.Invoke();
		Gui.buttonSave.onClick.Invoke();
		// Moved by 2 cells from 34,12 and rotated once, the tree is saved at 36,12 with rotation 1
		// and put down.
		Assert.Equal(new[] { 36, 12, 1 }, new[] { tree.userBuilding.coords_x, tree.userBuilding.coords_y, tree.userBuilding.rotation });
		Assert.False(tree.isUp);
	}

	[Fact]
	public void ABuildingCannotBeSetOnATakenCellAndGoesBackOnCancel()
	{
		GameRun.Start();
		var tree = Placed(10);
		// A move of 6,2 lands on a taken cell, so Save stays disabled until the move is cancelled.
		Drag(tree, 6, 2);
		Assert.False(Gui.buttonSave.interactable);
		Gui.buttonCancel.onClick.Invoke();
		Assert.Equal(new[] { 34, 12 }, new[] { tree.userBuilding.coords_x, tree.userBuilding.coords_y });
		Assert.Equal(MainGUI.MODE_NORMAL, Gui.currentGameMode);
	}

	// The start-map editor: a tap selects a building and its delete button takes it off the map for good.
	[Fact]
	public void TheStartMapEditorDeletesTheSelectedBuilding()
	{
		GameRun.Start();
		Gui.setMode(MainGUI.MODE_STARTMAP_EDIT);
		var tree = Placed(10);
		var treeObject = tree.gameObject;
		GameRun.Tap(tree.transform);
		Assert.Equal(tree, GameManager.instance.background.currentlySelected);
		Gui.editStartMode.transform.Find("DeleteButton").GetComponent<Button>().onClick.Invoke();
		// Destroy takes effect at the end of a frame; after it, Unity's overloaded == makes the
		// dead object compare equal to null.
		GameRun.Frames(1);
		Assert.True(treeObject == null);
		Assert.DoesNotContain(treeObject, GameManager.instance.location.buildings);
		Assert.DoesNotContain(tree.userBuilding, GameManager.instance.location.PlacedBuildings.Keys);
		Assert.DoesNotContain(tree.userBuilding, State.buildingsHolder.list);
		Assert.Null(GameManager.instance.background.currentlySelected);
	}

	[Fact]
	public void ABuildSiteIsFinalizedForItsCost()
	{
		GameRun.Start();
		var bricks = State.getItemCount(1050);
		var site = Placed(20);
		site.ProcessTouch();
		ConfirmFinalizeWindow();
		Assert.True(site.userBuilding.Finalized);
		// Finalizing site 20 uses one unit of item 1050.
		Assert.Equal(bricks - 1, State.getItemCount(1050));
	}

	[Fact]
	public void ABuildSiteIsNotFinalizedWithoutItsCost()
	{
		GameRun.Start();
		Take(1050, State.getItemCount(1050));
		var site = Placed(20);
		site.ProcessTouch();
		ConfirmFinalizeWindow();
		Assert.False(site.userBuilding.Finalized);
		Assert.True(Gui.IsWindowVisible("BuyWindow"));
	}

	[Fact]
	public void LandIsBoughtAndOpenedOnceItsTimeIsOver()
	{
		GameRun.Start();
		// The 20 experience makes the plot buyable, and the 10 coins fund the second charge below.
		State.AddItems(new List<UserItem> { new UserItem(1, 20), new UserItem(2, 10) }, "test");
		var coins = State.getItemCount(2);
		var plot = BuyablePlot();
		plot.OnClick();
		ConfirmFinalizeWindow();
		Assert.Equal(coins - 100, State.getItemCount(2));
		Assert.True(plot.userExtension.isBuilding);

		// Setting the finish time a second into the past makes the next click open the land; it
		// costs 10 more coins and leaves experience at 30.
		plot.userExtension.finishTime = Helpers.GetCurrentTime() - 1;
		plot.OnClick();
		Assert.Equal(coins - 110, State.getItemCount(2));
		Assert.Equal(30, State.getItemCount(1));
		Assert.True(plot.userExtension.isReady);
		Assert.DoesNotContain(plot.gameObject, GameManager.instance.location.extensions);
	}

	[Fact]
	public void LandAboveTheLevelCannotBeBought()
	{
		GameRun.Start();
		var plot = BuyablePlot();
		plot.OnClick();
		Assert.False(Gui.IsWindowVisible("FinalizeWindow"));
		Assert.Null(plot.userExtension);
	}

	[Fact]
	public void CrystalsEndATimer()
	{
		GameRun.Start();
		var crystals = State.getItemCount(3);
		var site = Placed(20);
		// With 60 seconds left the speed-up costs one crystal.
		site.userBuilding.finish_time = Helpers.GetCurrentTime() + 60;
		site.ProcessTouch();
		Assert.True(Gui.IsPanelVisible("SpeedUpPanel"));
		Gui.Panels["SpeedUpPanel"].GetComponent<SpeedUpPanel>().SpeedUp();
		Assert.Equal(crystals - 1, State.getItemCount(3));
		Assert.True(site.userBuilding.finish_time <= Helpers.GetCurrentTime());
	}

	[Fact]
	public void TooFewCrystalsOpenTheBankInsteadOfEndingATimer()
	{
		GameRun.Start();
		var site = Placed(20);
		// With 40000 seconds left the price is more than the crystals held, so the bank opens and
		// the finish time is unchanged.
		var finish = site.userBuilding.finish_time = Helpers.GetCurrentTime() + 40000;
		site.ProcessTouch();
		Gui.Panels["SpeedUpPanel"].GetComponent<SpeedUpPanel>().SpeedUp();
		Assert.True(Gui.IsWindowVisible("Bank"));
		Assert.Equal(finish, site.userBuilding.finish_time);
	}

	[Fact]
	public void TheStorehouseSellsGoodsAndIsUpgraded()
	{
		GameRun.Start();
		var coins = State.getItemCount(2);
		var wheat = State.getItemCount(100);
		var storehouse = Placed(40);
		storehouse.ProcessTouch();
		var window = Gui.Windows["StorageWindow"].transform;
		// The first item in the grid, item 100, is selected and one unit sells for 2 coins.
		window.Find("ScrollView/Viewport/Content/IconsGrid/pl_1").GetComponent<Button>().onClick.Invoke();
		window.Find("SellPanel/SellButton").GetComponent<Button>().onClick.Invoke();
		Assert.Equal(coins + 2, State.getItemCount(2));
		Assert.Equal(wheat - 1, State.getItemCount(100));

		// One unit each of items 1053, 1054 and 1055 is what the upgrade to level 2 uses; 1053
		// drops to 0.
		State.AddItems(new List<UserItem> { new UserItem(1053, 1), new UserItem(1054, 1), new UserItem(1055, 1) }, "test");
		window.Find("GreenButtonBig").GetComponent<Button>().onClick.Invoke();
		ConfirmFinalizeWindow();
		Assert.Equal(2, storehouse.userBuilding.configuration.level);
		Assert.Equal(0, State.getItemCount(1053));
	}

	// The storehouse is raised to its last level; there its button offers no further level and takes nothing.
	[Fact]
	public void TheStorehouseAtItsLastLevelIsNotUpgradedFurther()
	{
		GameRun.Start();
		var storehouse = Placed(40);
		storehouse.ProcessTouch();
		var upgrade = Gui.Windows["StorageWindow"].transform.Find("GreenButtonBig").GetComponent<Button>();
		// Each round adds count units of each material before upgrading, and four rounds take the
		// storehouse from level 1 to 5.
		for (int count = 1; count <= 4; count++)
		{
			State.AddItems(new List<UserItem> { new UserItem(1053, count), new UserItem(1054, count), new UserItem(1055, count) }, "test");
			upgrade.onClick.Invoke();
			ConfirmFinalizeWindow();
		}
		Assert.Equal(5, storehouse.userBuilding.configuration.level);

		State.AddItems(new List<UserItem> { new UserItem(1053, 1) }, "test");
		upgrade.onClick.Invoke();
		ConfirmFinalizeWindow();
		// The storehouse found as building 40 now carries id 44; the extra unit of 1053 stays
		// untouched.
		Assert.Equal(44, storehouse.userBuilding.building_id);
		Assert.Equal(1, State.getItemCount(1053));
		Assert.False(GameRun.Logged("Exception"));
	}

	[Fact]
	public void AFullStorehouseTakesNoHarvestAndOffersItsUpgrade()
	{
		GameRun.Start();
		// Fifty units of item 100 fill the storehouse, and the materials make its upgrade
		// affordable.
		State.AddItems(new List<UserItem> { new UserItem(100, 50), new UserItem(1053, 1), new UserItem(1054, 1), new UserItem(1055, 1) }, "test");
		var tree = (TreeBuilding)Placed(10);
		tree.userTree.finishTime = Helpers.GetCurrentTime() - 1;
		var apples = State.getItemCount(150);
		tree.ProcessTouch();
		ConfirmFinalizeWindow();
		// The harvest tap needs two confirmations in a row before the storehouse reaches level 2,
		// and no apples (item 150) are added.
		ConfirmFinalizeWindow();
		Assert.Equal(apples, State.getItemCount(150));
		Assert.Equal(2, State.GetBuildingsByType(6)[0].configuration.level);
	}

	[Fact]
	public void MissingCoinsAreBoughtWithCrystalsAndThePurchaseGoesOn()
	{
		GameRun.Start();
		var crystals = State.getItemCount(3);
		Take(2, State.getItemCount(2) - 10);
		Shop(ShopWindow.TabIndexDecorations, "dc_flowerbed");
		Gui.Windows["BuyWindow"].GetComponent<BuyWindow>().onAction(true);
		Assert.Equal(crystals - 1, State.getItemCount(3));
		// One crystal covers the missing coins, giving 20; they stay until the flowerbed is
		// placed, since the purchase goes on in edit mode.
		Assert.Equal(20, State.getItemCount(2));
		Assert.True(Gui.editFromShop && GameManager.instance.background.currentlySelected != null);
	}

	[Fact]
	public void MissingCoinsWithoutCrystalsOpenTheBank()
	{
		GameRun.Start();
		Take(2, State.getItemCount(2) - 10);
		Take(3, State.getItemCount(3));
		Shop(ShopWindow.TabIndexDecorations, "dc_flowerbed");
		Gui.Windows["BuyWindow"].GetComponent<BuyWindow>().onAction(true);
		Assert.True(Gui.IsWindowVisible("Bank"));
		// With no crystals the bank opens instead, the 10 coins stay and the game never enters
		// edit mode.
		Assert.Equal(10, State.getItemCount(2));
		Assert.Equal(MainGUI.MODE_NORMAL, Gui.currentGameMode);
	}
}
