/*
 * Drives the running game through progression: experience and level-ups, hero quests and the hero
 * share window, reputation letters and diary presents, the super hero order, locked-feature
 * teasers and the rate-me prompt. Each test first builds a save with Farm, which changes state and
 * then saves and restarts, so the test sees what was loaded back. It then acts through window
 * components and buttons, waiting with GameRun.Until or a count of frames wherever animations or
 * delayed checks come first. The static properties resolve on every access, so after a restart
 * they reach the objects that are current.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class ProgressTests
{
	static MainGUI GUI { get { return GameManager.instance.GUI; } }
	static GameState State { get { return GameState.Instance; } }
	/// <summary>
	/// Plus1Level on this component, found under the GUI by child name, is how tests gain a level.
	/// </summary>
	static ResetScript Services { get { return GUI.transform.Find("ServiceButtons").GetComponent<ResetScript>(); } }

	// A farm from data/ at a level, past the tutorials and today's bonus, started again from its save.
	static string Farm(int level, Action<GameState> setup = null)
	{
		var folder = GameRun.NewFolder();
		GameRun.Start(folder);
		GameManager.instance.TutorialEngine.FinishAllTutorials();
		// 86400 seconds is one day, so the next daily bonus falls a day after now.
		State.NextDailyBonusAt = Helpers.GetCurrentTime() + 86400;
		// Item 1 counts experience; setting it to the threshold from the level table puts the
		// player at exactly that level.
		State.itemsHolder.dict[1].item_count = GameConfiguration.levels.dict[level].exp;
		if (setup != null) setup(State);
		// The setup runs before this save, so its changes are written out and come back with the
		// restart on the next line.
		PlayerLoop.Broadcast("OnApplicationPause");
		GameRun.Start(folder);
		return folder;
	}

	/// <summary>
	/// True as soon as the window object is active, even while it is still opening; Opened waits
	/// for more.
	/// </summary>
	static bool Shown(string window) { return GUI.Windows[window].activeSelf; }

	// A window once it has opened, so that its buttons act.
	static T Opened<T>(string window) where T : Window
	{
		// Buttons are pressed only after IsOpening is false; pressing earlier would act on a
		// window still animating in.
		GameRun.Until(() => Shown(window) && !GUI.Windows[window].GetComponent<Window>().IsOpening);
		return GUI.Windows[window].GetComponent<T>();
	}

	static void Tap(int buildingId)
	{
		// The first user building with the id is mapped to its scene object through
		// PlacedBuildings; First throws if no building has that id.
		GameRun.Tap(GameManager.instance.location.PlacedBuildings[State.buildingsHolder.list.First(b => b.building_id == buildingId)].transform);
	}

	static void TalkThrough()
	{
		// Each click moves the dialog on; the loop stops once the panel hides, and the frames
		// after it let what follows start.
		while (GUI.DialogPanel.activeSelf)
			GUI.DialogPanel.GetComponent<Button>().onClick.Invoke();
		GameRun.Frames(30);
	}

	[Fact]
	public void ExpShortOfTheNextLevelOnlyFillsTheBarAndUpToItOpensLevelUpAndGrantsItsRewards()
	{
		Farm(1);
		// AddItems credits the state, and AnimateIcons only plays the flying icons; the bar is
		// read after 90 frames so their animation has ended.
		var exp = new List<ItemWithCount> { new ItemWithCount { item_id = 1, item_count = 10 } };
		State.AddItems(exp, "Order", 0);
		FlyingIcon.AnimateIcons(exp, GUI.normalMode.transform);
		GameRun.Frames(90);
		Assert.Equal(50, GUI.normalMode.transform.Find("ExpProgress").GetComponent<ProgressBar.ProgressBarBehaviour>().Value);
		Assert.False(Shown("LevelUpWindow"));

		var coins = State.getItemCount(2);
		// The coins are read before the level-up so the check below can expect exactly 20 more.
		Services.Plus1Level();
		GameRun.Until(() => Shown("LevelUpWindow"));
		Assert.Equal("2", GameObject.Find("Level").GetComponent<Text>().text);
		Assert.Equal(coins + 20, State.getItemCount(2));
	}

	[Fact]
	public void HeroQuestsOpenHeroShareAndAFinishedFactoryEarnsACrystal()
	{
		Farm(3);
		Services.Plus1Level();
		GameRun.Until(() => Shown("LevelUpWindow"));
		GUI.ShowHeroQuest();
		// At level 4 the single shown hero quest points at building 25.
		Assert.Equal(25, State.heroQuests.list.Single(q => q.is_shown == 1).building_id);
		Opened<HeroWindow>("HeroShare").Click();
		GUI.Windows["LevelUpWindow"].GetComponent<Window>().closeWindow();
		// The shop opens after these steps and is closed so that the tap on building 20 reaches
		// the map.
		Opened<ShopWindow>("ShopWindow").closeWindow();
		GameRun.Frames(10);

		var crystals = State.getItemCount(3);
		Tap(20);
		Opened<FinalizeWindow>("FinalizeWindow").DoAction();
		Opened<HeroWindow>("HeroShare").Click();
		// Finalizing building 20 completes the quest, and the hero share click adds one crystal
		// (item 3).
		Assert.Equal(crystals + 1, State.getItemCount(3));
	}

	[Fact]
	public void BelowLevelThreeAFinishedFactoryBringsNoHeroQuest()
	{
		Farm(2);
		Tap(20);
		Opened<FinalizeWindow>("FinalizeWindow").DoAction();
		GameRun.Frames(10);
		Assert.True(State.buildingsHolder.list.First(b => b.building_id == 20).Finalized);
		Assert.False(Shown("HeroShare"));
	}

	[Fact]
	public void ReputationOverAHundredBringsALetterThatTheDiaryGives()
	{
		// Reputation (item 10) starts at 95, so an order that rewards it can push it over a
		// hundred.
		Farm(1, state => state.itemsHolder.dict[10].item_count = 95);
		var order = State.ordersHolder.list.First(o => o.result.Any(r => r.item_id == 10));
		// The order's cost is added first so SendCurrentOrder has the goods to send.
		State.AddItems(order.cost, "Order", 0);
		// The order's id makes the Orders window open on that order; the callback does nothing.
		GUI.showWindow("Orders", order.id, () => { });
		Opened<OrdersWindow>("Orders").SendCurrentOrder();
		var letter = State.heroRewards.list.Single();
		Assert.Equal(1, letter.hero_reward_type);

		GUI.showWindow("Diary");
		var diary = Opened<DiaryWindow>("Diary");
		Assert.True(diary.transform.Find("Photo/Present").gameObject.activeSelf);
		diary.GetPresent();
		GameRun.Frames(120);
		Assert.Equal(1, letter.is_taken);
		// After 120 frames the letter text, found as the first line starting with "Dear", is
		// checked for the hero's name.
		Assert.Contains("Anna", diary.transform.Find("ScrollView/Viewport/Content").gameObject.GetComponentsInChildren<Text>().Select(t => t.text).FirstOrDefault(t => t.StartsWith("Dear")));
	}

	[Fact]
	public void ADiaryPresentIsTakenOneAtATime()
	{
		Farm(1, state =>
		{
			for (int i = 0; i < 2; i++)
				state.heroRewards.add(new UserHeroRewards { hero_id = 1, hero_reward_type = 1 });
		});
		GUI.showWindow("Diary");
		var diary = Opened<DiaryWindow>("Diary");
		// Both calls come without a frame passing in between, and still only one of the two
		// letters is marked taken.
		diary.GetPresent();
		diary.GetPresent();
		Assert.Equal(1, State.heroRewards.list.Count(r => r.is_taken == 1));
	}

	[Fact]
	public void OneTapOpensOnlyTheFirstPresent()
	{
		Farm(1, state =>
		{
			for (int i = 0; i < 2; i++)
				state.heroRewards.add(new UserHeroRewards { hero_id = 1, hero_reward_type = 2, item_id = 480, item_count = 1 });
			// Two item presents come before the letter, so one GetPresent grants only the first
			// axe.
			state.heroRewards.add(new UserHeroRewards { hero_id = 1, hero_reward_type = 1 });
		});
		var axes = State.getItemCount(480);
		GUI.showWindow("Diary");
		Opened<DiaryWindow>("Diary").GetPresent();
		Assert.Equal(axes + 1, State.getItemCount(480));
	}

	[Fact]
	public void Tutorial16StartsTheHeroTimerThenTheIndicatorOpensTheSuperOrder()
	{
		// Removing Tutorial_16 makes it run again after the restart; hero order 1 is recorded as
		// done.
		var folder = Farm(5, state => { state.CompletedTutorials.Remove("Tutorial_16"); state.completedHeroOrders.Add(1); });
		TalkThrough();
		Assert.Equal("Available at level 6", GUI.SuperHeroIndicator.transform.Find("Hero/HeroTimer").GetComponent<Text>().text);
		Services.Plus1Level();
		// Gaining level 6 starts the hero timer; the test waits until typhoonTimer reads 1.
		GameRun.Until(() => State.typhoonTimer == 1);

		PlayerLoop.Broadcast("OnApplicationPause");
		GameRun.Start(folder);
		// After the restart exactly one order has pattern 2, the super order; its cost is added
		// once the Orders window is open.
		var super = State.ordersHolder.list.Single(o => o.pattern == 2);
		GUI.SuperHeroIndicator.Click();
		var orders = Opened<OrdersWindow>("Orders");
		State.AddItems(super.cost, "Order", 0);
		orders.SendCurrentOrder();
		TalkThrough();
		Opened<HeroWindow>("HeroShare").Click();
		Opened<DiaryWindow>("Diary");
		// The order object read before sending now has finish -1.
		Assert.Equal(-1, super.finish);
	}

	[Fact]
	public void BeforeLevelSixTheHeroIndicatorOnlyShowsTheTeaser()
	{
		Farm(3, state => state.CompletedTutorials.Remove("Tutorial_16"));
		TalkThrough();
		GUI.SuperHeroIndicator.Click();
		Assert.True(Opened<TeaserWindow>("TeaserWindow").transform.Find("Typhoon").gameObject.activeSelf);
		Assert.False(Shown("Orders"));
	}

	[Fact]
	public void LockedFeaturesOpenTheirTeasers()
	{
		Farm(1);
		var teaser = GUI.Windows["TeaserWindow"];
		foreach (var locked in new Dictionary<int, string> { { 53, "Airport" }, { 55, "Scouts" }, { 54, "Mine" }, { 52, "DockStation" } })
		{
			Tap(locked.Key);
			Assert.True(Opened<TeaserWindow>("TeaserWindow").transform.Find(locked.Value).gameObject.activeSelf);
			// Each teaser is closed before the next tap, so Opened waits for the next teaser
			// rather than finding this one.
			teaser.GetComponent<Window>().closeWindow(true);
		}
		// The elevator's teaser comes only from level 6.
		State.itemsHolder.dict[1].item_count = GameConfiguration.levels.dict[5].exp;
		Tap(57);
		GameRun.Frames(10);
		Assert.False(Shown("TeaserDungeon"));
		State.itemsHolder.dict[1].item_count = GameConfiguration.levels.dict[6].exp;
		Tap(57);
		Assert.Equal("Available at level 8", Opened<TeaserDungeonWindow>("TeaserDungeon").transform.Find("RestrictionText").GetComponent<Text>().text);
	}

	// Gains a level, after which the game checks for the rate-me prompt.
	static void LevelUp()
	{
		Services.Plus1Level();
		Opened<Window>("LevelUpWindow").closeWindow();
		// 150 frames give the delayed rate-me check time to open its window.
		GameRun.Frames(150);
	}

	[Fact]
	public void AfterATakenChestRateMeShowsAgainADayAfterNotNowUntilNever()
	{
		// Two cancels are already recorded, so the next cancel is the third.
		Farm(7, state => state.RateMeCanceledTimes = 2);
		GUI.FlyingChest.GetComponent<FlyingChest>().ProcessTouch();
		Opened<Window>("BubbleChest").transform.Find("GreenButton").GetComponent<Button>().onClick.Invoke();
		LevelUp();
		var rateMe = Opened<RateMeWindow>("RateMe");
		// The same Text object is read again later, so it shows whatever the button says at that
		// moment.
		var no = rateMe.transform.Find("Bubble/GreenNo/Text").GetComponent<Text>();
		Assert.NotEqual("Never", no.text);
		rateMe.RateMeNever();
		LevelUp();
		Assert.False(Shown("RateMe"));

		// A day after "not now" it asks again, and after the third cancel "no" means never.
		State.RateMeLastTime -= 86400;
		LevelUp();
		rateMe = Opened<RateMeWindow>("RateMe");
		Assert.Equal("Never", no.text);
		rateMe.RateMeNever();
		LevelUp();
		Assert.False(Shown("RateMe"));
	}
}
