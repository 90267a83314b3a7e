/*
 * Lets the player choose between the local game state and another save described by the payload.
 * Awake caches the text and button objects of two cards by child path. Init fills card 2 from a
 * JSON payload and card 1 from GameState. Each pick hides its button, shows a spinner and calls
 * ServerActions.PickSave. The local pick then runs the close callback and closes the window, while
 * the other pick loads the other save and reloads the active scene. Both paths clear
 * sendSavePaused so saving to the server resumes.
 */
using System;
using Facebook.Unity;
using SmartLocalization;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using ThemedElements;

/// <summary>
/// Окно выбора из сохранений, тот или этот игрок.
/// </summary>
public class SavingsWindow : Window
{
    private GameObject _thisExpProgress;
    private GameObject _thisLevel;
    private GameObject _thisCoins;
    private GameObject _thisCrystals;
    private GameObject _thisButton;
    
    private GameObject _thatExpProgress;
    private GameObject _thatLevel;
    private GameObject _thatCoins;
    private GameObject _thatCrystals;
    private GameObject _thatButton;

    private string _otherSaveName;
    private string _otherSave;
    /// <summary>
    /// Guards both pick methods so only the first tap sends a PickSave request; Init resets it
    /// whenever the payload is a JSONObject.
    /// </summary>
    private bool _anyButtonPressed;

    private Action _closeCallback;

    void Awake()
    {
        // These paths must match the window's child hierarchy; Find returns null for a missing
        // child, and .gameObject would then throw.
        _thisExpProgress = transform.Find("SavingCard1/ExpProgress").gameObject;
        _thisLevel = transform.Find("SavingCard1/ExpProgress/Image/Lable_Level").gameObject;
        _thisCoins = transform.Find("SavingCard1/CoinsCounter/Text").gameObject;
        _thisCrystals = transform.Find("SavingCard1/CrystalsCounter/Text").gameObject;
        _thisButton = transform.Find("SavingCard1/SelectButton").gameObject;
        
        _thatExpProgress = transform.Find("SavingCard2/ExpProgress").gameObject;
        _thatLevel = transform.Find("SavingCard2/ExpProgress/Image/Lable_Level").gameObject;
        _thatCoins = transform.Find("SavingCard2/CoinsCounter/Text").gameObject;
        _thatCrystals = transform.Find("SavingCard2/CrystalsCounter/Text").gameObject;
        _thatButton = transform.Find("SavingCard2/SelectButton").gameObject;
    }

    public override void Init(object payload, Action callback)
    {
        base.Init(payload, callback);

        _closeCallback = callback;

        // A payload that is not a JSONObject leaves the cards and the other-save fields unset.
        var savingInfo = payload as JSONObject;
        if (savingInfo != null)
        {
            _otherSaveName = savingInfo["save_name"].str;
            _otherSave = savingInfo["save"].str;
            _anyButtonPressed = false;
            
            // The other save's level is derived by passing its exp to getUserLevel, while the
            // local card below passes -1 instead.
            _thatLevel.GetComponent<Text>().text = GameState.Instance.getUserLevel(Convert.ToInt32(savingInfo["exp"].i)).ToString();
            _thatCoins.GetComponent<Text>().text = savingInfo["money"].i.ToString();
            _thatCrystals.GetComponent<Text>().text = savingInfo["diamonds"].i.ToString();
            
            _thisLevel.GetComponent<Text>().text = GameState.Instance.getUserLevel(-1).ToString();
            _thisCoins.GetComponent<Text>().text = GameState.Instance.getItemCount((int) Item.MONEY).ToString();
            _thisCrystals.GetComponent<Text>().text = GameState.Instance.getItemCount((int) Item.DIAMONDS).ToString();
        }
    }

    public void PickThisSave()
    {
        if (_anyButtonPressed)
        {
            return;
        }
        _anyButtonPressed = true;

        _thisButton.SetActive(false);
        _thisButton.transform.parent.Find("Spinner").gameObject.SetActive(true);
        
        // Choosing the local save sends the device id as the save name.
        GameManager.instance.ServerActions.PickSave(DeviceIdentifier.DeviceId, (DownloadHandler downloadHandler) =>
        {
            if (FB.IsInitialized && FB.IsLoggedIn)
            {
                GameState.Instance.FacebookIdIsSet = true;
                SaveHolder.instance.UserFBId = Convert.ToInt64(AccessToken.CurrentAccessToken.UserId);
            }
            GameManager.instance.ServerActions.sendSavePaused = false;
            
            // Only this path invokes the callback given to Init; the other path reloads the scene
            // instead.
            _closeCallback();
            closeWindow(false);
        });
    }

    public void PickThatSave()
    {
        if (_anyButtonPressed)
        {
            return;
        }
        _anyButtonPressed = true;

        _thatButton.SetActive(false);
        _thatButton.transform.parent.Find("Spinner").gameObject.SetActive(true);
        
        GameManager.instance.ServerActions.PickSave(_otherSaveName, (DownloadHandler downloadHandler) =>
        {
            if (FB.IsInitialized && FB.IsLoggedIn)
            {
                GameState.Instance.FacebookIdIsSet = true;
                SaveHolder.instance.UserFBId = Convert.ToInt64(AccessToken.CurrentAccessToken.UserId);
            }
            
            closeWindow(false);
            // The other save is loaded into GameManager before the active scene is reloaded.
            GameManager.instance.LoadGameState(_otherSave);
            GameState.Instance.FacebookIdIsSet = true;
            GameManager.instance.ServerActions.sendSavePaused = false;
            SceneManager.LoadScene(SceneManager.GetActiveScene().name);
        });
    }

    public override void emptySpaceTap()
    {
        //Do nothing
    }
}
