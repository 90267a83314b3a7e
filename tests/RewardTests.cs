using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Purchasing;
using UnityEngine.UI;
using Xunit;

// Money and rewards: the bank, timed offers, the rewarded video, the flying chest, the lottery, the mine
// and the daily bonus, each from the tap or button that reaches it.
public class RewardTests
{
	static GameState GS { get { return GameState.Instance; } }
	static MainGUI GUI { get { return GameManager.instance.GUI; } }

	static void Give(int itemId, int count)
	{
		GS.AddItems(new List<UserItem> { new UserItem(itemId, count) }, "test");
	}

	static bool Shown(string window, string child)
	{
		return GUI.Windows[window].transform.Find(child).gameObject.activeSelf;
	}

	// Saved as on a pause, and started again from the same folder.
	static void Restart(string folder)
	{
		PlayerLoop.Broadcast("OnApplicationPause");
		GameRun.Start(folder);
	}

	// A finger taps the flying chest once it has flown into the middle of the view.
	static void TapChest(GameObject chest)
	{
		GameRun.Until(() => GameRun.InMiddle(chest.transform.position));
		GameRun.Tap(chest.transform);
	}

	// The player closes the window (the day's bonus window takes the bonus as it closes), and it goes.
	static void Close(string name)
	{
		var window = GUI.Windows[name].GetComponent<Window>();
		GameRun.Until(() => window.CanBeClosed);
		window.closeWindow();
		GameRun.Until(() => !window.gameObject.activeSelf);
	}

	// A farm past the tutorial, started again from its save.
	static string TutorialDone(int exp = 0)
	{
		var folder = GameRun.NewFolder();
		GameRun.Start(folder);
		GameManager.instance.TutorialEngine.FinishAllTutorials();
		Give(1, exp);
		Restart(folder);
		return folder;
	}

	[Fact]
	public void TheBankShowsThePacksAndAnUnpaidOrAPaidPurchaseGrantsNothing()
	{
		GameRun.Start();
		Func<Transform> slot = () => GUI.Windows["Bank"].transform.Find("Content1/Slot1");
		GUI.ShowBankWithGold();
		Assert.Equal("200", slot().Find("TextProduct/TextCount").GetComponent<Text>().text);
		GUI.ShowBankWithCrystals();
		Assert.Equal("10", slot().Find("TextProduct/TextCount").GetComponent<Text>().text);
		var crystals = GS.getItemCount(3);
		slot().GetComponent<Button>().onClick.Invoke();
		Assert.False(GameRun.Logged("receipt"));
		Assert.Equal(crystals, GS.getItemCount(3));

		// Paid, the purchase meets the game's receipt check, which has no store key and refuses it.
		StandInStore.Paid = true;
		try { slot().GetComponent<Button>().onClick.Invoke(); }
		finally { StandInStore.Paid = false; }
		Assert.True(GameRun.Logged("Invalid receipt, not unlocking content"));
		Assert.Equal(crystals, GS.getItemCount(3));
	}

	[Fact]
	public void AnOfferWithinItsRestrictionsShowsTheBadgeWithItsCountdown()
	{
		GameRun.Start();
		GUI.CheckActions();
		Assert.Empty(GS.actionsHolder.list);
		Assert.False(GUI.normalMode.transform.Find("Actions/Cascade").gameObject.activeSelf);

		Give(1, 60);
		GUI.CheckActions();
		Assert.Equal(13, GS.actionsHolder.list.Single().action_id);
		var badge = GUI.normalMode.transform.Find("Actions/Cascade");
		Assert.True(badge.gameObject.activeSelf);
		Assert.Contains(badge.Find("Image/Text").GetComponent<Text>().text, new[] { "24:00:00", "23:59:59" });
		Assert.Equal("50%", badge.Find("TextProfitCount").GetComponent<Text>().text);
	}

	[Fact]
	public void TheAdChestFliesAndTheWatchedVideosRewardIsTakenUpToTheDailyCount()
	{
		GameRun.Start();
		Give(1, 1320);
		AdsChest.CheckConditions();
		var chest = GUI.AdsChest.GetComponent<AdsChest>();
		var ads = GUI.Windows["VideoAD"].GetComponent<AdsWindow>();
		var daily = GameConfiguration.adsConditions.list[0].daily_count;
		for (int video = 1; video <= daily; video++)
		{
			Assert.True(chest.IsFlying);
			TapChest(chest.gameObject);
			Assert.True(GUI.IsWindowVisible("VideoAD") && Shown("VideoAD", "StatePlay"));
			var before = GameConfiguration.adsRewards.list.Select(r => GS.getItemCount(r.item_id)).ToList();
			ads.Play();
			Assert.True(Shown("VideoAD", "StatePrize"));
			ads.TakeReward();
			var shown = ads.transform.Find("StatePrize/FlyingIcon/Text").GetComponent<Text>().text;
			Assert.Contains(GameConfiguration.adsRewards.list.Where((r, i) => GS.getItemCount(r.item_id) == before[i] + r.item_count), r => shown == "+" + r.item_count);
			Assert.Equal(video == daily, Shown("VideoAD", "StateNoVideos"));
			ads.closeWindow(true);
		}
		Assert.False(chest.IsFlying);
	}

	[Fact]
	public void TheFlyingChestGivesItsRewardAndNoNewChestComesOnTheSameDay()
	{
		var folder = TutorialDone(420);
		var chest = GS.heroChests.list.Single();
		Close("DailyBonusWindow");
		var count = GS.getItemCount(chest.item_id);
		Assert.True(GUI.FlyingChest.activeSelf);
		TapChest(GUI.FlyingChest);
		Assert.Equal(chest.item_count.ToString(), GUI.Windows["BubbleChest"].transform.Find("Reward/Text").GetComponent<Text>().text);
		GUI.Windows["BubbleChest"].transform.Find("GreenButton").GetComponent<Button>().onClick.Invoke();
		Assert.Equal(count + chest.item_count, GS.getItemCount(chest.item_id));
		Restart(folder);
		Assert.True(GS.heroChests.list.Single().is_taken);
	}

	[Fact]
	public void AtLevelTwelveTheAdChestAndTheDailyChestFlyApartAndEachTapOpensItsOwnWindow()
	{
		TutorialDone(1320);
		Close("DailyBonusWindow");
		Assert.True(GUI.AdsChest.GetComponent<AdsChest>().IsFlying && GUI.FlyingChest.activeSelf);
		TapChest(GUI.AdsChest);
		Assert.True(GUI.IsWindowVisible("VideoAD"));
		Assert.False(GUI.Windows["BubbleChest"].activeSelf);
		GUI.Windows["VideoAD"].GetComponent<Window>().closeWindow(true);
		TapChest(GUI.FlyingChest);
		Assert.True(GUI.IsWindowVisible("BubbleChest"));
	}

	[Fact]
	public void BelowLevelSevenTheChestShowsItsTeaser()
	{
		TutorialDone(60);
		Close("DailyBonusWindow");
		TapChest(GUI.FlyingChest);
		Assert.True(Shown("TeaserWindow", "Chest"));
		Assert.False(GUI.Windows["BubbleChest"].activeSelf);
	}

	// A lottery built on the start farm at level 4, its level in the shop, and tapped.
	static LotteryWindow Lottery()
	{
		GameRun.Start();
		GameManager.instance.TutorialEngine.FinishAllTutorials();
		Give(1, 120);
		var lottery = GameManager.instance.location.placeNewBuilding(GameConfiguration.GetBuilding(56)).GetComponent<LotteryBuilding>();
		lottery.userBuilding.status = 1;
		lottery.ProcessTouch();
		return GUI.Windows["Lottery"].GetComponent<LotteryWindow>();
	}

	[Fact]
	public void TheLotteryGivesThePickedChestAndPlaysAgain()
	{
		var lottery = Lottery();
		Give(5, LotteryBuilding.SPIN_PRICE);
		lottery.OpenCurtains();
		Assert.True(GS.LotteryPayed);
		Assert.Equal(0, GS.getItemCount(5));
		var prize = GS.LotteryChests[0];
		var count = GS.getItemCount(prize.item_id);
		lottery.transform.Find("Back/Chests/LotteryChest4").GetComponent<Button>().onClick.Invoke();
		Assert.Equal(count + prize.item_count, GS.getItemCount(prize.item_id));
		lottery.TakeReward();
		Assert.True(Shown("Lottery", "Back/PlayAgainButton"));
		lottery.PlayAgain();
		Assert.True(Shown("Lottery", "Back/PlayButton"));
	}

	[Fact]
	public void WithoutTicketsTheLotteryOffersToBuyThem()
	{
		Lottery().OpenCurtains();
		Assert.True(GUI.Windows["BuyWindow"].activeSelf);
		Assert.False(GS.LotteryPayed);
	}

	// The mine of the start farm, tapped: the teaser below level 15, then at level 15 finalized and
	// tapped again, which opens the mine with its tools.
	static MineWindow Mine()
	{
		GameRun.Start();
		GameManager.instance.TutorialEngine.FinishAllTutorials();
		var mine = GameManager.instance.location.PlacedBuildings.Values.OfType<MineBuilding>().Single();
		GameRun.Tap(mine.transform);
		Assert.True(Shown("TeaserWindow", "Mine"));
		Close("TeaserWindow");
		Give(1, 2100);
		mine.userBuilding.status = 1;
		GameRun.Tap(mine.transform);
		return GUI.Windows["Mine"].GetComponent<MineWindow>();
	}

	// A finger drags the tool from the bar onto the mine, off the bar.
	static void Use(int tool)
	{
		GameRun.Frames(1);
		var pick = GUI.Panels[MainGUI.BOTTOM_ITEMS_PANEL].GetComponentsInChildren<Draggable>().Single(item => item.itemConfiguration == GameConfiguration.GetItem(tool));
		var mine = new PointerEventData { position = GameRun.Centre };
		pick.OnBeginDrag(mine);
		pick.OnDrag(mine);
		pick.OnEndDrag(mine);
	}

	[Fact]
	public void FromLevel15APickFillsACartWhoseRewardIsTaken()
	{
		var mine = Mine();
		Give(ItemConfiguration.ITEM_MINE_PICK, 1);
		Use(ItemConfiguration.ITEM_MINE_PICK);
		var reward = GS.mineRewardHolder.list.Single().item_id;
		mine.PickCart(0);
		Assert.Equal(1, GS.getItemCount(reward));
		Assert.Empty(GS.mineRewardHolder.list);
	}

	// Dynamite that also finds two lots of crystals fills one cart; the mine is left and opened again, and the
	// carts are picked in turn: the one cart gives all three rewards.
	[Fact]
	public void CrystalsFoundInTheMineGetNoCartOfTheirOwnWhenTheMineIsOpenedAgain()
	{
		var mine = Mine();
		for (int i = 0; i < 2; i++)
			GameConfiguration.mineRewardConfiguration.list.Add(new MineRewardConfiguration { cost_item_id = ItemConfiguration.ITEM_MINE_DYNAMITE, item_id = 3, f = 1 });
		Give(ItemConfiguration.ITEM_MINE_DYNAMITE, 1);
		Use(ItemConfiguration.ITEM_MINE_DYNAMITE);
		Assert.Equal(new[] { 463, 3, 3 }, GS.mineRewardHolder.list.Select(r => r.item_id));
		Close("Mine");
		GameRun.Tap(GameManager.instance.location.PlacedBuildings.Values.OfType<MineBuilding>().Single().transform);
		Assert.Equal(new[] { true, false, false }, new[] { "Cart1", "Cart2", "Cart3" }.Select(cart => Shown("Mine", cart)));

		var crystals = GS.getItemCount(3);
		var found = GS.getItemCount(463);
		for (int cart = 0; cart < 3; cart++)
			mine.PickCart(cart);
		Assert.Equal(crystals + 2, GS.getItemCount(3));
		Assert.Equal(found + 1, GS.getItemCount(463));
		Assert.Empty(GS.mineRewardHolder.list);
	}

	[Fact]
	public void WithoutAToolTheMineOffersToBuyIt()
	{
		Mine();
		Use(ItemConfiguration.ITEM_MINE_PICK);
		Assert.True(GUI.Windows["BuyWindow"].activeSelf);
		Assert.Empty(GS.mineRewardHolder.list);
	}

	// Takes the open daily bonus; answers the coins it gave.
	static int TakeDailyBonus()
	{
		var coins = GS.getItemCount(2);
		GUI.Windows["DailyBonusWindow"].GetComponent<DailyBonusWindow>().TakeDailyBonus();
		return GS.getItemCount(2) - coins;
	}

	[Fact]
	public void TheDailyBonusOpensOnceAtTheDaysFirstStartAndTheNextDayGivesTheNextReward()
	{
		var folder = TutorialDone();
		Assert.True(GUI.Windows["DailyBonusWindow"].activeSelf);
		Assert.Equal(GameConfiguration.GetDailyReward(1).item_count, TakeDailyBonus());
		Restart(folder);
		Assert.False(GUI.Windows["DailyBonusWindow"].activeSelf);

		GS.NextDailyBonusAt = Helpers.GetCurrentTime() - 60;
		Restart(folder);
		Assert.True(GUI.Windows["DailyBonusWindow"].activeSelf);
		Assert.Equal(GameConfiguration.GetDailyReward(2).item_count, TakeDailyBonus());
	}
}
