/*
 * Drives a settings window that shows and edits the sound and music toggles and links or unlinks a
 * Facebook account to the player's server save. Awake caches child objects by hierarchy path.
 * Init, which must come after Awake, refreshes the toggles and the Facebook area from GameState
 * and FB. FacebookButtonAction either logs in and links through SetFacebookId, or logs out and
 * calls Init again to redraw.
 */
using System;
using System.Collections.Generic;
using Facebook.Unity;
using SmartLocalization;
using UnityEngine;
using UnityEngine.UI;

public class SettingsWindow : Window
{
	private GameObject _soundsSettings;
	private GameObject _musicSettings;
	private GameObject _facebookLoggedInText;
	private GameObject _facebookLoggedUserName;
	private GameObject _facebookButtonText;
	void Awake ()
	{
		// These paths must match the prefab hierarchy, because Transform.Find returns null on a
		// miss and reading .gameObject then throws.
		_soundsSettings = transform.Find("ToggleSounds").gameObject;
		_musicSettings = transform.Find("ToggleMusic").gameObject;
		_facebookLoggedInText = transform.Find("Facebook/LoggedInText").gameObject;
		_facebookLoggedUserName = transform.Find("Facebook/FbUsernameText").gameObject;
		_facebookButtonText = transform.Find("Facebook/FacebookButton/Text").gameObject;
	}

	public void OnSoundsChange()
	{
		SoundPlayer.instance.SetSoundsEnabled(_soundsSettings.GetComponent<Toggle>().isOn);
	}
	
	public void OnMusicChange()
	{
		SoundPlayer.instance.SetMusicEnabled(_musicSettings.GetComponent<Toggle>().isOn);
	}

	public override void Init(object payload, Action callback)
	{
		base.Init(payload, callback);

		_soundsSettings.GetComponent<Toggle>().isOn = GameState.Instance.SoundsEnabled;
		_musicSettings.GetComponent<Toggle>().isOn = GameState.Instance.MusicEnabled;
		// Shows the Facebook button again, since a link attempt in FacebookButtonAction hides it.
		_facebookButtonText.transform.parent.gameObject.SetActive(true);
		// All three must hold to show the account as connected; for example, a logged-in user
		// whose FacebookIdIsSet is false still sees the connect label.
		if(FB.IsInitialized
		   && FB.IsLoggedIn
			 && GameState.Instance.FacebookIdIsSet)
		{
			_facebookLoggedInText.SetActive(true);
			_facebookLoggedUserName.SetActive(true);
			// Without cached profile info for this user, the raw Facebook user id is shown instead
			// of a first name.
			if(GameManager.instance.facebookInfo.ContainsKey(AccessToken.CurrentAccessToken.UserId))
			{
				_facebookLoggedUserName.GetComponent<Text>().text = GameManager.instance.facebookInfo[AccessToken.CurrentAccessToken.UserId]["first_name"].str;
			}
			else
			{
				_facebookLoggedUserName.GetComponent<Text>().text = AccessToken.CurrentAccessToken.UserId;
			}
			_facebookButtonText.GetComponent<Text>().text = LanguageManager.Instance.GetTextValue("settings_facebook_disconnect");
		}
		else
		{
			_facebookLoggedInText.SetActive(false);
			_facebookLoggedUserName.SetActive(false);
			_facebookButtonText.GetComponent<Text>().text = LanguageManager.Instance.GetTextValue("settings_facebook_connect");
		}
	}

	public void FacebookButtonAction()
	{
		// Takes the connect path when logged out, or when logged in but not yet linked to the
		// save; the disconnect path runs otherwise.
		if(FB.IsInitialized &&
		   (!FB.IsLoggedIn ||
		 !GameState.Instance.FacebookIdIsSet))
		{
			GameState.Instance.FacebookIdIsSet = false;
			_facebookButtonText.transform.parent.gameObject.SetActive(false);
			// Pauses save uploads while the account is being linked; the server callbacks in
			// SetFacebookId resume them, as does a login that ends without the user signed in.
			GameManager.instance.ServerActions.sendSavePaused = true;
			if(!FB.IsLoggedIn)
			{
				List<string> perms = new List<string>(){"public_profile", "email", "user_friends"};
				FB.LogInWithReadPermissions(perms, result =>
				{
					// GetFriends runs whether the login succeeded or was cancelled; only
					// afterwards is login state checked.
					GameManager.instance.GetFriends(() =>
                    {
                        if(FB.IsLoggedIn)
						{
							SetFacebookId();
						}
						else
						{
							_facebookButtonText.transform.parent.gameObject.SetActive(true);
							GameManager.instance.ServerActions.sendSavePaused = false;
						}
                    }, true);
				});
				AnalyticsProcessor.TrackSocialLogin("FB");
			}
			else
			{
				SetFacebookId();
			}
		}
		else if(FB.IsInitialized)
		{
			if(FB.IsLoggedIn)
			{
				FB.LogOut();
			}
			GameState.Instance.FacebookIdIsSet = false;
			// A null payload and empty callback just redraw the window in its unlinked state.
			Init(null, ()=>{});
		}
	}

	public void SetFacebookId()
	{
		GameManager.instance.ServerActions.SetFacebookId(AccessToken.CurrentAccessToken.UserId, (downloadHandler) =>
		{
			// Any reply other than "ok" is parsed as JSON and passed to SavingsWindow, and save
			// uploads resume when that window's callback runs.
			if(downloadHandler.text != "ok")
			{
				var response = new JSONObject(downloadHandler.text);
				GameManager.instance.GUI.showWindow("SavingsWindow", response, () =>
				                                    {
					GameManager.instance.ServerActions.sendSavePaused = false;
					// The server reply can arrive after this window is hidden, so it redraws only
					// while still active.
					if(gameObject.activeSelf)
					{
						Init(null, () => {});
					}
				                                    });
			}
			else
			{
				GameManager.instance.ServerActions.PickSave(DeviceIdentifier.DeviceId, handler =>
				{
					GameState.Instance.FacebookIdIsSet = true;
					// Convert.ToInt64 throws if the user id is not a numeric string.
					SaveHolder.instance.UserFBId = Convert.ToInt64(AccessToken.CurrentAccessToken.UserId);
					GameManager.instance.ServerActions.sendSavePaused = false;
					if(gameObject.activeSelf)
					{
						Init(null, () => {});
					}
				});
			}
		});
	}
}
