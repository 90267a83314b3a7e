/*
 * Coordinates the game as one persistent object. Awake claims the static instance, loads the saved
 * GameState and fills the prefab, animal and icon lookups. Start and CheckReady then lead into
 * OnReady, which sets up in-app purchases, rewarded video providers, the daily bonus and the
 * tutorial. Update drives the periodic work: an autosave every SAVE_INTERVAL seconds, friend and
 * help-request refreshes, and order and boat checks, with friend data flowing from the Facebook
 * Graph API to the game server and into shared lists the GUI reads. On pause or quit,
 * DoQuittingJobs replans local notifications and saves unless something blocks it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Assets.SimpleAndroidNotifications;
using ChartboostSDK;
using Facebook.Unity;
using FyberPlugin;
using SmartLocalization;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.Purchasing;
using UnityEngine.Purchasing.Security;
using UnityEngine.SceneManagement;

/// <summary>
/// GameManager manage different aspects of the game
/// </summary>
public class GameManager : MonoBehaviour, IStoreListener
{
    #region Others

    /// <summary>
    /// Building prefabs keyed by prefab name, filled in Awake from every GameObject under
    /// Resources/Buildings. Dictionary.Add throws on a repeated name, so prefab names there must be
    /// unique.
    /// </summary>
    [Header("Prefabs")]
    [HideInInspector]
    public Dictionary<string, GameObject> buildings = new Dictionary<string, GameObject>();

    /// <summary>
    /// Sprites from both the "icons" and "other" asset bundles share this one dictionary. Names
    /// must be unique across both bundles: a repeat is logged and the first sprite loaded is kept.
    /// </summary>
    public Dictionary<string, Sprite> icons = new Dictionary<string, Sprite>();

    /// <summary>
    /// Animal prefabs keyed by name, copied from animalList in Awake; a repeated name makes
    /// Dictionary.Add throw.
    /// </summary>
    public Dictionary<string, GameObject> animals = new Dictionary<string, GameObject>();

    #endregion

    #region Notifications

    /// <summary>
    /// All notification intervals are in seconds, because they are compared with
    /// Helpers.GetCurrentTime values whose differences are passed to TimeSpan.FromSeconds. The
    /// short window is 600 to 10800 seconds ahead.
    /// </summary>
    public const int NOTIFICATION_INTERVAL_SHORT_MINIMUM = 10 * 60;
    
    public const int NOTIFICATION_INTERVAL_SHORT_MAXIMUM = 3 * 60 * 60;

    /// <summary>
    /// The long window is 10800 to 25200 seconds ahead. Its lower bound equals the short window's
    /// upper bound.
    /// </summary>
    public const int NOTIFICATION_INTERVAL_LONG_MINIMUM = 3 * 60 * 60;

    public const int NOTIFICATION_INTERVAL_LONG_MAXIMUM = 7 * 60 * 60;

    /// <summary>
    /// Each DAY constant is how many days after quitting a return reminder fires, and the matching
    /// HOURS constant is the hour of that day it fires at; for example, day 3 fires at 15:00.
    /// </summary>
    public const int NOTIFICATION_DAY_1 = 1;

    public const int NOTIFICATION_DAY_1_HOURS = 20;

    public const int NOTIFICATION_DAY_2 = 3;

    public const int NOTIFICATION_DAY_2_HOURS = 15;

    public const int NOTIFICATION_DAY_3 = 7;

    public const int NOTIFICATION_DAY_3_HOURS = 22;

    public const int NOTIFICATION_DAY_4 = 14;

    public const int NOTIFICATION_DAY_4_HOURS = 20;

    public const int NOTIFICATION_DAY_5 = 30;

    public const int NOTIFICATION_DAY_5_HOURS = 20;

    /// <summary>
    /// At most one short and one long notification are planned per DoQuittingJobs run. These flags
    /// record which slots are filled and are reset at the start of each run.
    /// </summary>
    private bool _shortNotificationPlanned;

    private bool _longNotificationPlanned;

    #endregion

    /// <summary>
    /// The singleton set by the first Awake; later copies destroy themselves.
    /// </summary>
    public static GameManager instance;

    /// <summary>
    /// Autosave period in seconds, checked in Update.
    /// </summary>
    private const int SAVE_INTERVAL = 20;

    private const string DUNGEON_SCENE = "Dungeon";

    private const string MAIN_SCENE = "UserLocation";

    /// <summary>
    /// Starts at 0, so the first Update already passes the autosave time check.
    /// </summary>
    private int lastSaveTime;

    /// <summary>
    /// Only logged by Update when wasError is set.
    /// </summary>
    private string errorMessage = string.Empty;

    public BackgroundController background;
    public LocationController location;
    public GameState gameState;
    public Engine TutorialEngine;
    public Truck Truck;
    public MainGUI GUI;

    /// <summary>
    /// While set, Update skips autosaves and DoQuittingJobs skips the save on exit.
    /// </summary>
    private bool wasError = false;

	/// <summary>
	/// When set, DoQuittingJobs schedules notifications but skips the final save.
	/// </summary>
	public bool reset = false;

    [Header("Others")]
    public TextAsset userLocationJson;
    /// <summary>
    /// Inspector list that Awake copies into the animals dictionary.
    /// </summary>
    public List<GameObject> animalList;
    public Material moveBuildingMaterial;

    /// <summary>
    /// Set in Start; it is one of the three conditions CheckReady requires.
    /// </summary>
    private bool _isReady;

    /// <summary>
    /// Filled by OnInitialized once Unity IAP finishes initializing; it stays null until then.
    /// </summary>
    public IStoreController StoreController;
    public IExtensionProvider StoreExtensions;

    public ServerActions ServerActions;

    /// <summary>
    /// Found by name in Awake. changeUser writes the player's own serialized state into it before
    /// loading a neighbour's farm.
    /// </summary>
    [System.NonSerialized]
    public SaveHolder saveHolder;

    /// <summary>
    /// Time of the last friends refresh. GetFriends stamps it when the request starts, not when the
    /// reply arrives, so Update doesn't start a second request while one is pending.
    /// </summary>
    [HideInInspector]
    public int lastFriendsTime = 0;
    [HideInInspector]
    public const int FRIENDS_UPDATE_TIME = 1 * 600;

    [HideInInspector]
    public int lastHelpRequestsTime = 0;
    [HideInInspector]
    public const int HELP_REQUESTS_UPDATE_TIME = 1 * 300;

    /// <summary>
    /// True while another player's farm is loaded. It blocks autosave and exit saving and hides the
    /// flying chest.
    /// </summary>
    [HideInInspector]
    public bool atFriendsFarm = false;
    /// <summary>
    /// Set only while visiting a neighbour; changeUser sets it to null when returning home.
    /// </summary>
    [HideInInspector]
    public string friendId;
    [HideInInspector]
    public JSONObject friendObject;

    /// <summary>
    /// Each friend list below is replaced as a whole on every server reply and is ordered by the
    /// "exp" field, highest first.
    /// </summary>
    [HideInInspector]
    public List<JSONObject> userFriends = new List<JSONObject>();
	/// <summary>
	/// Deduplicated Facebook ids of the player's friends from the last /me/friends call.
	/// </summary>
	[HideInInspector]
    public List<string> userFacebookFriends = new List<string>();
    [HideInInspector]
    public List<JSONObject> randomFriends = new List<JSONObject>();
    [HideInInspector]
    public List<JSONObject> outRequests = new List<JSONObject>();
    [HideInInspector]
    public List<JSONObject> inRequests = new List<JSONObject>();
    [HideInInspector]
    public List<JSONObject> myHelpRequests = new List<JSONObject>();
    [HideInInspector]
    public List<JSONObject> helpsToMe = new List<JSONObject>();
    [HideInInspector]
    public List<JSONObject> friendsHelpRequests = new List<JSONObject>();
    [HideInInspector]
    public List<JSONObject> helpRewards = new List<JSONObject>();
    /// <summary>
    /// Graph API profile objects keyed by Facebook id string. Entries are only ever added, and an
    /// id already present is not requested again.
    /// </summary>
    [HideInInspector]
    public Dictionary<string, JSONObject> facebookInfo = new Dictionary<string, JSONObject>();
    /// <summary>
    /// Profile picture sprites keyed by Facebook id, filled by getFacebookProfilePicture.
    /// </summary>
    [HideInInspector]
    public Dictionary<string, Sprite> facebookPictures = new Dictionary<string, Sprite>();

    public Adviser adviser;

    public AdviceManager AdviceManager;
    /// <summary>
    /// The rewarded video Fyber last reported as available. It is set to null when none is
    /// available or once one starts playing.
    /// </summary>
    public FyberPlugin.Ad FyberVideo = null;
    /// <summary>
    /// Set only when an ad start actually muted sounds (or music, for the next field), so the
    /// restore after the ad re-enables only what the ad turned off.
    /// </summary>
    public bool SoundEnabledBeforeAd = false;
    public bool MusicEnabledBeforeAd = false;

    void Awake()
    {
        // Check if instance already exists
        if (instance == null)
        {
            // if not, set instance to this
            instance = this;
        }
        else if (instance != this)
        {
            // check it instance has another istance on it, self-destruct.
            // you can get a reference to the object this script is attached to with gameObject
            Destroy(gameObject);
            // Returning here keeps the duplicate from loading state or filling dictionaries before
            // it is destroyed.
            return;
        }

        // Make this a persistent object
        DontDestroyOnLoad(gameObject);

        // Requires an object named SaveHolder with a SaveHolder component in the scene; otherwise
        // this line throws.
        saveHolder = GameObject.Find("SaveHolder").GetComponent<SaveHolder>();

		TutorialEngine = new Engine();


        // The bundles must be loaded before GetIcons and GetOther are read below.
        AssetBundleManager.LoadFromFile("icons", 1);
        AssetBundleManager.LoadFromFile("other", 1);

        // A start save handed over through the SaveHolder takes precedence. Otherwise an empty
        // string is passed, with tryLocalFirst set to true.
        LoadGameState(saveHolder.HasStartSave ? saveHolder.startSave : string.Empty, true);

        // Add buildings prefabs to dictionary
        GameObject[] buildingsPrefabs = Resources.LoadAll<GameObject>("Buildings");
        // Fills the building lookup from every prefab under Resources/Buildings.
        foreach (var building in buildingsPrefabs)
        {
            buildings.Add(building.name, building);
        }

        // Add animals prefabs to dictionary
        foreach (GameObject animal in animalList)
        {
            animals.Add(animal.name, animal);
        }

        // Add images to icons dictionary
        {
            // Warnings are logged rather than thrown here, so one clashing sprite name doesn't
            // stop startup.
            var iconSprites = AssetBundleManager.GetIcons();

            for (var i = 0; i < iconSprites.Length; i++)
            {
                if (!icons.ContainsKey(iconSprites[i].name))
                {
                    icons.Add(iconSprites[i].name, iconSprites[i]);
                }
                else
                {
                    Debug.LogWarning("Duplicate image name " + iconSprites[i].name);
                }
            }

            iconSprites = AssetBundleManager.GetOther();

            for (var i = 0; i < iconSprites.Length; i++)
			{
				if (!icons.ContainsKey(iconSprites[i].name))
				{
					icons.Add(iconSprites[i].name, iconSprites[i]);
				}
				else
				{
					Debug.LogWarning("Duplicate image name " + iconSprites[i].name);
				}
			}

            // Stamping both timers here keeps Update from repeating these refreshes on the first
            // frames. GetFriends is called without forcing, so the Facebook path runs only if a
            // Facebook id is already stored.
            lastFriendsTime = Helpers.GetCurrentTime();
            lastHelpRequestsTime = Helpers.GetCurrentTime();
            GetFriends(
                () =>
                {
                },
                false
            );
        }
    }

    private void OnEnable()
    {
        // Every handler subscribed here is removed in OnDisable, so a disabled or destroyed
        // manager gets no scene or ad callbacks.
        SceneManager.sceneLoaded += OnLevelFinishedLoading;

        FyberCallback.AdAvailable += OnAdAvailable;
        FyberCallback.AdNotAvailable += OnAdNotAvailable;
        FyberCallback.RequestFail += OnRequestFail;
        FyberCallback.AdStarted += OnAdStarted;
        FyberCallback.AdFinished += OnAdFinished;

        Chartboost.didCompleteRewardedVideo += OnDidCompleteRewardedVideo;
        Chartboost.shouldDisplayRewardedVideo += OnShouldDisplayRewardedVideo;
    }

    private void OnDisable()
    {
        SceneManager.sceneLoaded -= OnLevelFinishedLoading;

        FyberCallback.AdAvailable -= OnAdAvailable;
        FyberCallback.AdNotAvailable -= OnAdNotAvailable;
        FyberCallback.RequestFail -= OnRequestFail;
        FyberCallback.AdStarted -= OnAdStarted;
        FyberCallback.AdFinished -= OnAdFinished;

        Chartboost.didCompleteRewardedVideo -= OnDidCompleteRewardedVideo;
        Chartboost.shouldDisplayRewardedVideo -= OnShouldDisplayRewardedVideo;
    }

    private void OnLevelFinishedLoading(Scene scene, LoadSceneMode mode)
    {
    }

	// Load game state
	public void LoadGameState(string stateSave = "", bool tryLocalFirst = false)
    {
        // Takes the shared GameState instance, loads it from the given save, and then attaches a
        // fresh SystemInfoContainer on every load.
        gameState = GameState.Instance;
        gameState.Load(stateSave, tryLocalFirst);
        gameState.systemInfo = new SystemInfoContainer();
        gameState.systemInfo.setSystemInformation();
        Debug.Log("GameState loaded");
    }

	void Start()
    {
        // Keeps the screen awake for the whole session.
        Screen.sleepTimeout = SleepTimeout.NeverSleep;

        _isReady = true;
        // OnReady runs only if the background and the GUI are already ready at this point.
        CheckReady();

        Debug.Log("_ID Device id " + DeviceIdentifier.DeviceId);
	}

	void Update()
    {
        if(Input.GetKeyDown(KeyCode.Escape))
        {
            // Asks for confirmation first; Application.Quit is passed as the action to run from
            // the exit window.
            GUI.showWindow("ExitWindow", null, Application.Quit);
        }
        // Canceled orders are rechecked every frame, except while the Orders window is open.
        if(GUI != null && !(GUI.Windows.ContainsKey("Orders") && GUI.Windows["Orders"].activeSelf))
        {
            GameState.Instance.CheckCanceledOrders(() => GUI.UpdateIndicators());
        }

        // Boat deliveries are checked only when the dock window exists and is hidden.
        if (GUI != null && GUI.Windows.ContainsKey("DockWindow") && !GUI.Windows["DockWindow"].activeSelf)
        {
            GUI.Windows["DockWindow"].GetComponent<DocksWindow>().CheckBoatsForDelivery();
        }

        var currentTime = Helpers.GetCurrentTime();
        // When the interval has passed, a save runs only if there was no error, no GUI exists or
        // the GUI is in normal mode, and the player isn't at a neighbour's farm.
        if (currentTime >= lastSaveTime + SAVE_INTERVAL)
        {
            if (wasError)
            {
                Debug.Log("_SAVE_ There vas error, save failed");
                Debug.Log("_SAVE_ " + errorMessage);
            }
            else

                if (GUI == null || GUI.currentGameMode == MainGUI.MODE_NORMAL)
            {
                if (instance.atFriendsFarm)
                {
                    Debug.Log("_SAVE_ At neighbour");
                }
                else
                {
                    GameState.Instance.saveGameState();
                    Debug.Log("_SAVE_ Save game " + Helpers.GetCurrentTime());
                }
            }
            else
            {
                Debug.Log("_SAVE_ Not normal mode, save wait");
            }

            // The timer resets even when the save was skipped, so a blocked save is next tried one
            // full interval later.
            lastSaveTime = Helpers.GetCurrentTime();
        }

        // Because GetFriends stamps lastFriendsTime immediately, this fires once every 600 seconds
        // rather than on every frame.
        if(currentTime >= lastFriendsTime + FRIENDS_UPDATE_TIME)
        {
            GetFriends(() => {});
        }

        if (currentTime >= lastHelpRequestsTime + HELP_REQUESTS_UPDATE_TIME)
        {
            GetHelpRequests();
        }
    }

    public void GetHelpRequests()
    {
        // Stamped before the request is sent, so Update won't repeat it while the reply is
        // pending.
        lastHelpRequestsTime = Helpers.GetCurrentTime();

        // Builds a comma-joined list of game-server friend ids, such as "12,40"; with no friends
        // the string is empty.
        var friendIds = userFriends.Select(userFriend => userFriend["id"].i.ToString()).ToList();

        ServerActions.GetHelpRequests(string.Join(",", friendIds.ToArray()), downloadHandler =>
        {
            var json = new JSONObject(downloadHandler.text);

            // Only the player's own requests keep the server order. The other three lists are
            // sorted by "exp", highest first.
            myHelpRequests = json["my_help_requests"].list;
            helpsToMe = json["helps_to_me"].list.OrderByDescending(userFriend => userFriend["exp"].i).ToList();
            friendsHelpRequests = json["friend_help_requests"].list.OrderByDescending(userFriend => userFriend["exp"].i).ToList();
            helpRewards = json["help_rewards"].list.OrderByDescending(userFriend => userFriend["exp"].i).ToList();

            var facebookIds = new List<string>();
            // Collects the Facebook ids of every listed user who has one, so their names and
            // pictures can be fetched; users without a Facebook id are skipped.
            facebookIds.AddRange(helpsToMe.Where(userFriend => !userFriend["facebook_id"].IsNull).Select(userFriend => userFriend["facebook_id"].i.ToString()).ToList());
            facebookIds.AddRange(friendsHelpRequests.Where(userFriend => !userFriend["facebook_id"].IsNull).Select(userFriend => userFriend["facebook_id"].i.ToString()).ToList());
            facebookIds.AddRange(helpRewards.Where(userFriend => !userFriend["facebook_id"].IsNull).Select(userFriend => userFriend["facebook_id"].i.ToString()).ToList());
            getFacebookUsersInfo(facebookIds, () =>
            {
            });

            // GUI indicators are refreshed only once the GUI reports ready.
            if (GUI.IsReady)
            {
                GUI.UpdateIndicators();
            }
        });
    }

	public void GetFriends(System.Action callback, bool forced = false)
    {
        lastFriendsTime = Helpers.GetCurrentTime();
        // Facebook friends are used only when the SDK is initialized, the player is logged in, and
        // either a Facebook id is stored or the call is forced. Otherwise the server is asked
        // without Facebook ids.
        if (FB.IsInitialized && FB.IsLoggedIn && (GameState.Instance.FacebookIdIsSet || forced))
        {
            FB.API("/me/friends", HttpMethod.GET, result =>
            {
                var json = new JSONObject(result.RawResult);

                // The list is rebuilt from scratch on each reply. Ids are deduplicated, and a
                // reply without a non-empty "data" array leaves the list empty.
                userFacebookFriends = new List<string>();
                if (json.keys.Contains("data") && json["data"].IsArray && json["data"].Count > 0)
                {
                    for (var i = 0; i < json["data"].list.Count; i++)
                    {
                        if (!userFacebookFriends.Contains(json["data"].list[i]["id"].str))
                        {
                            userFacebookFriends.Add(json["data"].list[i]["id"].str);
                        }
                    }
                }

                // An empty Facebook list is sent as null rather than as an empty string.
                GetServerFriends(userFacebookFriends.Count <= 0  ? null : string.Join(",", userFacebookFriends.ToArray()), callback);
            });
        }
        else
        {
            GetServerFriends(null, callback);
        }
    }

    private void GetServerFriends(string facebookFriendsIds, System.Action callback)
    {
        // The server reply replaces all four friend lists. Facebook profiles are then fetched, and
        // the caller's callback runs after that fetch finishes.
        ServerActions.GetFriendsInformation(facebookFriendsIds, downloadHandler =>
        {
            var json = new JSONObject(downloadHandler.text);

            userFriends = json["user_friends"].list.OrderByDescending(userFriend => userFriend["exp"].i).ToList();
            randomFriends = json["random_friends"].list.OrderByDescending(userFriend => userFriend["exp"].i).ToList();
            outRequests = json["out_requests"].list.OrderByDescending(userFriend => userFriend["exp"].i).ToList();
            inRequests = json["in_requests"].list.OrderByDescending(userFriend => userFriend["exp"].i).ToList();

            var facebookIds = new List<string>();
            facebookIds.AddRange(userFriends.Where(userFriend => !userFriend["facebook_id"].IsNull).Select(userFriend => userFriend["facebook_id"].i.ToString()).ToList());
            facebookIds.AddRange(randomFriends.Where(userFriend => !userFriend["facebook_id"].IsNull).Select(userFriend => userFriend["facebook_id"].i.ToString()).ToList());
            getFacebookUsersInfo(facebookIds, callback);

            // Refreshing help requests here means the request uses the friend ids that just
            // arrived, and it also resets the help-request timer.
            GetHelpRequests();
        });
    }

    private void getFacebookUsersInfo(List<string> facebookIds, System.Action callback)
    {
        if (FB.IsInitialized && FB.IsLoggedIn)
        {
            // The player's own id is appended so that their own profile and picture are fetched in
            // the same Graph request. The caller's list is modified in place.
            facebookIds.Add(AccessToken.CurrentAccessToken.UserId);
            // A single Graph call with ?ids=a,b,c returns an object keyed by each requested id,
            // holding only the id, first name and picture fields.
            FB.API("/?ids=" + string.Join(",", facebookIds.ToArray()) + "&fields=id,first_name,picture", HttpMethod.GET, friendsResult =>
            {
                var friendsJson = new JSONObject(friendsResult.RawResult);

                if (friendsJson.IsObject)
                {
                    for (var j = 0; j < friendsJson.keys.Count; j++)
                    {
                        var friendId = friendsJson.keys[j];
                        // Ids already cached are skipped. Their pictures were requested when they
                        // were first added.
                        if (!facebookInfo.ContainsKey(friendId))
                        {
                            facebookInfo.Add(friendId, friendsJson[friendId]);
                            // Started by method name, which passes the profile object as the
                            // coroutine's single argument.
                            StartCoroutine("getFacebookProfilePicture", friendsJson[friendId]);
                        }
                    }
                }

                // The callback runs once the reply arrives, whatever its shape. Picture downloads
                // may still be in progress at that point.
                callback();
            });
        }
        else
        {
            // Without a Facebook session the callback runs at once, and nothing is fetched or
            // cached.
            callback();
        }
    }

    IEnumerator getFacebookProfilePicture(JSONObject userInfo)
    {
        // Backslashes are stripped from the picture URL before the download starts.
        using (var www = UnityWebRequest.GetTexture(userInfo["picture"]["data"]["url"].str.Replace("\\", string.Empty)))
        {
            yield return www.Send();
            // The sprite is stored only if the download succeeded and the profile is still known
            // when it ends.
            if (!www.isError && facebookInfo.ContainsKey(userInfo["id"].str))
            {
                var texture = DownloadHandlerTexture.GetContent(www);
                // The sprite spans the whole texture and has its pivot at the bottom-left corner.
                facebookPictures.Add(userInfo["id"].str, Sprite.Create(DownloadHandlerTexture.GetContent(www), new Rect(0f, 0f, texture.width, texture.height), new Vector2(0f, 0f)));
            }
        }
    }

    /// <summary>
    /// Tries to fill the short and long notification slots with one event. The event must finish
    /// inside a slot's window, and its finish hour must be from 8 to 22. Returns true once both
    /// slots are filled, which tells the callers' loops to stop.
    /// </summary>
    private bool CheckNotifications(int finishTime, string title, string message)
    {
        if (_shortNotificationPlanned && _longNotificationPlanned)
        {
            return true;
        }

        var currentTime = Helpers.GetCurrentTime();

        if (!_shortNotificationPlanned)
        {
            // Example: an event finishing 2 hours from now at 14:00 fits the short window and is
            // planned. The same event at 02:00 fails the hour check and leaves the slot open.
            if (finishTime >= currentTime + NOTIFICATION_INTERVAL_SHORT_MINIMUM 
                && finishTime <= currentTime + NOTIFICATION_INTERVAL_SHORT_MAXIMUM)
            {
                var finishDateTime = finishTime.UnixTimeStampToDateTime();
                if (finishDateTime.Hour < 23 && finishDateTime.Hour > 7)
                {
                    // The delay is the remaining seconds until the finish time.
                    NotificationManager.SendWithAppIcon(TimeSpan.FromSeconds(finishTime - currentTime), title, message, Color.white, NotificationIcon.Bell);
                    _shortNotificationPlanned = true;
                }
            }
        }

        if (!_longNotificationPlanned)
        {
            // Example: an event 5 hours away at 18:00 fits the long window, which spans 3 to 7
            // hours ahead.
            if (finishTime >= currentTime + NOTIFICATION_INTERVAL_LONG_MINIMUM
                && finishTime <= currentTime + NOTIFICATION_INTERVAL_LONG_MAXIMUM)
            {
                var finishDateTime = finishTime.UnixTimeStampToDateTime();
                if (finishDateTime.Hour < 23 && finishDateTime.Hour > 7)
                {
                    NotificationManager.SendWithAppIcon(TimeSpan.FromSeconds(finishTime - currentTime), title, message, Color.white, NotificationIcon.Bell);
                    _longNotificationPlanned = true;
                }
            }
        }

        return _shortNotificationPlanned && _longNotificationPlanned;
    }

    void OnApplicationPause()
    {
        // Pausing does the same work as quitting, so notifications and the save are also handled
        // when the app is only sent to the background.
        DoQuittingJobs();
    }

    void OnApplicationQuit()
    {
        DoQuittingJobs();
    }

    void DoQuittingJobs()
    {
        // A building still being placed in edit mode is discarded before anything else runs.
        if (GUI.currentGameMode == MainGUI.MODE_EDIT)
        {
            GUI.DiscardBuilding();
        }

        // Earlier plans are cancelled and both slots cleared, so each pause or quit replans from
        // the current state.
        NotificationManager.CancelAll();
        _shortNotificationPlanned = false;
        _longNotificationPlanned = false;

        #region Plan notifications
        // Categories are checked in a fixed order: seeds, trees, buildings, animals, extensions,
        // boats, crafts, orders, then the daily bonus. Because only two slots exist, earlier
        // categories take them first.
        foreach (var userSeed in GameState.Instance.seedsHolder.list)
        {
            if (CheckNotifications(
                    userSeed.finishTime,
                    LanguageManager.Instance.GetTextValue("notification_title"),
                    GameConfiguration.GetTranslation(GameConfiguration.GetItem(userSeed.seedId).notification.ToString())))
            {
                break;
            }
        }

        foreach (var userTree in GameState.Instance.treesHolder.list)
        {
            // Trees whose reward list is empty for their current grow count are skipped. This
            // keeps GetValuableItemId from being called with an empty reward list.
            if (GameConfiguration.GetTreeReward(GameState.Instance.buildingsHolder.dict[userTree.userBuildingId].building_id, userTree.growCount).Count == 0)
            {
                continue;
            }

            if (CheckNotifications(
                userTree.finishTime, 
                LanguageManager.Instance.GetTextValue("notification_title"),
                GameConfiguration.GetTranslation(GameConfiguration.GetItem(Helpers.GetValuableItemId(GameConfiguration.GetTreeReward(GameState.Instance.buildingsHolder.dict[userTree.userBuildingId].building_id, userTree.growCount))).notification.ToString())))
            {
                break;
            }
        }

        foreach (var userBuilding in GameState.Instance.buildingsHolder.list)
        {
            if (CheckNotifications(
                    userBuilding.finish_time,
                    LanguageManager.Instance.GetTextValue("notification_title"),
                    LanguageManager.Instance.GetTextValue("notification_building_completed")))
            {
                break;
            }
        }

        foreach (var userBuilding in GameState.Instance.buildingsHolder.list)
        {
            if (userBuilding.configuration.type == BuildingConfiguration.BUILDING_TYPE_ANIMALS)
            {
                // A building of animal type that isn't placed as an AnimalBuilding yields null
                // from the cast and is skipped.
                var animalBuilding = location.PlacedBuildings[userBuilding] as AnimalBuilding;
                if (animalBuilding != null)
                {
                    foreach (var animal in animalBuilding.animals)
                    {
                        if (CheckNotifications(
                                animal.userAnimal.finish_time,
                                LanguageManager.Instance.GetTextValue("notification_title"),
                                GameConfiguration.GetTranslation(GameConfiguration.GetAnimal(animal.userAnimal.animal_id).notification.ToString())))
                        {
                            // This break only leaves the animal loop. The outer loop keeps going,
                            // but CheckNotifications returns true at once when both slots are
                            // full.
                            break;
                        }
                    }
                }
            }
        }

        foreach (var userExtensions in GameState.Instance.extensionsHolder.list)
        {
            if (CheckNotifications(
                userExtensions.finishTime,
                LanguageManager.Instance.GetTextValue("notification_title"),
                LanguageManager.Instance.GetTextValue("notification_extension_completed")))
            {
                break;
            }
        }

        foreach (var userBoat in GameState.Instance.boatsHolder.list)
        {
            if (CheckNotifications(
                    userBoat.finish_time,
                    LanguageManager.Instance.GetTextValue("notification_title"),
                    LanguageManager.Instance.GetTextValue("notification_boat_returned")))
            {
                break;
            }
        }

        foreach (var userBuilding in GameState.Instance.buildingsHolder.list)
        {
            foreach (var userCraft in userBuilding.crafts)
            {
                if (CheckNotifications(
                        userCraft.finish_time,
                        LanguageManager.Instance.GetTextValue("notification_title"),
                        GameConfiguration.GetTranslation(userBuilding.configuration.notification.ToString())))
                {
                    // As with animals, this break only ends the craft loop for the current
                    // building.
                    break;
                }
            }
        }

        foreach (var userOrder in GameState.Instance.ordersHolder.list)
        {
            if (CheckNotifications(
                    userOrder.cancel_finish_time,
                    LanguageManager.Instance.GetTextValue("notification_title"),
                    LanguageManager.Instance.GetTextValue("notification_new_order")))
            {
                break;
            }
        }
        #endregion

        // The daily bonus is checked last, and its result isn't needed because no loop follows.
        CheckNotifications(
            GameState.Instance.NextDailyBonusAt, 
            LanguageManager.Instance.GetTextValue("notification_title"), 
            LanguageManager.Instance.GetTextValue("notification_daily"));

		// Return notifications
	    var currentTime = Helpers.GetCurrentTime();
	    // The five return reminders are scheduled on every run, separately from the two slots.
	    // Example: quitting at 23:30 schedules the first reminder for 20:00 the next day, 20.5
	    // hours later.
	    var date1 = DateTime.Now.AddDays(NOTIFICATION_DAY_1);
		// The reminder time is the start of the given hour on that date, converted with
		// Helpers.LocalTimeToUnixTime. The delay is its difference from the current time.
		var time1 = Helpers.LocalTimeToUnixTime(new DateTime(date1.Year, date1.Month, date1.Day, NOTIFICATION_DAY_1_HOURS, 0, 0, 0));
		NotificationManager.SendWithAppIcon(TimeSpan.FromSeconds(time1 - currentTime), LanguageManager.Instance.GetTextValue("notification_title"), LanguageManager.Instance.GetTextValue("notification_return_day1"), Color.white, NotificationIcon.Bell);

		var date2 = DateTime.Now.AddDays(NOTIFICATION_DAY_2);
		var time2 = Helpers.LocalTimeToUnixTime(new DateTime(date2.Year, date2.Month, date2.Day, NOTIFICATION_DAY_2_HOURS, 0, 0, 0));
		NotificationManager.SendWithAppIcon(TimeSpan.FromSeconds(time2 - currentTime), LanguageManager.Instance.GetTextValue("notification_title"), LanguageManager.Instance.GetTextValue("notification_return_day2"), Color.white, NotificationIcon.Bell);

		var date3 = DateTime.Now.AddDays(NOTIFICATION_DAY_3);
		var time3 = Helpers.LocalTimeToUnixTime(new DateTime(date3.Year, date3.Month, date3.Day, NOTIFICATION_DAY_3_HOURS, 0, 0, 0));
		NotificationManager.SendWithAppIcon(TimeSpan.FromSeconds(time3 - currentTime), LanguageManager.Instance.GetTextValue("notification_title"), LanguageManager.Instance.GetTextValue("notification_return_day3"), Color.white, NotificationIcon.Bell);

		var date4 = DateTime.Now.AddDays(NOTIFICATION_DAY_4);
		var time4 = Helpers.LocalTimeToUnixTime(new DateTime(date4.Year, date4.Month, date4.Day, NOTIFICATION_DAY_4_HOURS, 0, 0, 0));
		NotificationManager.SendWithAppIcon(TimeSpan.FromSeconds(time4 - currentTime), LanguageManager.Instance.GetTextValue("notification_title"), LanguageManager.Instance.GetTextValue("notification_return_day4"), Color.white, NotificationIcon.Bell);

		var date5 = DateTime.Now.AddDays(NOTIFICATION_DAY_5);
		var time5 = Helpers.LocalTimeToUnixTime(new DateTime(date5.Year, date5.Month, date5.Day, NOTIFICATION_DAY_5_HOURS, 0, 0, 0));
		NotificationManager.SendWithAppIcon(TimeSpan.FromSeconds(time5 - currentTime), LanguageManager.Instance.GetTextValue("notification_title"), LanguageManager.Instance.GetTextValue("notification_return_day5"), Color.white, NotificationIcon.Bell);

		// The exit save is skipped after an error, on reset, in edit mode, or at a neighbour's
		// farm. Only the remaining case saves, passing true to saveGameState.
		if (wasError)
		{
			Debug.Log("There was an error, close without saving");
		}
		else
			if (reset)
		{
			Debug.Log("Reset app");
		}
		else
			if (GUI.currentGameMode == MainGUI.MODE_EDIT)
		{
			Debug.Log("It was edit mode");
		}
		else
			if (instance.atFriendsFarm)
		{
			Debug.Log("At neighbour");
		}
		else
		{
            GameState.Instance.saveGameState(true);
			Debug.Log("GameState saved");
			Debug.Log("Application ending after " + Time.time + " seconds");
		}
	}

    public bool TutorialIsActive
    {
        get
        {
            // Reports whether the tutorial engine has any working tutorials.
            return TutorialEngine.HasWorkingTutorials;
        }
    }

    public bool IsReady
    {
        get
        {
            return _isReady;
        }
    }

    /// <summary>
    /// Requires this manager's own Start flag, plus a background and a GUI that both exist and
    /// report ready.
    /// </summary>
    public void CheckReady()
    {
        if (IsReady && background != null && background.IsReady && GUI != null && GUI.IsReady)
        {
            OnReady();
        }
    }

    public void OnReady()
    {
        #region Purchases init
        // Each item pack becomes a consumable product whose store id is the pack id as a string,
        // with google_id as its id on Google Play. ProcessPurchase relies on this mapping to find
        // packs again.
        var builder = ConfigurationBuilder.Instance(StandardPurchasingModule.Instance());
        var itemPacks = GameConfiguration.itemPackConfiguration.list;
        foreach (var itemPack in itemPacks)
        {
            builder.AddProduct(itemPack.id.ToString(), ProductType.Consumable,
                new IDs
                {
                    {
                        itemPack.google_id,
                        "GooglePlay"
                    }
                });
        }

        // This manager is the store listener, so OnInitialized or OnInitializeFailed follows once
        // initialization ends.
        UnityPurchasing.Initialize(this, builder);
        #endregion

        // Requests an offer wall and a rewarded video, with completion and reward notices turned
        // off, so FyberVideo can be filled through OnAdAvailable.
        FyberPlugin.OfferWallRequester.Create().Request();
        FyberPlugin.RewardedVideoRequester.Create().NotifyUserOnCompletion(false).WithVirtualCurrencyRequester(FyberPlugin.VirtualCurrencyRequester.Create().NotifyUserOnReward(false)).Request();

        // Preloads rewarded videos at the two Chartboost locations used here.
        Chartboost.cacheRewardedVideo(CBLocation.locationFromName("CrossPromo"));
        Chartboost.cacheRewardedVideo(CBLocation.Default);

        AdsChest.CheckConditions();

        GUI.CheckActions();

        // When a daily bonus is due, the tutorial starts only after the bonus window closes.
        // Otherwise it starts at once.
        if (DailyBonusWindow.CanTakeDailyBonus())
        {
            GUI.showWindow("DailyBonusWindow", null, () =>
            {
                TutorialEngine.Start();
                TutorialEngine.Process();
            });
        }
        else
        {
            TutorialEngine.Start();
            TutorialEngine.Process();
        }

        Debug.Log("Ready for action");
        Debug.Log(LanguageManager.Instance.CurrentlyLoadedCulture.englishName);
        Debug.Log("Push Token: " + AppMetricaPush.Instance.Token);

        GameState.Instance.CheckCanceledOrders(() => { });

        OrdersGenerator.CheckCount();

        BoatsGenerator.CheckBoats();

        GUI.UpdateIndicators();

        GUI.DiaryButton.transform.Find("Diary_Button_Book").gameObject.SetActive(true);
        GUI.DiaryButton.transform.Find("Diary_Button_Hero").gameObject.SetActive(false);

        GUI.UpdateDiaryIndicator();

        {
            var userLevel = GameState.Instance.getUserLevel(-1, false);

	        // The flying chest is hidden at a neighbour's farm or below its start level.
	        if (instance.atFriendsFarm || userLevel < FlyingChest.CHEST_FLY_START_LEVEL)
			{
				GUI.FlyingChest.SetActive(false);
			}

			// Background music starts here only after the first tutorial quest is done.
			if(instance.TutorialEngine.IsQuestCompleted("Tutorial_00"))
            {
                GameObject.Find("SoundPlayer").GetComponent<SoundPlayer>().currentBackground.Play();
            }

            GUI.UpdateGUIButtons();

            // Any open friend visit window is closed, with true passed to closeWindow.
            GUI.Windows["FriendVisitWindow"].GetComponent<Window>().closeWindow(true);
		}
    }

    /// <summary>
    ///     Called when Unity IAP is ready to make purchases.
    /// </summary>
    public void OnInitialized(IStoreController controller, IExtensionProvider extensions)
    {
        // Kept for later purchase calls; both stay null until this callback runs.
        StoreController = controller;
        StoreExtensions = extensions;

        foreach (var item in controller.products.all)
        {
        }
    }

    /// <summary>
    ///     Called when Unity IAP encounters an unrecoverable initialization error.
    ///     Note that this will not be called if Internet is unavailable; Unity IAP
    ///     will attempt initialization until it becomes available.
    /// </summary>
    public void OnInitializeFailed(InitializationFailureReason error)
    {
    }

    /// <summary>
    ///     Called when a purchase completes.
    ///     May be called at any time after OnInitialized().
    /// </summary>
    public PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs e)
    {
        // Receipts are checked with the local cross-platform validator against the app's bundle
        // identifier. A receipt that throws IAPSecurityException grants nothing.
        var validPurchase = true;
        var productIds = new List<string>();
        CrossPlatformValidator validator =
            new CrossPlatformValidator(
            GooglePlayTangle.Data(),
            AppleTangle.Data(),
            Application.bundleIdentifier);
        try
        {
            var result = validator.Validate(e.purchasedProduct.receipt);
            Debug.Log("Receipt is valid. Contents:");
            foreach (IPurchaseReceipt productReceipt in result)
            {
                // Each product id is an item pack id in string form, matching the product ids
                // registered in OnReady.
                productIds.Add(productReceipt.productID);
                Debug.Log(productReceipt.productID);
                Debug.Log(productReceipt.purchaseDate);
                Debug.Log(productReceipt.transactionID);
            }
        }
        catch (IAPSecurityException)
        {
            Debug.Log("Invalid receipt, not unlocking content");
            validPurchase = false;
        }

        if (validPurchase)
        {
            foreach (var id in productIds)
            {
                // Ids without any configured pack result are ignored.
                if (GameConfiguration.itemPackResultConfiguration.list.Any(itemPackResult => itemPackResult.item_pack_id.ToString() == id))
                {
                    // Grants every result row for the pack, with "Bank" and the numeric pack id
                    // passed to AddItems.
                    GameState.Instance.AddItems<ItemPackResultConfiguration>(GameConfiguration.itemPackResultConfiguration.list.Where(itemPackResult => itemPackResult.item_pack_id.ToString() == id).ToList(), "Bank", Convert.ToInt32(id), false);

                    // Pay totals are kept in hundredths of the first cost row's item_count.
                    // Example: an item_count of 1.99 adds 199.
                    GameState.Instance.PaySum += Mathf.RoundToInt(GameConfiguration.itemPackCostConfiguration.list.Where(itemPackCost => itemPackCost.item_pack_id.ToString() == id).ToList()[0].item_count * 100);
                    GameState.Instance.PayCount += 1;

                    // Tracks the same hundredths value with the store's currency code. The label
                    // is "Crystal" when the first result's item_id is 3 and "Coins" otherwise, and
                    // the pack is tagged "Bank" when action_type is 0 and "Action" otherwise.
                    AnalyticsProcessor.TrackPurchase(e.purchasedProduct.metadata.isoCurrencyCode, Mathf.RoundToInt(GameConfiguration.itemPackCostConfiguration.list.Where(itemPackCost => itemPackCost.item_pack_id.ToString() == id).ToList()[0].item_count * 100), GameConfiguration.itemPackResultConfiguration.list.Where(itemPackResult => itemPackResult.item_pack_id.ToString() == id).ToList()[0].item_id == 3 ? "Crystal" : "Coins", GameConfiguration.itemPackConfiguration.list.Where(itemPack => itemPack.id.ToString() == id).ToList()[0].action_type == 0 ? "Bank" : "Action", id);
                }
            }
        }

        // Complete is returned on both the valid and the invalid path, so the store finishes the
        // transaction either way.
        return PurchaseProcessingResult.Complete;
    }

    /// <summary>
    ///     Called when a purchase fails.
    /// </summary>
    public void OnPurchaseFailed(Product i, PurchaseFailureReason p)
    {
    }

    void OnAdAvailable(Ad ad)
    {
        Debug.Log("Fyber OnAdAvailable");
        // Only rewarded videos are kept. Storing one lets the ads chest recheck whether it can be
        // offered.
        if (ad.AdFormat == AdFormat.REWARDED_VIDEO)
        {
            Debug.Log("Fyber Has Rewarded Video");
            FyberVideo = ad;
            AdsChest.CheckConditions();
        }
    }

    void OnAdNotAvailable(AdFormat adFormat)
    {
        Debug.Log("Fyber OnAdNotAvailable");
        if (adFormat == AdFormat.REWARDED_VIDEO)
        {
            FyberVideo = null;
        }
    }

    void OnRequestFail(RequestError error)
    {
        Debug.Log("Fyber OnRequestError: " + error.Description);
        // Every failed request is followed straight away by a new rewarded video request with the
        // same options.
        FyberPlugin.RewardedVideoRequester.Create().NotifyUserOnCompletion(false).WithVirtualCurrencyRequester(FyberPlugin.VirtualCurrencyRequester.Create().NotifyUserOnReward(false)).Request();
    }

    /// <summary>
    /// The flags are set only when the setting was on, so the restore in OnAdFinished turns back on
    /// only what the ad turned off; the restore clears them again for later ads.
    /// </summary>
    void OnAdStarted(Ad ad)
    {
        if (ad.AdFormat == AdFormat.REWARDED_VIDEO)
        {
            Debug.Log("Rewarded video started");
            // A video that is playing can't be shown again, so the stored ad is cleared.
            FyberVideo = null;


            if (GameState.Instance.SoundsEnabled)
            {
                SoundEnabledBeforeAd = true;
                SoundPlayer.instance.SetSoundsEnabled(false);
            }
            if (GameState.Instance.MusicEnabled)
            {
                MusicEnabledBeforeAd = true;
                SoundPlayer.instance.SetMusicEnabled(false);
            }
        }
    }

    void OnAdFinished(AdResult result)
    {
        if (result.AdFormat == AdFormat.REWARDED_VIDEO)
        {
            Debug.Log("Rewarded video closed with result: " + result.Status + " and message: " + result.Message);
            // The next rewarded video is requested as soon as this one closes.
            FyberPlugin.RewardedVideoRequester.Create().NotifyUserOnCompletion(false).WithVirtualCurrencyRequester(FyberPlugin.VirtualCurrencyRequester.Create().NotifyUserOnReward(false)).Request();

            // The reward is given only when the status is OK and the message reports the video was
            // watched to the end.
            if (result.Status == AdStatus.OK && result.Message == "CLOSE_FINISHED")
            {
                GUI.Windows["VideoAD"].GetComponent<AdsWindow>().ShowReward();
            }

            if (SoundEnabledBeforeAd)
            {
                SoundPlayer.instance.SetSoundsEnabled(true);
                SoundEnabledBeforeAd = false;
            }
            if (MusicEnabledBeforeAd)
            {
                SoundPlayer.instance.SetMusicEnabled(true);
                MusicEnabledBeforeAd = false;
            }
        }
    }

    void OnDidCompleteRewardedVideo(CBLocation location, int reward)
    {
        // Chartboost reports completion only for finished videos, so the reward is shown right
        // away and then the audio muted in OnShouldDisplayRewardedVideo is restored.
        GUI.Windows["VideoAD"].GetComponent<AdsWindow>().ShowReward();

        if (SoundEnabledBeforeAd)
        {
            SoundPlayer.instance.SetSoundsEnabled(true);
            SoundEnabledBeforeAd = false;
        }
        if (MusicEnabledBeforeAd)
        {
            SoundPlayer.instance.SetMusicEnabled(true);
            MusicEnabledBeforeAd = false;
        }
    }

    private bool OnShouldDisplayRewardedVideo(CBLocation location)
    {
        if (GameState.Instance.SoundsEnabled)
        {
            SoundEnabledBeforeAd = true;
            SoundPlayer.instance.SetSoundsEnabled(false);
        }
        if (GameState.Instance.MusicEnabled)
        {
            MusicEnabledBeforeAd = true;
            SoundPlayer.instance.SetMusicEnabled(false);
        }

        // Muting uses the same before-ad flags as the Fyber path. Returning true lets Chartboost
        // show the video.
        return true;
    }

    public void CreateNewBuilding(BuildingConfiguration building)
    {
        // The new building is placed at the origin, selected in the background controller and
        // picked up so the player can move it. The GUI then switches to edit buttons.
        var currentBuilding = location.placeNewBuilding(building, new Vector2(0, 0));
        background.currentlySelected = currentBuilding.GetComponent<Building>();
        (currentBuilding.GetComponent<Building>()).pickUp();

        GUI.SetEditButtons();
    }

    public void changeUser(string userId, JSONObject userObject, string save, bool isNeigbour)
    {
        // Before a neighbour's farm is loaded, the player's own state is serialized into the
        // SaveHolder and their items are kept in myItemsHolder. This must happen before
        // LoadGameState replaces the state.
        if (isNeigbour)
        {
            saveHolder.save = GameState.Instance.GetSerialized();
            GameState.Instance.myItemsHolder = GameState.Instance.itemsHolder;
        }

        atFriendsFarm = isNeigbour;
        friendId = isNeigbour ? userId : null;
        friendObject = isNeigbour ? userObject : null;
        // Loads the given save without trying local data first.
        LoadGameState(save);
        // When returning home, the kept items replace those loaded from the save, and the holder
        // is cleared.
        if (!isNeigbour)
        {
            GameState.Instance.itemsHolder = GameState.Instance.myItemsHolder;
            GameState.Instance.myItemsHolder = null;
        }

        // Reloads the current scene. This manager survives through DontDestroyOnLoad, and the
        // scene's new copy destroys itself in Awake.
        SceneManager.LoadScene(SceneManager.GetActiveScene().name);
    }

    public void GoToDungeon()
    {
        SceneManager.LoadScene(DUNGEON_SCENE);
    }

    public void GoToMainScene()
    {
        SceneManager.LoadScene(MAIN_SCENE);
    }

    public void MakeActionWithDelay(int delay, Action action)
    {
        // The delay is in seconds of scaled game time. The coroutine belongs to this object, so it
        // stops if the object is disabled or destroyed.
        StartCoroutine(makeAction(delay, action));
    }

    private IEnumerator makeAction(int delay, Action action)
    {
        yield return new WaitForSeconds(delay);

        action();
    }
}
