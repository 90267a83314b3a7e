using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using GameServerStandIn;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class StartTests
{
	// A new farm given 7 coins after its start; answers its folder, and the coins it has now.
	static string FarmGivenCoins(out int coins)
	{
		var folder = GameRun.NewFolder();
		GameRun.Start(folder);
		GameState.Instance.AddItems(new List<UserItem> { new UserItem(2, 7) }, "test");
		coins = GameState.Instance.getItemCount(2);
		return folder;
	}

	[Fact]
	public void NewPlayerStartsOnTheStartFarm()
	{
		GameRun.Start();
		Assert.True(GameRun.Logged("GameState loaded"));
		Assert.Equal("UserLocation", UnityEngine.SceneManagement.SceneManager.GetActiveScene().name);
		Assert.Equal(GameConfiguration.startBuildings.list.Count, GameState.Instance.buildingsHolder.list.Count);
		Assert.Equal(GameState.Instance.buildingsHolder.list.Count, GameManager.instance.location.PlacedBuildings.Count);
		foreach (var item in GameConfiguration.startInventoryConfiguration.list)
			Assert.Equal(item.item_count, GameState.Instance.getItemCount(item.item_id));
	}

	// The view starts within the map, clear of the resting chests: a tap at its centre lands on the ground, where the
	// girl walks, and the map stays where it is.
	[Fact]
	public void ATapAtTheCentreJustAfterTheStartWalksTheGirlThere()
	{
		GameRun.Start();
		var map = GameManager.instance.background.transform.position;
		var cell = Helpers.WorldToIso(Camera.main.ScreenToWorldPoint(GameRun.Centre));
		GameRun.Finger(GameRun.Centre, GameRun.Centre);
		GameRun.Until(() => Helpers.WorldToIso(GameManager.instance.background.girl.transform.position) == cell);
		Assert.Equal(map, GameManager.instance.background.transform.position);
		Assert.False(GameRun.Logged("Exception"));
		Assert.False(GameManager.instance.GUI.Windows["ErrorWindow"].activeSelf);
	}

	[Fact]
	public void TheFarmIsSavedOnPauseAndLoadedAgain()
	{
		var folder = FarmGivenCoins(out var coins);
		PlayerLoop.Broadcast("OnApplicationPause");
		Assert.True(GameRun.Logged("_SAVE_ Saved on quit"));

		GameRun.Start(folder);
		Assert.True(GameRun.Logged("LOCAL SAVE"));
		Assert.Equal(coins, GameState.Instance.getItemCount(2));
	}

	// Moves the game's last save the given seconds back, so that its autosave clock moves on without waiting.
	static void LastSaveAgo(int seconds)
	{
		typeof(GameManager).GetField("lastSaveTime", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(GameManager.instance, Helpers.GetCurrentTime() - seconds);
	}

	[Fact]
	public void TheFarmIsSavedEveryTwentySeconds()
	{
		var folder = FarmGivenCoins(out var coins);
		Func<int> saves = () => GameRun.Log.Count(l => l.Contains("_SAVE_ Save game"));
		var before = saves();
		LastSaveAgo(10);
		GameRun.Frames(1);
		Assert.Equal(before, saves());
		LastSaveAgo(20);
		GameRun.Frames(1);
		Assert.Equal(before + 1, saves());

		// The phone drops the game without a pause: the next start has the farm of the last save.
		GameRun.Start(folder);
		Assert.Equal(coins, GameState.Instance.getItemCount(2));
	}

	[Fact]
	public void AFailingServerShowsTheErrorWindow()
	{
		GameRun.Start();
		GameServer.Failing = true;
		try
		{
			GameManager.instance.ServerActions.GetFriendsInformation(null, handler => { });
			GameRun.Frames(3);
		}
		finally { GameServer.Failing = false; }
		Assert.True(GameRun.Logged("Server failed"));
		Assert.True(GameManager.instance.GUI.Windows["ErrorWindow"].activeSelf);
	}

	[Fact]
	public void RetryGoesOnOnceTheServerAnswers()
	{
		GameServer.Offline = true;
		try
		{
			GameRun.Boot();
			GameRun.Frames(5);
		}
		finally { GameServer.Offline = false; }
		var errorWindow = GameObject.Find("Canvas").transform.Find("ErrorWindow").gameObject;
		Assert.True(errorWindow.activeSelf);

		errorWindow.transform.Find("GreenButton").GetComponent<Button>().onClick.Invoke();
		GameRun.Until(() => GameRun.Logged("Ready for action"));
		Assert.Equal("UserLocation", UnityEngine.SceneManagement.SceneManager.GetActiveScene().name);
	}

	[Fact]
	public void RetryOfAFailedUploadStoresTheSaveAndClosesTheDialog()
	{
		GameRun.Start();
		var errorWindow = GameManager.instance.GUI.Windows["ErrorWindow"];
		GameServer.Offline = true;
		try
		{
			PlayerLoop.Broadcast("OnApplicationPause");
			GameRun.Until(() => errorWindow.activeSelf && !errorWindow.GetComponent<ErrorWindow>().IsOpening);
		}
		finally { GameServer.Offline = false; }

		errorWindow.transform.Find("GreenButton").GetComponent<Button>().onClick.Invoke();
		GameRun.Frames(3);
		Assert.Contains("\"state\":\"", File.ReadAllText(Path.Combine(StandIn.ServerPath, "server.json")));
		GameRun.Until(() => !errorWindow.activeSelf);

		// A server that can't be connected to for longer than the response timeout offers the same retry.
		Func<int> uploads = () => GameRun.Count("_SAVE_ Uploaded");
		var saved = uploads();
		GameManager.instance.ServerActions.sendTime -= ServerActions.RESPONSE_TIMEOUT + 1;
		GameServer.Error = "Cannot connect to destination host";
		try
		{
			PlayerLoop.Broadcast("OnApplicationPause");
			GameRun.Until(() => errorWindow.activeSelf && !errorWindow.GetComponent<ErrorWindow>().IsOpening);
		}
		finally { GameServer.Error = null; }
		Assert.True(GameRun.Logged("Response timeout"));

		errorWindow.transform.Find("GreenButton").GetComponent<Button>().onClick.Invoke();
		GameRun.Until(() => !errorWindow.activeSelf);
		Assert.False(PlayerLoop.Quit);
		Assert.Equal(saved + 1, uploads());
	}

	// A network error that no branch names is shown, for a friends refresh (GET) as for the save's upload (POST).
	[Fact]
	public void AnUnnamedNetworkErrorIsShown()
	{
		GameRun.Start();
		// The start's own requests are answered first.
		GameRun.Frames(5);
		Func<int> shown = () => GameRun.Log.Count(line => line.StartsWith("Exception") && line.Contains("Unknown Error"));
		GameServer.Error = "Unknown Error";
		try
		{
			GameManager.instance.lastFriendsTime -= GameManager.FRIENDS_UPDATE_TIME;
			GameRun.Frames(3);
			Assert.Equal(1, shown());
			PlayerLoop.Broadcast("OnApplicationPause");
			GameRun.Frames(3);
			Assert.Equal(2, shown());
		}
		finally { GameServer.Error = null; }
		Assert.True(GameManager.instance.GUI.Windows["ErrorWindow"].activeSelf);
	}

	// A save long enough that gzip hands it back in several reads comes back whole.
	[Fact]
	public void ALongSaveComesBackWhole()
	{
		var text = string.Join(",", Enumerable.Range(0, 20000).Select(i => (i * 7919 % 100003).ToString()));
		Assert.Equal(text, StringCompressor.DecompressString(StringCompressor.CompressString(text)));
	}

	[Fact]
	public void EscapeOpensTheExitWindowAndItsConfirmQuitsWithASave()
	{
		var folder = FarmGivenCoins(out var coins);
		Input.PressKey(KeyCode.Escape);
		GameRun.Frames(10);
		var exit = GameManager.instance.GUI.Windows["ExitWindow"];
		Assert.True(exit.activeSelf);

		exit.transform.Find("GreenButton").GetComponent<Button>().onClick.Invoke();
		GameRun.Frames(1);
		Assert.True(PlayerLoop.Quit);
		Assert.True(GameRun.Logged("GameState saved"));

		GameRun.Start(folder);
		Assert.Equal(coins, GameState.Instance.getItemCount(2));
	}
}
