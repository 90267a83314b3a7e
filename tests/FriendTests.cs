/*
 * Runs two players, "a" and "b", against a server folder that is new for each test, to check
 * friend requests, help with boat boxes, visits, the Facebook link and settings that are kept
 * across restarts. Play boots one player in that player's own save folder and keeps the folder, so
 * a later Play of the same name reloads that player's save. Other sends a request to the server
 * under a device name without booting that device. Each test switches players by calling Play
 * again. A broadcast OnApplicationPause saves the current player before the switch.
 */
using System;
using System.Collections.Generic;
using Facebook.Unity;
using GameServerStandIn;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// Two players, "a" and "b", with a server of their own; the first to start gets server id 1.
public class FriendTests : IDisposable
{
	/// <summary>
	/// Maps a player name to that player's save folder. The folder is made on the first Play of the
	/// name and reused after that, so the same player comes back with the same save.
	/// </summary>
	readonly Dictionary<string, string> folders = new Dictionary<string, string>();

	/// <summary>
	/// Sets a new server folder per test instance, so server ids start from 1 again in every test.
	/// </summary>
	public FriendTests() { Environment.SetEnvironmentVariable("GAME_SERVER_DIR", GameRun.NewFolder()); }

	public void Dispose()
	{
		// Environment variables belong to the whole process, so both are cleared here and do not
		// reach whatever boots next.
		Environment.SetEnvironmentVariable("GAME_SERVER_DIR", null);
		Environment.SetEnvironmentVariable("GAME_FB_USER", null);
		FB.LogOut();
	}

	/// <summary>
	/// Play also passes the name as the device id. Because of that, Other("a", ...) and Play("a")
	/// act as the same device on the server.
	/// </summary>
	void Play(string who)
	{
		if (!folders.ContainsKey(who)) folders[who] = GameRun.NewFolder();
		GameRun.Start(folders[who], who);
		// Steps five frames past the ready log before the test goes on.
		GameRun.Frames(5);
	}

	// What the other player's phone sends meanwhile.
	static void Other(string device, string action) { GameServer.Handle(ServerActions.SERVER_NAME + "?device=" + device + "&action=" + action, null); }

	/// <summary>
	/// Looks a window up by name in the GUI's window table. The lookup works whether or not the
	/// window is shown.
	/// </summary>
	static GameObject Window(string name) { return GameManager.instance.GUI.Windows[name]; }

	static FriendsWindow Friends(int tab)
	{
		GameManager.instance.GUI.showWindow("FriendsWindow");
		var window = Window("FriendsWindow").GetComponent<FriendsWindow>();
		window.SelectTab(tab);
		// One frame lets the selected tab draw its cards before they are searched.
		GameRun.Frames(1);
		return window;
	}

	/// <summary>
	/// Finds the first active card on the tab whose name reads "User" plus the server id. Inactive
	/// cards are passed over. Returns null when no card matches, which one test asserts against.
	/// </summary>
	static Transform Card(int tab, int id)
	{
		foreach (Transform card in Friends(tab).transform.Find("Panel/ScrollView/Viewport/Content"))
			if (card.gameObject.activeSelf && card.Find("TextName").GetComponent<Text>().text == "User" + id)
				return card;
		return null;
	}

	static void Tap(Transform card, string button = "GreenButtonBig")
	{
		// Invokes the button's click handler directly rather than simulating a finger, then steps
		// three frames for the server round trip.
		card.Find(button).GetComponent<Button>().onClick.Invoke();
		GameRun.Frames(3);
	}

	// Taps the dock, then the first box of the first boat.
	static DocksWindow TapBox()
	{
		// Touches the first placed building of type 9, which opens DockWindow.
		GameManager.instance.location.PlacedBuildings[GameState.Instance.GetBuildingsByType(9)[0]].ProcessTouch();
		var boat = GameState.Instance.boatsHolder.list[0];
		var docks = Window("DockWindow").GetComponent<DocksWindow>();
		// The path is built from the boat: index 0 gives Ship1, and a boat with three cost lines
		// uses the BoxesX3 group. ShipBox1 selects its first box.
		docks.transform.Find("Mask/Ship" + (boat.index + 1) + "/ShipBack/Mask/BoxesGroup/Boxes/BoxesX" + boat.cost.Count + "/ShipBox1").GetComponent<Button>().onClick.Invoke();
		return docks;
	}

	// Level 5 opens the docks; the first box asks friends for help.
	static void AskForHelp()
	{
		// Adds 200 of item 1 so the player is past the level that opens the docks, then asks for
		// help with the selected box.
		GameState.Instance.AddItems(new List<UserItem> { new UserItem(1, 200) }, "test");
		TapBox().RequestHelp();
		GameRun.Frames(3);
	}

	// b asks for help with a box, a asks b to be friends and b accepts; then a plays.
	void BecomeFriends()
	{
		// b starts first and so gets server id 1; a gets id 2. On tab 2, a taps User1 to ask and b
		// taps User2 to accept. The method ends with a running.
		Play("b");
		AskForHelp();
		// The pause saves b before a boots in the same process.
		PlayerLoop.Broadcast("OnApplicationPause");
		Play("a");
		Tap(Card(2, 1));
		Play("b");
		Tap(Card(2, 2));
		Play("a");
	}

	// Runs what reloads the scene, then the frames until the new scene is ready.
	static void Reload(Action action)
	{
		// The GUI from before the action is kept so that its ready flag cannot end the wait. The
		// wait ends only on a new GUI that is ready, and Until throws after 600 frames.
		var gui = GameManager.instance.GUI;
		action();
		GameRun.Until(() => GameManager.instance.GUI != gui && GameManager.instance.GUI.IsReady);
	}

	static void Visit(int id)
	{
		Reload(() => {
			// The visit window has to show before the reload begins, so this check runs inside the
			// action.
			Card(1, id).Find("GreenButtonBig").GetComponent<Button>().onClick.Invoke();
			Assert.True(Window("FriendVisitWindow").activeSelf);
		});
		Assert.True(GameManager.instance.atFriendsFarm);
	}

	static SettingsWindow Settings()
	{
		GameManager.instance.GUI.showWindow("SettingsWindow");
		return Window("SettingsWindow").GetComponent<SettingsWindow>();
	}

	[Fact]
	public void HelpsRefreshEveryFiveMinutesAndFriendsEveryTen()
	{
		// a starts first (id 1) and b second (id 2). The requests sent through Other then act as
		// a, with b's game running.
		Play("a");
		Play("b");
		AskForHelp();
		Other("a", "add_friend&friend_id=2");
		Other("a", "help_user&friend_id=2&object_type=boat&object_sub_id=0&object_id=" + GameState.Instance.boatsHolder.list[0].id);
		// Moving the last refresh time back by a full interval makes the next frames due for a
		// help refresh without waiting five minutes. The friends timer is untouched, so only a's
		// help arrives at this point.
		GameManager.instance.lastHelpRequestsTime -= GameManager.HELP_REQUESTS_UPDATE_TIME;
		GameRun.Frames(3);
		Assert.Single(GameManager.instance.helpsToMe);
		Assert.Empty(GameManager.instance.inRequests);
		// The indicator counts the help alone: "1".
		Assert.Equal("1", GameManager.instance.GUI.FriendsIndicator.contentNumber.GetComponent<Text>().text);

		// Once the friends list refreshes, a's friend request is added and the indicator counts
		// both, "2".
		GameManager.instance.lastFriendsTime -= GameManager.FRIENDS_UPDATE_TIME;
		GameRun.Frames(3);
		Assert.Single(GameManager.instance.inRequests);
		Assert.Equal("2", GameManager.instance.GUI.FriendsIndicator.contentNumber.GetComponent<Text>().text);
	}

	[Fact]
	public void TheFriendsWindowAsksAcceptsAndRemovesFriends()
	{
		Play("b");
		Play("a");
		Tap(Card(2, 1));
		Play("b");
		Tap(Card(2, 2));
		Play("a");
		// After b accepts, a's first friend is b, with id 1.
		Assert.Equal(1, GameManager.instance.userFriends[0]["id"].i);
		// ButtonCancel on a card of the friends tab removes the friend.
		Tap(Card(1, 1), "ButtonCancel");
		Play("b");
		Assert.Empty(GameManager.instance.userFriends);
		Assert.Empty(GameManager.instance.inRequests);
		// After the removal b has no friend and no request, and a can be found on tab 2 again.
		Assert.NotNull(Card(2, 2));
	}

	[Fact]
	public void APlayerAlreadyAskedCannotBeAskedAgain()
	{
		Play("b");
		Play("a");
		Tap(Card(2, 1));
		Play("a");
		var card = Card(2, 1);
		// A request already sent is shown as Added, even after a restart, with the ask button
		// hidden.
		Assert.True(card.Find("Added").gameObject.activeSelf);
		Assert.False(card.Find("GreenButtonBig").gameObject.activeSelf);
	}

	[Fact]
	public void AVisitHelpsAFriendsBoatThatTheFriendAcceptsForATicket()
	{
		BecomeFriends();
		// A JSON snapshot of a's buildings taken before the visit proves afterwards that the
		// friend's farm did not overwrite a's own.
		var buildings = JsonUtility.ToJson(GameState.Instance.buildingsHolder);
		var goods = GameState.Instance.getItemCount(100);
		Visit(1);
		// During the visit the state is b's: level 5 from AskForHelp, and the name is b's.
		Assert.Equal(5, GameState.Instance.getUserLevel());
		Assert.Equal("User1", GameManager.instance.GUI.friend.transform.Find("FriendName").GetComponent<Text>().text);
		TapBox().LoadBox();
		GameRun.Frames(3);
		Reload(GameManager.instance.GUI.OnHomeButtonClick);
		Assert.False(GameManager.instance.atFriendsFarm);
		Assert.Equal(buildings, JsonUtility.ToJson(GameState.Instance.buildingsHolder));
		// The help is paid from a's own stock, three fewer of item 100.
		Assert.Equal(goods - 3, GameState.Instance.getItemCount(100));

		Play("b");
		TapBox();
		GameRun.Frames(3);
		var box = GameState.Instance.boatsHolder.list[0].cost[0];
		// When b opens the box, a's help has filled it to what it needs.
		Assert.Equal(box.need_item_count, box.item_count);

		Play("a");
		var tickets = GameState.Instance.getItemCount(5);
		// On tab 4, a takes the reward for the accepted help, one of item 5. After a restart,
		// helpRewards is empty, so the reward cannot be taken twice.
		Tap(Card(4, 1));
		Assert.Equal(tickets + 1, GameState.Instance.getItemCount(5));
		Play("a");
		Assert.Empty(GameManager.instance.helpRewards);
	}

	[Fact]
	public void HelpingWithTooFewGoodsOpensTheBuyWindowAndSendsNoHelp()
	{
		BecomeFriends();
		Visit(1);
		var goods = GameState.Instance.boatsHolder.list[0].cost[0].item_id;
		// Removes every unit of the box's item, so loading the box finds none.
		GameState.Instance.DecreaseItems(new List<UserItem> { new UserItem(goods, GameState.Instance.getItemCount(goods, true)) }, "test", "0", true);
		TapBox().LoadBox();
		GameRun.Frames(3);
		Assert.True(Window("BuyWindow").activeSelf);
		// out_user_id stays 0: no helper was recorded on the request.
		Assert.Equal(0, GameManager.instance.friendsHelpRequests[0]["out_user_id"].i);
	}

	[Fact]
	public void SigningInLinksTheAccountAndAnotherPhonePicksThatSave()
	{
		Environment.SetEnvironmentVariable("GAME_FB_USER", "100");
		Play("b");
		var coins = GameState.Instance.getItemCount(2);
		var crystals = GameState.Instance.getItemCount(3);
		// Seven extra of item 2 make b's save tell apart from a fresh farm's on the savings cards.
		GameState.Instance.AddItems(new List<UserItem> { new UserItem(2, 7) }, "test");
		Friends(1).FBLogin();
		GameRun.Frames(10);
		Assert.True(GameState.Instance.FacebookIdIsSet);
		Assert.Equal(100, SaveHolder.instance.UserFBId);
		// Linking adds 5 of item 3.
		Assert.Equal(crystals + 5, GameState.Instance.getItemCount(3));
		// The pause uploads b's linked save before logging out and switching to a.
		PlayerLoop.Broadcast("OnApplicationPause");
		GameRun.Frames(3);
		FB.LogOut();

		Play("a");
		Settings().FacebookButtonAction();
		GameRun.Frames(10);
		var savings = Window("SavingsWindow");
		// Card 1 is this device's fresh farm, which has the starting count. Card 2 is the save
		// linked to user 100, which has the seven extra.
		Assert.Equal(coins.ToString(), savings.transform.Find("SavingCard1/CoinsCounter/Text").GetComponent<Text>().text);
		Assert.Equal((coins + 7).ToString(), savings.transform.Find("SavingCard2/CoinsCounter/Text").GetComponent<Text>().text);
		Reload(() => {
			savings.GetComponent<SavingsWindow>().PickThatSave();
			// The spinner shows while the picked save loads, before the reload.
			Assert.True(savings.transform.Find("SavingCard2/Spinner").gameObject.activeSelf);
		});
		Assert.Equal(coins + 7, GameState.Instance.getItemCount(2));
		Assert.True(GameState.Instance.FacebookIdIsSet);
	}

	// A sign-in cancelled from the settings or from the friends tab's link card links nothing, and the saves go on
	// reaching the server.
	[Fact]
	public void ACancelledSignInLinksNothingAndSavesGoOn()
	{
		Play("a");
		// Each upload of a save writes one log line, so counting the lines counts the uploads.
		Func<int> uploads = () => GameRun.Count("_SAVE_ Uploaded");
		var settings = Settings();
		settings.FacebookButtonAction();
		GameRun.Frames(5);
		Assert.False(FB.IsLoggedIn);
		Assert.False(GameState.Instance.FacebookIdIsSet);
		Assert.True(settings.transform.Find("Facebook/FacebookButton").gameObject.activeSelf);
		var saved = uploads();
		PlayerLoop.Broadcast("OnApplicationPause");
		GameRun.Frames(3);
		// One pause, one upload: the cancelled sign-in leaves the saves running.
		Assert.Equal(saved + 1, uploads());

		Friends(1).FBLogin();
		GameRun.Frames(5);
		Assert.False(GameState.Instance.FacebookIdIsSet);
		PlayerLoop.Broadcast("OnApplicationPause");
		GameRun.Frames(3);
		Assert.Equal(saved + 2, uploads());
	}

	// b signs in through the invite on the needs-help tab, where no link card is drawn. Friend a, who asked for help
	// with two boxes, accepted b's help with one and signs in after b's friends were loaded: the next help refresh
	// lists a from the rewards and from the open requests, on two cards, while a's picture is still on its way.
	[Fact]
	public void TheNeedsHelpTabShowsAFriendFromBothListsWhileThePictureLoads()
	{
		// These requests come before any Play. a sends first and so becomes id 1, and b becomes id
		// 2. a asks for help with boxes 0 and 1 of boat 1. b's help goes to box 0, and a accepts
		// it.
		Other("a", "request_help&object_type=boat&object_id=1&object_sub_id=0");
		Other("a", "request_help&object_type=boat&object_id=1&object_sub_id=1");
		Other("b", "add_friend&friend_id=1");
		Other("a", "add_friend&friend_id=2");
		Other("b", "help_user&friend_id=1&object_type=boat&object_id=1&object_sub_id=0");
		Other("a", "accept_user_help&friend_id=2&object_type=boat&object_id=1&object_sub_id=0");
		Environment.SetEnvironmentVariable("GAME_FB_USER", "100");
		Play("b");
		// The invite on tab 4 signs b in as Facebook user 100.
		Friends(4).FBInvite();
		GameRun.Frames(10);
		Assert.True(GameState.Instance.FacebookIdIsSet);

		Other("a", "set_facebook_id&facebook_id=200");
		GameManager.instance.lastHelpRequestsTime -= GameManager.HELP_REQUESTS_UPDATE_TIME;
		// Waits for a refresh that brings a's new Facebook id onto a reward.
		GameRun.Until(() => GameManager.instance.helpRewards.Exists(help => !help["facebook_id"].IsNull));
		// The check that a's picture is not cached yet holds the cards at the point where they are
		// drawn before the picture arrives.
		Assert.False(GameManager.instance.facebookPictures.ContainsKey("200"));
		var content = Friends(4).transform.Find("Panel/ScrollView/Viewport/Content");
		var avatars = new List<Image>();
		foreach (Transform card in content)
			if (card.gameObject.activeSelf && card.Find("TextName").GetComponent<Text>().text == "Player 200")
				avatars.Add(card.Find("Avatar").GetComponent<Image>());
		// a has one accepted help and one open request (box 1), so a shows on two cards, named
		// from the Facebook id.
		Assert.Equal(2, avatars.Count);
		Assert.Equal("2", Window("FriendsWindow").transform.Find("Panel/TabActive/Tab4/Indicator").GetComponent<ButtonIndicator>().contentNumber.GetComponent<Text>().text);
		// The test ends only once the second card's picture arrives; Until throws if it does not
		// come within 600 frames.
		GameRun.Until(() => avatars[1].sprite != null);
	}

	[Fact]
	public void SoundAndMusicChoicesSurviveARestart()
	{
		Func<string, Toggle> toggle = name => Window("SettingsWindow").transform.Find(name).GetComponent<Toggle>();
		Play("a");
		var settings = Settings();
		// Turns both toggles off. Each change handler is called by hand after the toggle is set.
		toggle("ToggleSounds").isOn = toggle("ToggleMusic").isOn = false;
		settings.OnSoundsChange();
		settings.OnMusicChange();
		Assert.True(SoundPlayer.instance.currentBackground.mute);
		PlayerLoop.Broadcast("OnApplicationPause");

		Play("a");
		settings = Settings();
		// After the restart both toggles read off and the music is still muted. Turning music back
		// on unmutes it.
		Assert.False(toggle("ToggleSounds").isOn || toggle("ToggleMusic").isOn);
		Assert.True(SoundPlayer.instance.currentBackground.mute);
		toggle("ToggleMusic").isOn = true;
		settings.OnMusicChange();
		Assert.False(SoundPlayer.instance.currentBackground.mute);
	}
}
