/*
 * Checks the tutorial path, the hints, the reminders scheduled on pause, the analytics reports and
 * the hidden service buttons, by driving the game through GameRun and direct calls. Tutor reports
 * what the current tutorial step allows: ClickableBuilding and ClickableGuiElement. The tests act
 * on exactly that and then assert on it. ToTheBeds brings a new game to the first planting step.
 * Farmer builds a save past the tutorial over three starts in one folder and returns that folder
 * for further starts.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

public class GuidanceTests
{
	static MainGUI Gui { get { return GameManager.instance.GUI; } }
	static Engine Tutor { get { return GameManager.instance.TutorialEngine; } }
	/// <summary>
	/// Maps the state's buildings of a type to their placed scene objects, in the state's order.
	/// </summary>
	static Building[] Placed(int type) { return GameState.Instance.GetBuildingsByType(type).Select(b => GameManager.instance.location.PlacedBuildings[b]).ToArray(); }
	static void Tap(GameObject button) { button.GetComponent<Button>().onClick.Invoke(); }

	// Taps through the open dialog, phrase by phrase.
	static void Talk()
	{
		// Taps the dialog at most nine times and stops once it closes, so a dialog that stays open
		// cannot loop forever.
		for (int i = 0; i < 9 && Gui.DialogPanel.activeSelf; i++)
			Tap(Gui.DialogPanel);
	}

	static void CloseWindow()
	{
		// Steps ten frames before and after closing, so the window has settled at each side of the
		// close.
		GameRun.Frames(10);
		Gui.CloseCurrentWindow();
		GameRun.Frames(10);
	}

	// Drags a bottom-bar item over the given beds or animals, as a finger would.
	static void Drag(string item, params Component[] over)
	{
		GameRun.Frames(1);
		var draggable = Gui.Panels["BottomItemsPanel"].transform.Find("ScrollView/Viewport/Content/" + item).GetComponent<Draggable>();
		// One pointer event is carried through the whole drag. It moves to the screen position of
		// each target in turn and ends at the last one.
		var finger = new PointerEventData();
		draggable.OnBeginDrag(finger);
		foreach (var target in over) {
			finger.position = Camera.main.WorldToScreenPoint(target.transform.position);
			draggable.OnDrag(finger);
		}
		draggable.OnEndDrag(finger);
		GameRun.Frames(1);
	}

	// A new game up to where Tutorial_01 points at the empty beds.
	static void ToTheBeds(string folder = null)
	{
		GameRun.Start(folder);
		Assert.True(Gui.Comix0.activeSelf);
		// Comix0 shows on a new game. Tapping it, touching the first bed and reading the dialog
		// bring Tutorial_01 to its bed step.
		Tap(Gui.Comix0);
		Placed(1)[0].ProcessTouch();
		Talk();
		CloseWindow();
	}

	// A farmer past the tutorial who took today's daily bonus; whileNew runs at the first start, while the tutorial runs.
	static string Farmer(Action whileNew = null)
	{
		var folder = GameRun.NewFolder();
		GameRun.Start(folder);
		if (whileNew != null)
			whileNew();
		// Twenty cheat taps show the service buttons; the last two tests find that nineteen do
		// not.
		for (int i = 0; i < 20; i++)
			Gui.CheatClick();
		Gui.transform.Find("ServiceButtons").GetComponent<ResetScript>().skipTutorial();
		// The pause saves the skipped tutorial. The second start shows a window that is closed,
		// and after a second save the third start is the one the caller gets.
		PlayerLoop.Broadcast("OnApplicationPause");
		GameRun.Start(folder);
		CloseWindow();
		PlayerLoop.Broadcast("OnApplicationPause");
		GameRun.Start(folder);
		return folder;
	}

	[Fact]
	public void ANewPlayerIsLedThroughTutorials00To11AndTheyAreNotShownAgain()
	{
		var folder = GameRun.NewFolder();
		ToTheBeds(folder);
		// The first step points at a bed and then at the pl_1 item in the bar. Dragging it over
		// every bed plants them all.
		Assert.IsType<BedBuilding>(Tutor.ClickableBuilding);
		Tutor.ClickableBuilding.ProcessTouch();
		Assert.Equal("BottomItemsPanel/ScrollView/Viewport/Content/pl_1", Tutor.ClickableGuiElement);
		Drag("pl_1", Placed(1));
		Talk();
		Tap(Gui.Comix1);
		Placed(1)[0].ProcessTouch();
		Talk();

		var house = (AnimalBuilding)Tutor.ClickableBuilding;
		// Three rounds of touching the house and dragging a_fc_6 onto it.
		for (int i = 0; i < 3; i++) {
			house.ProcessTouch();
			Drag("a_fc_6", house);
		}
		Talk();
		CloseWindow();
		house.ProcessTouch();
		Drag("cow-food", house.animals.ToArray());
		// Each animal's timer is sped up through the panel the tutorial points at.
		foreach (var cow in house.animals) {
			cow.OnClick();
			Assert.Equal("SpeedUpPanel/GreenButton", Tutor.ClickableGuiElement);
			Gui.Panels["SpeedUpPanel"].GetComponent<SpeedUpPanel>().SpeedUp();
		}
		house.ProcessTouch();
		Drag("a_fc_6_c_i", house.animals.ToArray());
		Talk();
		Tap(Gui.Comix2);
		Placed(1)[0].ProcessTouch();
		Talk();

		Assert.IsType<OrdersBuilding>(Tutor.ClickableBuilding);
		Tutor.ClickableBuilding.ProcessTouch();
		Assert.Equal("Orders/ButtonActive", Tutor.ClickableGuiElement);
		Gui.Windows["Orders"].GetComponent<OrdersWindow>().SendCurrentOrder();
		CloseWindow();
		Talk();
		GameRun.Until(() => Tutor.ClickableBuilding == GameManager.instance.Truck);
		GameManager.instance.Truck.ProcessTouch();
		GameRun.Until(() => Gui.IsWindowVisible("LevelUpWindow"));
		// Setting each seed's finish time to now makes the crops ripe for the harvest step.
		foreach (var seed in GameState.Instance.seedsHolder.list)
			seed.finishTime = Helpers.GetCurrentTime();
		CloseWindow();
		Talk();
		CloseWindow();
		Tutor.ClickableBuilding.ProcessTouch();
		Drag("pl_c_i", Placed(1));
		Talk();

		// Tutorial_00 to Tutorial_11. The first twelve completed entries match them in order, both
		// before and after a restart.
		var done = Enumerable.Range(0, 12).Select(i => "Tutorial_" + i.ToString("00")).ToList();
		Assert.Equal(done, GameState.Instance.CompletedTutorials.Take(12));
		PlayerLoop.Broadcast("OnApplicationPause");
		GameRun.Start(folder);
		Assert.Equal(done, GameState.Instance.CompletedTutorials.Take(12));
		// After the restart no comic, dialog or window opens again.
		Assert.False(Gui.Comix0.activeSelf || Gui.DialogPanel.activeSelf || Gui.AnyWindowIsVisible());
		Assert.Equal(400, Tutor.ClickableBuilding.userBuilding.configuration.sub_type);
	}

	// A finger pressed on an item of the bar, and lifted: the event system's module handles each in its frame.
	static bool PressShowsHint(string item)
	{
		var bar = Gui.Panels["BottomItemsPanel"].transform;
		// pointerTarget makes the event system's module press the named item. The touch's default
		// phase is Began.
		EventSystem.current.pointerTarget = bar.gameObject.GetComponentsInChildren<Draggable>().Single(d => d.name == item).gameObject;
		var touch = new Touch { position = Camera.main.WorldToScreenPoint(EventSystem.current.pointerTarget.transform.position) };
		Input.SetTouches(touch);
		GameRun.Frames(1);
		// The recipe panel is read after the press frame, before the finger is lifted.
		var shown = bar.Find("RecipePanel").gameObject.activeSelf;
		touch.phase = TouchPhase.Ended;
		Input.SetTouches(touch);
		GameRun.Frames(1);
		// Clearing the target keeps later frames from pressing it again.
		EventSystem.current.pointerTarget = null;
		return shown;
	}

	// While a step of the tutorial blocks input, the game's input module drops a press on what the step does not allow.
	[Fact]
	public void ATutorialStepLetsThroughOnlyThePressItAllows()
	{
		ToTheBeds();
		Tutor.ClickableBuilding.ProcessTouch();
		Assert.Equal("BottomItemsPanel/ScrollView/Viewport/Content/pl_1", Tutor.ClickableGuiElement);
		GameRun.Frames(1);
		// pl_2 is pressed first, so the panel cannot already be open from pl_1.
		Assert.False(PressShowsHint("pl_2"));
		Assert.True(PressShowsHint("pl_1"));
	}

	[Fact]
	public void WhileTheTutorialWantsAllBedsPlantedItKeepsPointingAtAnEmptyOne()
	{
		ToTheBeds();
		Tutor.ClickableBuilding.ProcessTouch();
		// Only the first bed is planted. Tutorial_01 stays open, and the step moves to a bed that
		// has no seed.
		Drag("pl_1", Placed(1)[0]);
		Assert.DoesNotContain("Tutorial_01", GameState.Instance.CompletedTutorials);
		Assert.False(((BedBuilding)Tutor.ClickableBuilding).HasSeed);
	}

	[Fact]
	public void AHintIsShownOnlyPastTheTutorialAndClosingItRaisesAdviceClosed()
	{
		Farmer(() => {
			GameRun.Frames(5);
			// While the tutorial runs, no hint has shown five frames into the start.
			Assert.False(Gui.Panels["AdvicePanel"].activeSelf);
		});
		var closed = 0;
		EventManager.StartListening("EventManager.AdviceClosed", () => closed++);
		var advice = Gui.Panels["AdvicePanel"].GetComponent<AdvicePanel>();
		Assert.True(advice.gameObject.activeSelf);
		Assert.Equal("Everything is ready to collect!", advice.text.text);
		Assert.False(advice.Building.userBuilding.Finalized);

		Gui.HideAllPanels();
		// HideAllPanels closes the hint, and the AdviceClosed event is raised once.
		Assert.Equal(1, closed);
	}

	// A farm where nothing asks for a hint (the bakery built, every bed growing) starts again: the first look for a
	// hint finds none, and the game runs on.
	[Fact]
	public async System.Threading.Tasks.Task WithNothingToHintAtAStartTheGameRunsOnWithoutAHint()
	{
		var folder = Farmer();
		// Building 20's finalize window is acted on once it has finished opening.
		GameManager.instance.location.PlacedBuildings.Values.First(b => b.userBuilding.building_id == 20).ProcessTouch();
		GameRun.Until(() => Gui.IsWindowVisible("FinalizeWindow") && !Gui.Windows["FinalizeWindow"].GetComponent<Window>().IsOpening);
		Gui.Windows["FinalizeWindow"].GetComponent<FinalizeWindow>().DoAction();
		GameRun.Frames(10);
		Placed(1)[0].ProcessTouch();
		Drag("pl_1", Placed(1));
		Assert.All(Placed(1), bed => Assert.True(((BedBuilding)bed).HasSeed));
		PlayerLoop.Broadcast("OnApplicationPause");

		// The start runs on another task with a 20-second limit, so a start that never ends fails
		// the test instead of hanging the run.
		var start = System.Threading.Tasks.Task.Run(() => { GameRun.Start(folder); GameRun.Frames(30); });
		Assert.True(await System.Threading.Tasks.Task.WhenAny(start, System.Threading.Tasks.Task.Delay(20000)) == start, "the game froze");
		Assert.False(Gui.Panels["AdvicePanel"].activeSelf);
	}

	// The phone's clock shows about ten in the morning, when reminders may fall.
	static void Morning(Action run)
	{
		// The offset brings local time to ten. For example, at 23 UTC the offset is -13, which
		// wraps to 11 and gives Etc/GMT-11, and at 3 UTC it is 7. Etc/GMT names carry the opposite
		// sign, so Etc/GMT-11 is eleven hours ahead of UTC.
		var offset = 10 - DateTime.UtcNow.Hour;
		if (offset < -12)
			offset += 24;
		Environment.SetEnvironmentVariable("TZ", "Etc/GMT" + (offset > 0 ? "-" : "+") + Math.Abs(offset));
		// Clearing the cache makes TimeZoneInfo.Local read the new TZ. The finally block restores
		// the zone even when the run fails.
		TimeZoneInfo.ClearCachedData();
		try { run(); }
		finally {
			Environment.SetEnvironmentVariable("TZ", null);
			TimeZoneInfo.ClearCachedData();
		}
	}

	// The reminders of the last pause.
	static List<string> Reminders()
	{
		// Only lines after the last "cancelled all" are kept. When there is none, the index is -1,
		// Skip(-1) skips nothing, and the whole log is searched.
		var cancelled = GameRun.Log.FindLastIndex(l => l.Contains("[Notifications] cancelled all"));
		return GameRun.Log.Skip(cancelled).Where(l => l.Contains("[Notifications] scheduled")).ToList();
	}

	[Fact]
	public void OnPauseTheRemindersAreScheduledAnewFromTheTimersOfTenMinutesOrMoreAndTheReturnDays()
	{
		List<string> soon = null, later = null;
		Morning(() => {
			GameRun.Start();
			var site = GameState.Instance.GetBuildingsBySubType(400)[0];
			// A 300-second timer is under ten minutes, so it gets no building reminder, while the
			// 7200-second one below does.
			site.finish_time = Helpers.GetCurrentTime() + 300;
			PlayerLoop.Broadcast("OnApplicationPause");
			soon = Reminders();
			site.finish_time = Helpers.GetCurrentTime() + 7200;
			PlayerLoop.Broadcast("OnApplicationPause");
			later = Reminders();
		});
		Assert.DoesNotContain(soon, l => l.Contains("Your building is finished!"));
		Assert.Contains(soon, l => l.Contains("Your crops miss you"));
		Assert.Contains("Farm - Your building is finished!", later[0]);
		// With the building's timer there are six reminders: the building first and the crops
		// second.
		Assert.Equal(6, later.Count);
		Assert.Contains("Your crops miss you", later[1]);
	}

	[Fact]
	public void ARunReportsItemsWindowsClicksOrdersAndPurchasesToAnalytics()
	{
		Farmer();
		var bed = Placed(1)[0];
		bed.ProcessTouch();
		Drag("pl_1", bed);
		// The first placed building of sub type 200 is the animal house fed below.
		var house = (AnimalBuilding)GameState.Instance.GetBuildingsBySubType(200).Select(b => GameManager.instance.location.PlacedBuildings[b]).First();
		house.ProcessTouch();
		Drag("a_fc_6", house);
		Gui.HideAllPanels();
		GameManager.instance.Truck.OnClick();
		Gui.Windows["Orders"].GetComponent<OrdersWindow>().CancelCurrentOrder();
		// Each report is checked on its own and named in the failure message.
		foreach (var report in new[] { "[GameAnalytics] design: BuildingClick:1", "[AppMetrica] event: LostItem (item_id=100, item_count=1, source=Bed", "[AppMetrica] event: LostItem (item_id=2, item_count=10, source=Animal", "[GameAnalytics] design: WindowOpen:Orders", "[AppMetrica] event: OrderCanceled" })
			Assert.True(GameRun.Logged(report), report);
	}

	[Fact]
	public void ATapThatTheTutorialRefusesIsNotReported()
	{
		ToTheBeds();
		var house = GameState.Instance.GetBuildingsBySubType(200)[0];
		// A touch the tutorial refuses opens no bar and logs no BuildingClick for that building.
		GameManager.instance.location.PlacedBuildings[house].ProcessTouch();
		Assert.False(Gui.IsPanelVisible("BottomItemsPanel"));
		Assert.False(GameRun.Logged("BuildingClick:" + house.building_id));
	}

	[Fact]
	public void TwentyTapsShowTheServiceButtonsWhoseActionsWork()
	{
		var folder = GameRun.NewFolder();
		GameRun.Start(folder);
		for (int i = 0; i < 20; i++)
			Gui.CheatClick();
		var service = Gui.transform.Find("ServiceButtons");
		Assert.True(service.gameObject.activeSelf);
		var reset = service.GetComponent<ResetScript>();

		var coins = GameState.Instance.getItemCount(2);
		reset.SpeedUpTyphoon();
		reset.PlusCoins();
		Assert.Equal(coins + 5000, GameState.Instance.getItemCount(2));
		Assert.True(Gui.SuperHeroIndicator.gameObject.activeSelf);

		// Waits for the save to reach the server, so the reset has a device entry to remove.
		GameRun.Until(() => GameRun.Logged("_SAVE_ Uploaded: ok"));
		reset.resetGame();
		// The reset quits the player loop. One more frame lets the quit finish before the files
		// are checked.
		GameRun.Until(() => PlayerLoop.Quit);
		GameRun.Frames(1);
		Assert.True(GameRun.Logged("Reset app"));
		Assert.False(File.Exists(Path.Combine(folder, "gameState.save")));
		// The reset deletes the local save and removes this device from the server's file.
		Assert.DoesNotContain("device-1", File.ReadAllText(Path.Combine(folder, "server.json")));
	}

	[Fact]
	public void NineteenTapsLeaveTheServiceButtonsHidden()
	{
		GameRun.Start();
		for (int i = 0; i < 19; i++)
			Gui.CheatClick();
		Assert.False(Gui.transform.Find("ServiceButtons").gameObject.activeSelf);
	}
}
