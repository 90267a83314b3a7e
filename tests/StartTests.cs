using System;
using System.IO;
using System.Linq;
using GameServerStandIn;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class StartTests
{
	[Fact]
	public void ConfigurationAndGameStateLoadThroughTheGamesOwnCode()
	{
		GameConfiguration.LoadConfigurationFromServer(new JSONObject(File.ReadAllText(Path.Combine(StandIn.DataPath, "configuration.json"))));
		Assert.True(GameConfiguration.buildings.dict.Count > 0);

		var state = new GameState();
		state.itemsHolder = new StateHolder<UserItem>(GameConfiguration.startInventoryConfiguration.list.Select(i => new UserItem(i.item_id, i.item_count)).ToList());
		var loaded = DataSaver.DeserializeData<GameState>(DataSaver.SerializeData(state));
		var coins = GameConfiguration.startInventoryConfiguration.list.First(i => i.item_id == 2).item_count;
		Assert.Equal(coins, loaded.itemsHolder.dict[2].item_count);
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
		var centre = new Vector3(Screen.width / 2f, Screen.height / 2f);
		var cell = Helpers.WorldToIso(Camera.main.ScreenToWorldPoint(centre));
		GameRun.Finger(centre, centre);
		GameRun.Until(() => Helpers.WorldToIso(GameManager.instance.background.girl.transform.position) == cell);
		Assert.Equal(map, GameManager.instance.background.transform.position);
		Assert.False(GameRun.Logged("Exception"));
		Assert.False(GameManager.instance.GUI.Windows["ErrorWindow"].activeSelf);
	}

	[Fact]
	public void TheFarmIsSavedOnPauseAndLoadedAgain()
	{
		var folder = GameRun.NewFolder();
		GameRun.Start(folder);
		var coins = GameState.Instance.getItemCount(2);
		GameState.Instance.AddItems(new System.Collections.Generic.List<UserItem> { new UserItem(2, 7) }, "test");
		PlayerLoop.Broadcast("OnApplicationPause");
		Assert.True(GameRun.Logged("_SAVE_ Saved on quit"));

		GameRun.Start(folder);
		Assert.True(GameRun.Logged("LOCAL SAVE"));
		Assert.Equal(coins + 7, GameState.Instance.getItemCount(2));
	}

	[Fact]
	public void TheFarmIsSavedEveryTwentySecondsAndOnQuit()
	{
		GameRun.Start();
		var saves = GameRun.Log.Count(l => l.Contains("_SAVE_ Save game"));
		var start = DateTime.UtcNow;
		GameRun.Until(() => GameRun.Log.Count(l => l.Contains("_SAVE_ Save game")) > saves, int.MaxValue);
		Assert.True(DateTime.UtcNow - start > TimeSpan.FromSeconds(15));

		Application.Quit();
		GameRun.Frames(1);
		Assert.True(GameRun.Logged("GameState saved"));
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
	}

	[Fact]
	public void EscapeOpensTheExitWindowAndItsConfirmQuits()
	{
		GameRun.Start();
		Input.PressKey(KeyCode.Escape);
		GameRun.Frames(10);
		var exit = GameManager.instance.GUI.Windows["ExitWindow"];
		Assert.True(exit.activeSelf);

		exit.transform.Find("GreenButton").GetComponent<Button>().onClick.Invoke();
		GameRun.Frames(1);
		Assert.True(PlayerLoop.Quit);
		Assert.True(GameRun.Logged("GameState saved"));
	}
}
