using System;
using Facebook.Unity;
using FyberPlugin;
using GameAnalyticsSDK;
using UnityEngine;
using UnityEngine.SceneManagement;

// The Preloader scene's start: the SDKs, then the server's versions (an app older than the server's
// version must be updated), then the configuration every later step reads, then the save holder that
// outlives the scenes, and the farm.
public class Preloader : MonoBehaviour
{
	// The version ServerActions sends with every request.
	public const int APP_VERSION = 5;
	const string FYBER_APP_ID = "YOUR_FYBER_APP_ID";
	const string MAIN_SCENE = "UserLocation";

	void Start()
	{
		FB.Init();
		Fyber.With(FYBER_APP_ID).Start();
		GameAnalytics.Initialize();
		AnalyticsProcessor.InitFlurry();

		ServerActions serverActions = GameObject.Find("Canvas").GetComponent<ServerActions>();
		serverActions.GetVersions(versionsHandler => {
			Versions versions = JsonUtility.FromJson<Versions>(versionsHandler.text);
			// LogHandler turns this into the update dialog.
			if (versions.appVersion > APP_VERSION)
				throw new Exception("Application is too old");

			serverActions.GetStartInformation(configurationHandler => {
				GameConfiguration.LoadConfigurationFromServer(new JSONObject(configurationHandler.text));
				new GameObject("SaveHolder").AddComponent<SaveHolder>();
				SceneManager.LoadScene(MAIN_SCENE);
			});
		});
	}
}
