/*
 * Holds one-shot actions that change game state directly. resetGame deletes the local save file,
 * flags GameManager for a reset, reports a delete_save action to the server through a GET query
 * and quits once that request ends. The other methods add experience, coins or diamonds through
 * GameState.AddItems and animate them with FlyingIcon, finish all tutorials, set the typhoon timer
 * to now, or schedule a local notification.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;
using System.IO;
using UnityEngine.Networking;
using Assets.SimpleAndroidNotifications;
using SmartLocalization;

public class ResetScript : MonoBehaviour {

	/// <summary>
	/// Set on the first resetGame call and not cleared here, so repeated taps start the coroutine
	/// only once before the app quits.
	/// </summary>
	private bool _isResetting;

	public void resetGame()
    {
	    if (_isResetting)
	    {
		    return;
	    }

	    _isResetting = true;
	    // The coroutine is started by its name string, so renaming resetSave breaks this call
	    // without a compile error.
	    StartCoroutine("resetSave");
    }
    
    IEnumerator resetSave()
    {
        Debug.Log("Reset game");
        string fullSaveName = Application.persistentDataPath + "/gameState.save";
	    if (System.IO.File.Exists(fullSaveName)) {
		    Debug.Log("Save has been deleted");

		    System.IO.File.Delete(fullSaveName);
	    }
	    GameManager.instance.reset = true;

        var parameters = new List<KeyValuePair<string, string>>()
        {
            new KeyValuePair<string, string> ("device", DeviceIdentifier.DeviceId),
            new KeyValuePair<string, string> ("version", Preloader.APP_VERSION.ToString())
        };
        parameters.Add(new KeyValuePair<string, string>("action", "delete_save"));

        string getterString = ServerActions.SERVER_NAME;

        foreach (var parameter in parameters)
        {
            // The first parameter gets '?' because the string still equals SERVER_NAME, and every
            // later one gets '&', giving SERVER_NAME?device=<id>&version=<v>&action=delete_save.
            getterString += getterString == ServerActions.SERVER_NAME ? "?" : "&";
            getterString += string.Format("{0}={1}", parameter.Key, parameter.Value);
        }

        var www = UnityWebRequest.Get(getterString);

        // Quit follows once the request ends, whether it succeeded or not, since its result is not
        // checked.
        yield return www.Send();

        Application.Quit();
    }
    
    public void skipTutorial()
    {
        Debug.Log("Skip tutorial");
        
        GameManager.instance.TutorialEngine.FinishAllTutorials();
    }

	public void Plus1Level() {		
		// The exp added is the next level's threshold minus current exp; at level 3 with 250 exp
		// and level 4 needing 400, 150 exp is added, landing exactly on level 4.
		int user_level = GameState.Instance.getUserLevel(-1);
		int needExp = GameConfiguration.levels.dict [user_level + 1].exp - GameState.Instance.getItemCount ((int)Item.EXP);

		var rewardItems = new List<UserOrderResult>
		{
			new UserOrderResult()
			{
                item_id = (int) Item.EXP,
			    item_count = needExp
            }
		};
		
		GameState.Instance.AddItems(rewardItems, OrderSource.Unknown);
		FlyingIcon.AnimateIcons(rewardItems, GameManager.instance.GUI.normalMode.transform);
	}
	
	public void Plus5Level() {
		int user_level = GameState.Instance.getUserLevel(-1);
		// Works like Plus1Level but targets the threshold five levels up, so the dictionary must
		// hold an entry for user_level + 5.
		int needExp = GameConfiguration.levels.dict [user_level + 5].exp - GameState.Instance.getItemCount ((int)Item.EXP);

        var rewardItems = new List<UserOrderResult>
        {
            new UserOrderResult()
            {
                item_id = (int) Item.EXP,
                item_count = needExp
            }
        };
		
		GameState.Instance.AddItems(rewardItems, OrderSource.Unknown);
		FlyingIcon.AnimateIcons(rewardItems, GameManager.instance.GUI.normalMode.transform);
	}
    
    public void PlusCoins()
    {
        var rewardItems = new List<UserOrderResult>
        {
            new UserOrderResult()
            {
                item_id = (int) Item.MONEY,
                item_count = 5000
            }
        };
		
		GameState.Instance.AddItems(rewardItems, OrderSource.Unknown);
		FlyingIcon.AnimateIcons(rewardItems, GameManager.instance.GUI.normalMode.transform);
    }
    
    public void PlusDiamonds()
    {
        var rewardItems = new List<UserOrderResult>
        {
            new UserOrderResult()
            {
                item_id = (int) Item.DIAMONDS,
                item_count = 100
            }
        };
		
		GameState.Instance.AddItems(rewardItems, OrderSource.Unknown);
		FlyingIcon.AnimateIcons(rewardItems, GameManager.instance.GUI.normalMode.transform);
    }
    
    public void SpeedUpTyphoon()
    {
        GameState.Instance.typhoonTimer = Helpers.GetCurrentTime();
    }
    

    
    public void SendNotification()
    {
        // Schedules a local notification 20 seconds from now, with title and body looked up by
        // localization key.
        NotificationManager.SendWithAppIcon(
            TimeSpan.FromSeconds(20),
            LanguageManager.Instance.GetTextValue("notification_title"),
            LanguageManager.Instance.GetTextValue("notification_return_day1"),
            Color.white,
            NotificationIcon.Bell);
    }
}
