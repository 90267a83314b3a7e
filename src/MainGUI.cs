/*
 * Runs the game's screen-level interface: it registers itself as GameManager.instance.GUI, keeps
 * windows and panels in name-keyed dictionaries, and switches between three root objects for
 * normal play, building editing and start-map editing. Awake builds the registries and caches HUD
 * objects, and Start wires the edit buttons and event listeners, then sets IsReady and calls
 * GameManager.CheckReady. Windows open through showWindow or QueueWindow, and OnWindowClose opens
 * queued windows one at a time, turning the overlay off once none is visible. The experience bar
 * fills through UpdateExpBar, which on a level-up stores a callback that onExpBarFillComplete
 * runs. Toolbar and building indicators are recomputed by UpdateIndicators from game state.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Facebook.MiniJSON;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using Debug = UnityEngine.Debug;
using ProgressBar;
using UnityEngine.SceneManagement;

/// <summary>
/// Основной скрипт игрового интерфейса
/// </summary>
public class MainGUI : MonoBehaviour
{
    /// <summary>
    /// Mode ids stored in currentGameMode; setMode acts on these three values and ignores any
    /// other.
    /// </summary>
    public const int MODE_NORMAL = 1;
    public const int MODE_EDIT = 2;
    public const int MODE_STARTMAP_EDIT = 3;
    /// <summary>
    /// Keys into Panels; they must match the GameObject names of entries in PanelsCollection,
    /// because Awake keys panels by name.
    /// </summary>
    public const string BOTTOM_ITEMS_PANEL = "BottomItemsPanel";
    public const string CRAFT_PANEL = "Craft";

    [Header("Modes objects")]
    public GameObject normalMode;
    public GameObject editorMode;
    public GameObject editStartMode;
    public GameObject backgroundOverlay;

    /// <summary>
    /// Set by setMode; when true, SetEditButtons shows the shop layout and ApplyBuilding charges
    /// for the selected building before placing it.
    /// </summary>
    [HideInInspector]
    public bool editFromShop = false;

    [Header("Game Objects")]
    public GameObject FlyingChest;
    public GameObject AdsChest;
    public GameObject DiaryButton;
    public GameObject FlyStorage;
    public GameObject TutorialArrow;
    public GameObject DialogPanel;
    public GameObject TutorialPopup;
    public GameObject Comix1;
    public GameObject Comix2;
    public GameObject Comix3;
    public GameObject Comix0;
    public GameObject[] NonBlockableButtons;

    /// <summary>
    /// Awake keys each window by its GameObject name, so two windows with the same name make
    /// Dictionary.Add throw there.
    /// </summary>
    public GameObject[] WindowsCollection;
    [HideInInspector]
    public GameObject CurrentVisibleWindow;

    public GameObject[] PanelsCollection;
    public GameObject timerIndicators;

    [Header("Indicators")]
    public ButtonIndicator FriendsIndicator;
    public ButtonIndicator BoatsIndicator;
    public ButtonIndicator OrdersIndicator;
    public ButtonIndicator DiaryIndicator;
    public ButtonIndicator ShopIndicator;
    public SuperHeroIndicator SuperHeroIndicator;

    /// <summary>
    /// CanHidePanels lets panels hide only when this is true and AnyGUIElementIsDragged is false.
    /// </summary>
    [HideInInspector]
    public bool AnyPanelIsActiveOnTouchDown = false;
    [HideInInspector]
    public bool AnythingWasTouchedOnTouchDown = false;
    [HideInInspector]
    public bool AnyGUIElementIsDragged = false;

    [HideInInspector] 
    public Draggable CurrentDraggable = null;

    /// <summary>
    /// Experience value the bar shows; UpdateExpBar rereads it from game state only on initial
    /// calls and otherwise adds expCount to it.
    /// </summary>
    [HideInInspector]
    public int CurrentExpBarValue = 0;

    [HideInInspector]
    public int currentGameMode = MODE_NORMAL;

    [HideInInspector]
    public Dictionary<string, GameObject> Windows = new Dictionary<string, GameObject>();

    [HideInInspector]
    public Dictionary<string, GameObject> Panels = new Dictionary<string, GameObject>();

    /// <summary>
    /// FIFO of windows requested through QueueWindow while another window was visible;
    /// OnWindowClose shows them in order.
    /// </summary>
    private List<WindowsQueueElement> _windowsQueue = new List<WindowsQueueElement>();
    private GameObject _expBar;
    /// <summary>
    /// Level-up actions stored by UpdateExpBar; onExpBarFillComplete runs it, and it stays assigned
    /// until a later level-up replaces it.
    /// </summary>
    private Action _expBarCompleteCallback;
    private Text _moneyLabel;
    private Text _crystalsLabel;
    private Text _ticketsLabel;
    private GameObject _bottomGUI;
    private GameObject _actionBadge;
    private GameObject _heroQuestIndicator;

    [Header("Edit Controls")]
    public Button buttonSave;
    public Button buttonRotate;
    public Button buttonHide;
    public Button buttonCancel;
    public Button buttonEnd;
    public Text buildingName;
    public Text selectBuildingText;

    [Header("Long tap")]
    public LongTapArrow longTapArrow;

    /// <summary>
    /// Starts true but Awake sets it false; CheatClick toggles it together with the ServiceButtons
    /// object.
    /// </summary>
    [HideInInspector]
    public bool CheatsEnabled = true;
    [HideInInspector]
    public Action OnCloseAllWindows = null;
    [HideInInspector]
    public bool IsReady = false;
    [HideInInspector]
    public int CheatClicksCount = 0;

    [Header("Hide Elements")]
    public GameObject friend;
    public GameObject actions;
    public GameObject leftSidebar;

    [Header("Bottom Buttons")]
    public Button editorButton;
    public Button boatButton;
    public Button truckButton;
    public Button diaryButton;
    public Button shopButton;
    public Button homeButton;

    public MainGUI()
    {
    }

    private void Awake()
    {
        // Registers before anything else so the rest of the game, and this class's own calls
        // through GameManager.instance.GUI, reach this instance; GameManager.instance must already
        // exist.
        GameManager.instance.GUI = this;

        for (int i = 0; i < WindowsCollection.Length; i++)
        {
            // Keying by name lets showWindow, IsWindowVisible and the other lookups take a plain
            // string.
            Windows.Add(WindowsCollection[i].name, WindowsCollection[i]);
        }

        for (int i = 0; i < PanelsCollection.Length; i++)
        {
            Panels.Add(PanelsCollection[i].name, PanelsCollection[i]);
            // Хак для вызова Awake у панелей
            PanelsCollection[i].SetActive(true);
            // Deactivating right after leaves every panel hidden at start; the Show methods below
            // activate a panel again when needed.
            PanelsCollection[i].SetActive(false);
        }

        // GameObject.Find only returns active objects, so the NormalMode hierarchy must be active
        // when Awake runs; the transform.Find lookups below also find inactive children of this
        // object.
        _expBar = GameObject.Find("NormalMode/ExpProgress");
        _moneyLabel = GameObject.Find("NormalMode/CoinsCounter/Text").GetComponent<Text>();
        _crystalsLabel = GameObject.Find("NormalMode/CrystalsCounter/Text").GetComponent<Text>();
        _ticketsLabel = transform.Find("NormalMode/TicketsCounter/Text").GetComponent<Text>();
        _bottomGUI = GameObject.Find("NormalMode/BottomGUI");
        _actionBadge = transform.Find("NormalMode/Actions/Cascade").gameObject;
        _heroQuestIndicator = transform.Find("NormalMode/LeftSidebar/QuestIndicator").gameObject;

        // Service buttons and cheats start off; CheatClick can turn both back on.
        transform.Find("ServiceButtons").gameObject.SetActive(false);
        CheatsEnabled = false;
    }

    // Use this for initialization
    void Start()
    {
        // Same activate-then-deactivate pass as for panels, done in Start; it leaves every window
        // closed, so AnyWindowIsVisible is false when the first window opens.
        for (int i = 0; i < WindowsCollection.Length; i++)
        {
            WindowsCollection[i].SetActive(true);
            WindowsCollection[i].SetActive(false);
        }

        // Normal mode is set before the overlay is hidden so the game starts with the normal HUD
        // and no dimmed background.
        setMode(MODE_NORMAL);
        backgroundOverlay.SetActive(false);

        // These lookups by child name under editorMode replace whatever buttons were assigned in
        // the inspector.
        buttonSave = Helpers.getChildByName(editorMode, "ButtonSave").GetComponent<Button>();
        buttonRotate = Helpers.getChildByName(editorMode, "ButtonRotate").GetComponent<Button>();
        buttonHide = Helpers.getChildByName(editorMode, "ButtonHide").GetComponent<Button>();
        buttonCancel = Helpers.getChildByName(editorMode, "ButtonCancel").GetComponent<Button>();
        buttonEnd = Helpers.getChildByName(editorMode, "ButtonEnd").GetComponent<Button>();
        buildingName = Helpers.getChildByName(editorMode, "Name").GetComponent<Text>();
        selectBuildingText = Helpers.getChildByName(editorMode, "SelectBuildingText").GetComponent<Text>();

        GameObject startMapButtonEnd = Helpers.getChildByName(editStartMode, "SaveButton");
        // Start-map edit buttons are wired directly to game-state and background methods; only
        // AddButton goes through this class, opening ShopWindow.
        startMapButtonEnd.GetComponent<Button>().onClick.AddListener(GameState.Instance.saveToStartBuildings);

        GameObject startMapButtonDelete = Helpers.getChildByName(editStartMode, "DeleteButton");
        startMapButtonDelete.GetComponent<Button>().onClick.AddListener(GameManager.instance.background.deleteCurrentBuilding);

        GameObject startMapButtonPlace = Helpers.getChildByName(editStartMode, "PlaceButton");
        startMapButtonPlace.GetComponent<Button>().onClick.AddListener(GameManager.instance.background.placeCurrentBuilding);

        GameObject startMapButtonRotate = Helpers.getChildByName(editStartMode, "RotateButton");
        startMapButtonRotate.GetComponent<Button>().onClick.AddListener(GameManager.instance.background.rotateCurrentBuilding);

        GameObject startMapButtonShop = Helpers.getChildByName(editStartMode, "AddButton");
        startMapButtonShop.GetComponent<Button>().onClick.AddListener(() => {
            showWindow("ShopWindow");
        });

        // The initial call reads experience from game state and writes the level label directly,
        // with no level-up animation.
        UpdateExpBar(true);

        // Each counter subscribes to changes of its own item and is then filled once immediately,
        // since the listener only fires on later changes.
        EventManager.StartListening("EventManager.ItemCountChanged." + ItemConfiguration.ITEM_MONEY, onMoneyChanged);
        onMoneyChanged();

        EventManager.StartListening("EventManager.ItemCountChanged." + ItemConfiguration.ITEM_DIAMONDS, onCrystalsChanged);
        onCrystalsChanged();

        EventManager.StartListening("EventManager.ItemCountChanged." + ItemConfiguration.ITEM_TICKET, onTicketsChanged);
        onTicketsChanged();

        // Indicators are recomputed on any item count change and on order updates, because orders,
        // boats and the warehouse depend on what the player holds.
        EventManager.StartListening("EventManager.ItemCountChanged", UpdateIndicators);
        EventManager.StartListening("EventManager.OrdersUpdated", UpdateIndicators);
        // Computes the indicators once at start, as the listeners above fire only on later events.
        UpdateIndicators();

        // Readiness is reported only after every listener and button above is wired, so
        // GameManager.CheckReady never sees a half-set-up GUI.
        IsReady = true;
        GameManager.instance.CheckReady();
    }

    // Update is called once per frame
    void Update()
    {
        // Refreshing every frame keeps the action countdown text ticking; each call filters the
        // whole actions list again.
        UpdateActionBadge();
    }

    /// <summary>
    /// Chooses between the visiting layout and the own-farm layout from
    /// GameManager.instance.atFriendsFarm.
    /// </summary>
    public void UpdateGUIButtons()
    {
        if (GameManager.instance.atFriendsFarm)
        {
            SetGUIForFriend();
        }
        else
        {
            SetGUIForMe();
        }
    }

    public void OnHomeButtonClick()
    {
        // Hides the friend visit window (null payload and callback), then switches back to the
        // user held in the local save holder.
        GameManager.instance.GUI.showWindow("FriendVisitWindow", false, null);
        GameManager.instance.changeUser(null, null, GameManager.instance.saveHolder.save, false);
    }

    /// <summary>
    /// Looks only at the last action in the list. When the list is empty, or the last action was
    /// already taken (get != 0) and has expired, a starting action is picked; when it expired
    /// untaken, type 4 repeats the same pack, and any other type adds the first pack in list order
    /// with action_type at least as high, a lower priority and passing restrictions. Example: last
    /// has type 2, priority 5; a pack with type 3 and priority 7 is skipped, one with type 2 and
    /// priority 3 is added. If nothing matches, nothing is added.
    /// </summary>
    public void CheckActions() {
        int currentTime = Helpers.GetCurrentTime();
        if (GameState.Instance.actionsHolder.list.Count > 0) {
            UserAction lastAction = GameState.Instance.actionsHolder.list.Last();
            // The action id must exist in the pack configuration dictionary, or the lookup throws.
            ItemPackConfiguration lastActionConfiguration = GameConfiguration.itemPackConfiguration.dict[lastAction.action_id];
            // Expiry here uses new_finish_time, while UpdateActionBadge counts down to
            // finish_time.
            if (currentTime >= lastAction.new_finish_time) {
                if (lastAction.get == 0) {
                    if (lastActionConfiguration.action_type == 4) {
                        GameState.Instance.AddAction(lastActionConfiguration);
                    } else {
                        foreach (ItemPackConfiguration itemPackConfiguration in GameConfiguration.itemPackConfiguration.list) {
                            if (itemPackConfiguration.action_type >= lastActionConfiguration.action_type && 
                                itemPackConfiguration.priority < lastActionConfiguration.priority && 
                                GameConfiguration.CheckActionRestrictions(itemPackConfiguration)) { 
                                GameState.Instance.AddAction(itemPackConfiguration);
                                break;
                            }
                        }
                    }
                } else {
                    GameState.Instance.PickAnyStartingAction();
                }
            }
        } else {
            GameState.Instance.PickAnyStartingAction();
        }

        // Refreshes the badge at once so a newly added action shows without waiting for the next
        // Update.
        UpdateActionBadge();
    }
    
    /// <summary>
    /// An action counts as running when the current time is before its finish_time and it has not
    /// been taken (get == 0); the badge is shown only if at least one runs, and the first running
    /// one supplies the text.
    /// </summary>
    public void UpdateActionBadge() {
        int currentTime = Helpers.GetCurrentTime();
        List<UserAction> userActions = GameState.Instance.actionsHolder.list.Where(userAction => (currentTime < userAction.finish_time && userAction.get == 0)).ToList();
        _actionBadge.SetActive(userActions.Count > 0);
        
        if (_actionBadge.activeSelf) {
            // Takes the first result configuration whose item_pack_id matches the running action;
            // there must be at least one, or indexing [0] throws.
            ItemPackResultConfiguration resultConfiguration = GameConfiguration.itemPackResultConfiguration.list.Where(itemPackResult => itemPackResult.item_pack_id == userActions[0].action_id).ToList()[0];

            _actionBadge.transform.Find("Image/Text").GetComponent<Text>().text = Helpers.SecondsToHHMMSS(userActions[0].finish_time - currentTime);
            // Profit is shown as the money coefficient above 1 in percent, e.g. coef_money 1.25
            // gives round(0.25 * 100) = 25%.
            _actionBadge.transform.Find("TextProfitCount").GetComponent<Text>().text = Mathf.RoundToInt((resultConfiguration.coef_money-1) * 100) + "%";
        }
    }

    public void TruckButtonClick()
    {
        GameManager.instance.Truck.OnClick(false, string.Empty, 0);
    }

    /// <summary>
    /// Every 20th click flips cheats and the service buttons, then the count restarts; clicks 1 to
    /// 19 only count.
    /// </summary>
    public void CheatClick()
    {
        CheatClicksCount++;
        if(CheatClicksCount >= 20)
        {
            CheatsEnabled = !CheatsEnabled;
            // Toggles the service buttons by their own active state; Awake turned both these and
            // CheatsEnabled off, so they stay in step.
            transform.Find("ServiceButtons").gameObject.SetActive(!transform.Find("ServiceButtons").gameObject.activeSelf);
            CheatClicksCount = 0;
        }
    }

    /// <summary>
    /// Показать иконку дневника с героем(после загрузки уже полученной репутации)
    /// </summary>
    /// <param name="heroId">Герой</param>
    /// <param name="oldReputation">Текущая репутация</param>
    public void ShowDiaryHero(int heroId, int oldReputation)
    {
        // Swaps the book icon for the hero icon; HideDiaryIcon swaps them back.
        DiaryButton.transform.Find("Diary_Button_Book").gameObject.SetActive(false);
        DiaryButton.transform.Find("Diary_Button_Hero").gameObject.SetActive(true);

        // Inactive leftovers under the mask are cleared before a new hero prefab is loaded from
        // Resources by id and added.
        Helpers.RemoveAllInactiveChildren(DiaryButton.transform.Find("Diary_Button_Hero/HeroMask").gameObject);
        GameObject icon = Instantiate(Resources.Load("Heroes/Hero" + heroId) as GameObject);
        // Passing false keeps the prefab's local position, rotation and scale relative to the
        // mask.
        icon.transform.SetParent(DiaryButton.transform.Find("Diary_Button_Hero/HeroMask"), false);
        icon.SetActive(true);

        // Reputation fills the bar in steps of 100: e.g. oldReputation 250 gives level 2 and a bar
        // value of 50.
        int oldLevel = Mathf.FloorToInt(oldReputation / 100f);
        int progressBarOldValue = oldReputation - (oldLevel * 100);

        DiaryButton.transform.Find("Diary_Button_Hero/HeroPresentProgress").GetComponent<ProgressBarBehaviour>().SetCurrentValue(progressBarOldValue);
    }

    /// <summary>
    /// Проигрывает анимацию заполнения дневного прогресс бара при получении репутации от героя
    /// </summary>
    /// <param name="heroId">Герой</param>
    public void AnimateHeroReputation(int heroId)
    {
        // Hero ids map to consecutive item ids: hero 1 is ITEM_MIN_HERO_ID, hero 2 the next id,
        // and so on.
        int reputation = GameState.Instance.getItemCount(heroId - 1 + ItemConfiguration.ITEM_MIN_HERO_ID);
        int newLevel = Mathf.FloorToInt(reputation / 100f);
        int progressBarNewValue = reputation - (newLevel * 100);

        DiaryButton.GetComponent<Animator>().Play("GuiHeartsAdd");
        // A value of 0 means reputation landed exactly on a level boundary (e.g. 300), so the bar
        // is shown full instead of empty.
        DiaryButton.transform.Find("Diary_Button_Hero/HeroPresentProgress").GetComponent<ProgressBarBehaviour>().SetFillerSizeAsPercentage(progressBarNewValue == 0 ? 100 : progressBarNewValue);

        // Started by name, so the coroutine method must keep the name HideDiaryIcon.
        StartCoroutine("HideDiaryIcon");
    }
    public void UpdateDiaryIndicator()
    {
        // Resets the hero bar, then shows a red count of hero rewards not yet taken (is_taken ==
        // 0); the indicator hides when that count is zero.
        DiaryButton.transform.Find("Diary_Button_Hero/HeroPresentProgress").GetComponent<ProgressBarBehaviour>().SetCurrentValue(0);

        DiaryIndicator.gameObject.SetActive(GameState.Instance.heroRewards.list.Where(heroReward => heroReward.is_taken == 0).Count() > 0);
        DiaryIndicator.GetComponent<ButtonIndicator>().setState(ButtonIndicator.STATE_RED, ButtonIndicator.CONTENT_STATE_NUMBER, GameState.Instance.heroRewards.list.Where(heroReward => heroReward.is_taken == 0).Count());
    }

    private IEnumerator HideDiaryIcon()
    {
        // After two seconds the heart animation is stopped by playing the Empty state and the book
        // icon returns.
        yield return new WaitForSeconds(2);
        DiaryButton.GetComponent<Animator>().Play("Empty");

        DiaryButton.transform.Find("Diary_Button_Book").gameObject.SetActive(true);
        DiaryButton.transform.Find("Diary_Button_Hero").gameObject.SetActive(false);


        // Recomputes the untaken reward count the same way UpdateDiaryIndicator does, so the badge
        // matches after the animation.
        DiaryIndicator.gameObject.SetActive(GameState.Instance.heroRewards.list.Where(heroReward => heroReward.is_taken == 0).Count() > 0);
        DiaryIndicator.GetComponent<ButtonIndicator>().setState(ButtonIndicator.STATE_RED, ButtonIndicator.CONTENT_STATE_NUMBER, GameState.Instance.heroRewards.list.Where(heroReward => heroReward.is_taken == 0).Count());
    }

    /// <summary>
    /// Обновление индикаторов в тулбаре
    /// </summary>
    public void UpdateIndicators() {
        int currentTime = Helpers.GetCurrentTime();

        // The shop badge shows how many building group types are still unwatched.
        ShopIndicator.gameObject.SetActive(GameState.Instance.UnwatchedBuildingGroupTypes.Count > 0);
        if (GameState.Instance.UnwatchedBuildingGroupTypes.Count > 0) {
            ShopIndicator.GetComponent<ButtonIndicator>().setState(ButtonIndicator.STATE_RED, ButtonIndicator.CONTENT_STATE_NUMBER, GameState.Instance.UnwatchedBuildingGroupTypes.Count);
        }

        // An order is ready to sell when finish is not -1, it has no cancel timer
        // (cancel_finish_time == 0) and the player holds all its cost items.
        int readyToSellOrdersCount = GameState.Instance.ordersHolder.list.Where(order => {
            return order.finish != -1 && order.cancel_finish_time == 0 && GameState.Instance.HasItems(order.cost, false);
        }).Count();

        if (!GameManager.instance.atFriendsFarm) {
            // A truck waiting to unload takes priority over the order count and shows a check mark
            // instead; the desk building's own indicator follows the toolbar badge.
            if (readyToSellOrdersCount > 0 || GameManager.instance.Truck.IsWaitingForUnLoading()) {
                OrdersIndicator.gameObject.SetActive(true);
                if (GameManager.instance.Truck.IsWaitingForUnLoading())
                    OrdersIndicator.setState(ButtonIndicator.STATE_GREEN, ButtonIndicator.CONTENT_STATE_CHECK, 0);
                else
                    OrdersIndicator.setState(ButtonIndicator.STATE_GREEN, ButtonIndicator.CONTENT_STATE_NUMBER, readyToSellOrdersCount);
                // Each building type indexed with [0] here (desk, house, warehouse, berth) must
                // have at least one placed building, or the lookup throws.
                GameManager.instance.location.PlacedBuildings[GameState.Instance.GetBuildingsByType(BuildingConfiguration.BUILDING_TYPE_DESK)[0]].SetBuildingIndicator(true);
            } else {
                OrdersIndicator.gameObject.SetActive(false);
                GameManager.instance.location.PlacedBuildings[GameState.Instance.GetBuildingsByType(BuildingConfiguration.BUILDING_TYPE_DESK)[0]].SetBuildingIndicator(false);
            }
        } else {
            OrdersIndicator.gameObject.SetActive(false);
            GameManager.instance.location.PlacedBuildings[GameState.Instance.GetBuildingsByType(BuildingConfiguration.BUILDING_TYPE_DESK)[0]].SetBuildingIndicator(false);
        }
        // Desk, house and truck states are refreshed on every call, whatever the indicator result.
        GameManager.instance.location.PlacedBuildings[GameState.Instance.GetBuildingsByType(BuildingConfiguration.BUILDING_TYPE_DESK)[0]].UpdateState();
        GameManager.instance.location.PlacedBuildings[GameState.Instance.GetBuildingsByType(BuildingConfiguration.BUILDING_TYPE_HOUSE)[0]].UpdateState();
        GameManager.instance.Truck.UpdateState();

        UserBuilding warehouseBuilding = GameState.Instance.GetBuildingsByType(BuildingConfiguration.BUILDING_TYPE_WAREHOUSE)[0];
        // The warehouse indicator checks the cost of the configuration whose id is one above the
        // current one, so the next warehouse level must be the next configuration id.
        var nextLevelCost = GameConfiguration.GetBuildingCost(warehouseBuilding.configuration.id + 1);
        // The warehouse hint appears only on the player's own farm, after the tutorial step or quest
        // 07, when the upgrade can be paid for.
        GameManager.instance.location.PlacedBuildings[warehouseBuilding].SetBuildingIndicator((!GameManager.instance.atFriendsFarm && (GameState.Instance.RememberedTutorialsSteps.Contains("Tutorial_07_1") || GameManager.instance.TutorialEngine.IsQuestCompleted("Tutorial_07")) && GameState.Instance.HasItems(nextLevelCost, false)));

        UserBuilding dockBuilding = GameState.Instance.GetBuildingsByType(BuildingConfiguration.BUILDING_TYPE_BERTH)[0];
        // A boat request counts when the boat has not started (start_time <= 0) and one of its
        // cost slots is still empty (item_count == 0) while the player already holds the needed
        // count.
        bool hasRequests = GameState.Instance.boatsHolder.list.Any(userBoat => userBoat.start_time <= 0 && userBoat.cost.Any(userBoatCost => userBoatCost.item_count == 0 && GameState.Instance.getItemCount(userBoatCost.item_id, false) >= userBoatCost.need_item_count));
        bool hasFinishedRequests = GameState.Instance.boatsHolder.list.Any(userBoat => (userBoat.start_time > 0 && currentTime >= userBoat.finish_time));
        // Open help requests to this player for boats are those with accepted == 0 and help_type
        // "boat".
        bool needsHelpFromFriends = GameManager.instance.helpsToMe.Where(help => help["accepted"].i == 0 && help["help_type"].str == "boat").Count() > 0;
        // The dock indicator stays off until the tutorial step or quest 17 is done, even if
        // requests exist.
        var boatStateChanged = (GameState.Instance.RememberedTutorialsSteps.Contains("Tutorial_17_2") || GameManager.instance.TutorialEngine.IsQuestCompleted("Tutorial_17")) && (hasRequests || hasFinishedRequests || needsHelpFromFriends);
        if (GameManager.instance.atFriendsFarm) {
            // On a friend's farm the tutorial rule is replaced: the indicator shows only if the
            // visited friend has a boat help request that nobody has answered yet (out_user_id ==
            // 0).
            List<JSONObject> currentHelpRequest = GameManager.instance.friendsHelpRequests.Where(request => (request["id"].i.ToString() == GameManager.instance.friendId && request["help_type"].str == "boat" && request["out_user_id"].i == 0)).ToList();
            boatStateChanged = currentHelpRequest.Count > 0;
        }

        GameManager.instance.location.PlacedBuildings[dockBuilding].SetBuildingIndicator(boatStateChanged);
        if (boatStateChanged) {
            BoatsIndicator.gameObject.SetActive(true);
            BoatsIndicator.setState(ButtonIndicator.STATE_GREEN, ButtonIndicator.CONTENT_STATE_CHECK, 1);
        } else {
            BoatsIndicator.gameObject.SetActive(false);
        }

        int friendsRequestsCount = GameManager.instance.inRequests.Count;
        // Unaccepted helps count once per sender: two from the same out_user_id add 1, not 2.
        int unsentFriendsRequestsCount = GameManager.instance.helpsToMe.Where(help => help["accepted"].i == 0).GroupBy(help => help["out_user_id"].i).Select(help => help.First()).ToList().Count;
        // Open help requests from friends count once per in_user_id, and help rewards add one more
        // per in_user_id.
        int needsHelpFriendsRequestsCount = GameManager.instance.friendsHelpRequests.Where(help => help["out_user_id"].i == 0).GroupBy(help => help["in_user_id"].i).Select(help => help.First()).ToList().Count + GameManager.instance.helpRewards.GroupBy(help => help["in_user_id"].i).Select(help => help.First()).ToList().Count;

        // The OR test and the sum below agree because every count is zero or more.
        FriendsIndicator.gameObject.SetActive(friendsRequestsCount > 0 || unsentFriendsRequestsCount > 0 || needsHelpFriendsRequestsCount > 0);
        if (friendsRequestsCount + unsentFriendsRequestsCount + needsHelpFriendsRequestsCount > 0) {
            FriendsIndicator.setState(ButtonIndicator.STATE_RED, ButtonIndicator.CONTENT_STATE_NUMBER, friendsRequestsCount + unsentFriendsRequestsCount + needsHelpFriendsRequestsCount);
        }

        // The lottery building is optional, unlike the types read above.
        List<UserBuilding> lotteryBuildings = GameState.Instance.GetBuildingsByType(BuildingConfiguration.BUILDING_TYPE_LOTTERY);
        if (lotteryBuildings.Count > 0) {
            GameManager.instance.location.PlacedBuildings[lotteryBuildings[0]].UpdateState();
        }

        // The super hero indicator checks its own conditions.
        SuperHeroIndicator.Check();

        checkHeroQuests();
    }

    /// <summary>
    /// The portrait and alert show while any hero quest is unshown (is_shown == 0).
    /// </summary>
    private void checkHeroQuests() {
        List<UserHeroQuest> displayedQuests = GameState.Instance.heroQuests.list.Where(quest => quest.is_shown == 0).ToList();

        if (displayedQuests.Count > 0) {
            if (_heroQuestIndicator.activeSelf) {
                // Returns early while the indicator is already up, so the portrait stays that of
                // the quest shown when it first appeared.
                return;
            }

            _heroQuestIndicator.SetActive(true);
            _heroQuestIndicator.transform.Find("HeroPortrait").GetComponent<Image>().sprite = GameManager.instance.icons["tab_her_" + displayedQuests[0].hero_id + "_i"];
            _heroQuestIndicator.transform.Find("Indicator").GetComponent<ButtonIndicator>().setState(ButtonIndicator.STATE_GREEN, ButtonIndicator.CONTENT_STATE_ALERT);
        } else {
            _heroQuestIndicator.SetActive(false);
        }
    }

    /// <summary>
    /// Opens the first unshown quest and marks it shown by id; at least one unshown quest must
    /// exist. If more remain, the indicator stays up with its earlier portrait, since
    /// checkHeroQuests returns early while it is active.
    /// </summary>
    public void ShowHeroQuest() {
        List<UserHeroQuest> displayedQuests = GameState.Instance.heroQuests.list.Where(quest => quest.is_shown == 0).ToList();
        showWindow("HeroShare", displayedQuests[0], () => {});
        GameState.Instance.heroQuests.dict[displayedQuests[0].id].is_shown = 1;
        checkHeroQuests();
    }

    public void onExpBarFillComplete()
    {
        // Runs the level-up actions stored by UpdateExpBar, if a level-up has happened.
        if (_expBarCompleteCallback != null)
        {
            _expBarCompleteCallback();
        }
    }

    private void onExpChanged()
    {
        Debug.Log("GUI: onExpChanged");
        Debug.Log("Exp: " + GameState.Instance.getItemCount(ItemConfiguration.ITEM_EXP, GameManager.instance.atFriendsFarm));
        // Called with no arguments it adds nothing and redraws the bar from CurrentExpBarValue.
        UpdateExpBar();
    }

    /// <summary>
    /// The level label text is the level the player currently sees, and the bar fill is the share
    /// of the current level's span: e.g. level 3 at 100 exp and level 4 at 250, a value of 175
    /// fills (75 / 150) * 100 = 50%. A jump over several levels is shown one level at a time.
    /// </summary>
    public void UpdateExpBar(bool initial = false, int expCount = 0)
    {
        if (initial)
        {
            CurrentExpBarValue = GameState.Instance.getItemCount(ItemConfiguration.ITEM_EXP, GameManager.instance.atFriendsFarm);
        }
        CurrentExpBarValue += expCount;

        ProgressBarBehaviour progressBar = _expBar.GetComponent<ProgressBarBehaviour>();
        // The label must hold an integer, or Convert.ToInt32 throws.
        int userLevelBefore = Convert.ToInt32(_expBar.transform.Find("Image/Lable_Level").GetComponent<Text>().text);

        int newUserLevel = GameState.Instance.getUserLevel(CurrentExpBarValue, GameManager.instance.atFriendsFarm);
        // The levels table must also contain the level after the computed one, or the lookup
        // throws.
        LevelConfiguration levelConfigurationNextLevel = GameConfiguration.levels.dict[newUserLevel + 1];
        LevelConfiguration levelConfigurationLevel = GameConfiguration.levels.dict[newUserLevel];
        float expToNextLevel = levelConfigurationNextLevel.exp - levelConfigurationLevel.exp;

        if (initial)
        {
            _expBar.transform.Find("Image/Lable_Level").GetComponent<Text>().text = newUserLevel.ToString();
            progressBar.SetMaximumTextValue(expToNextLevel);
            progressBar.SetFillerSizeAsPercentage(((CurrentExpBarValue - levelConfigurationLevel.exp) / expToNextLevel) * 100f);
        }
        else if (newUserLevel > userLevelBefore)
        {
            // On a level-up the bar fills to the end first; the level-up work runs only when
            // onExpBarFillComplete fires.
            progressBar.SetFillerSizeAsPercentage(100);
            _expBarCompleteCallback = () =>
            {
                Debug.Log("Showing LevelUp window to level: " + (userLevelBefore + 1));
                // Only the single next level is announced, queued behind any open window.
                QueueWindow("LevelUpWindow", GameConfiguration.levels.dict[userLevelBefore + 1], () => { });
                OrdersGenerator.CheckCount();
                BoatsGenerator.CheckBoats();
                GameManager.instance.location.PlacedBuildings[GameState.Instance.GetBuildingsByType(BuildingConfiguration.BUILDING_TYPE_BERTH)[0]].GetComponent<DockBuilding>().UpdateState();
                // The label goes up by exactly one, so the UpdateExpBar call below sees any
                // further level gained and fills again. Example: label 3, experience now at level
                // 5; the first pass sets the label to 4, the second sees 5 > 4 and stores another
                // callback.
                _expBar.transform.Find("Image/Lable_Level").GetComponent<Text>().text = (Convert.ToInt32(_expBar.transform.Find("Image/Lable_Level").GetComponent<Text>().text) + 1).ToString();
                progressBar.ResetBarValues();
                progressBar.SetMaximumTextValue(expToNextLevel);
                UpdateExpBar();
                UpdateIndicators();
                CheckActions();
                // Reaching level 3 turns on the flying chest.
                if(userLevelBefore + 1 == 3)
                {
                    FlyingChest.SetActive(true);
                }
                RateMeWindow.CheckRateMeWindow();
                global::AdsChest.CheckConditions();
            };
        }
        else
        {
            // Same fill formula as the initial branch, used when no level was crossed.
            progressBar.SetFillerSizeAsPercentage(((CurrentExpBarValue - levelConfigurationLevel.exp) / expToNextLevel) * 100f);
        }
    }

    private void onMoneyChanged()
    {
        // Each counter passes atFriendsFarm to getItemCount, as the other HUD reads in this class
        // do.
        _moneyLabel.text = GameState.Instance.getItemCount(ItemConfiguration.ITEM_MONEY, GameManager.instance.atFriendsFarm).ToString();
    }

    private void onCrystalsChanged()
    {
        _crystalsLabel.text = GameState.Instance.getItemCount(ItemConfiguration.ITEM_DIAMONDS, GameManager.instance.atFriendsFarm).ToString();
    }

    private void onTicketsChanged()
    {
        _ticketsLabel.text = GameState.Instance.getItemCount(ItemConfiguration.ITEM_TICKET, GameManager.instance.atFriendsFarm).ToString();
    }

    public void setEditMode()
    {
        setMode(MODE_EDIT);
    }

    /// <summary>
    /// MODE_NORMAL always clears editFromShop; MODE_STARTMAP_EDIT only switches the roots and
    /// leaves the map and panels as they are; any other value changes nothing.
    /// </summary>
    public void setMode(int mode, bool fromShop = false)
    {
        if (mode == MODE_NORMAL)
        {
            currentGameMode = mode;
            editFromShop = false;
            normalMode.SetActive(true);
            editorMode.SetActive(false);
            editStartMode.SetActive(false);
            GameManager.instance.location.SetMapForEditMode(true);
        }
        else if (mode == MODE_EDIT)
        {
            // Panels close and the walking character stops before the editor appears.
            GameManager.instance.GUI.HideAllPanels();
            GameManager.instance.background.girl.StopWalking();
            currentGameMode = mode;
            editFromShop = fromShop;
            normalMode.SetActive(false);
            editorMode.SetActive(true);
            editStartMode.SetActive(false);
            GameManager.instance.location.SetMapForEditMode(false);
            // Runs last because it reads editFromShop and the current selection set above.
            SetEditButtons();
        }
        else if (mode == MODE_STARTMAP_EDIT)
        {
            currentGameMode = mode;
            editFromShop = fromShop;
            normalMode.SetActive(false);
            editorMode.SetActive(false);
            editStartMode.SetActive(true);
        }
    }

    /// <summary>
    /// Подготовка кнопок панели редактирования
    /// </summary>
    public void SetEditButtons()
    {
        if(GameManager.instance.background.currentlySelected == null)
        {
            selectBuildingText.gameObject.SetActive(true);

            buttonEnd.gameObject.SetActive(true);
            buttonHide.gameObject.SetActive(false);
            buttonSave.gameObject.SetActive(false);
            buttonRotate.gameObject.SetActive(false);
            buttonCancel.gameObject.SetActive(false);

            // RemoveAllListeners drops earlier runtime listeners so repeated calls do not stack
            // handlers; listeners set in the inspector are not removed.
            buttonEnd.onClick.RemoveAllListeners();
            buttonEnd.onClick.AddListener(() =>
            {
                ApplyBuilding();
            });
        }
        else
        {
            selectBuildingText.gameObject.SetActive(false);

            if (editFromShop)
            {
                buttonEnd.gameObject.SetActive(false);
                buttonHide.gameObject.SetActive(false);
                buttonSave.gameObject.SetActive(true);
                buttonRotate.gameObject.SetActive(true);
                buttonCancel.gameObject.SetActive(true);

                buttonSave.onClick.RemoveAllListeners();
                buttonRotate.onClick.RemoveAllListeners();
                buttonCancel.onClick.RemoveAllListeners();

                buttonSave.onClick.AddListener(() =>
                {
                    ApplyBuilding();
                });
                buttonRotate.onClick.AddListener(GameManager.instance.background.rotateCurrentBuilding);
                buttonCancel.onClick.AddListener(DiscardBuilding);
            }
            else
            {
                buttonEnd.gameObject.SetActive(true);
                buttonHide.gameObject.SetActive(false);
                buttonSave.gameObject.SetActive(true);
                buttonRotate.gameObject.SetActive(true);
                buttonCancel.gameObject.SetActive(true);

                buttonEnd.onClick.RemoveAllListeners();
                buttonSave.onClick.RemoveAllListeners();
                buttonRotate.onClick.RemoveAllListeners();
                buttonCancel.onClick.RemoveAllListeners();

                buttonEnd.onClick.AddListener(() =>
                {
                    ApplyBuilding();
                });
                buttonSave.onClick.AddListener(() =>
                {
                    // Passing false places the building but keeps the editor open.
                    ApplyBuilding(false);
                });
                buttonRotate.onClick.AddListener(GameManager.instance.background.rotateCurrentBuilding);
                buttonCancel.onClick.AddListener(DiscardBuilding);
            }

        }
    }

    private void ApplyBuilding(bool exitEditMode = true)
    {
        Debug.Log("Apply bulding");

        // Paying happens here before placement, and it reads currentlySelected; when the repeat
        // purchase failed nothing is selected, so nothing is paid and edit mode is left below.
        if (editFromShop && GameManager.instance.background.currentlySelected != null)
        {
            // Building was just bought
            GameState.Instance.DecreaseItems(GameConfiguration.GetBuildingCost(GameManager.instance.background.currentlySelected.userBuilding.building_id), "Building", GameManager.instance.background.currentlySelected.userBuilding.building_id.ToString());
            AnalyticsProcessor.TrackBuildingStart(GameManager.instance.background.currentlySelected.userBuilding.configuration.group_type);
            DecreasingIcon.AnimateIcons(GameConfiguration.GetBuildingCost(GameManager.instance.background.currentlySelected.userBuilding.building_id), GameManager.instance.background.currentlySelected.transform);
            // Buying a factory marks every hero quest for that building id as shown, so its
            // indicator does not prompt for it.
            if (GameManager.instance.background.currentlySelected.userBuilding.configuration.type == BuildingConfiguration.BUILDING_TYPE_FACTORY) {
                int buildingId = GameManager.instance.background.currentlySelected.userBuilding.configuration.id;
                List<UserHeroQuest> quests = GameState.Instance.heroQuests.list.Where(quest => quest.building_id == buildingId).ToList();
                // Walks a separate list taken beforehand; the Contains check skips quests no
                // longer in game state.
                while (quests.Count > 0) {
                    if (GameState.Instance.heroQuests.list.Contains(quests[0])) {
                        GameState.Instance.heroQuests.dict[quests[0].id].is_shown = 1;
                    }
                    quests.RemoveAt(0);
                }
            }
            checkHeroQuests();

            if (GameState.Instance.UnwatchedBuildingGroupTypes.Contains(BuildingConfiguration.BUILDING_GROUP_TYPE_BED)) {
                // Adds one to the listed bed count: e.g. max_beds 4 with 3 beds listed gives 4 >=
                // 4, so the bed group is dropped from the unwatched shop groups and the indicators
                // refresh.
                int oldBedsCount = GameState.Instance.GetBuildingsBySubType(BuildingConfiguration.BUILDING_SUBTYPE_BED).Count + 1;
                if (oldBedsCount >= LevelConfiguration.getCurrentLevelConfiguration().max_beds) {
                    GameState.Instance.UnwatchedBuildingGroupTypes.Remove(BuildingConfiguration.BUILDING_GROUP_TYPE_BED);
                    UpdateIndicators();
                }
            }
        }

        if(GameManager.instance.background.currentlySelected == null)
        {
            if (exitEditMode)
            {
                setMode(MODE_NORMAL);
            }
        }
        else
        {
            // The configuration is read before placing, so the steps after placement use the
            // placed building's configuration.
            BuildingConfiguration configuration = GameManager.instance.background.currentlySelected.userBuilding.configuration;

            GameManager.instance.background.placeCurrentBuilding();

            if (editFromShop && configuration.IsAvaliable)
            {
                var buildingCost = GameConfiguration.GetBuildingCost(configuration.id);
                // After a shop placement another copy is offered at once: if the player can pay, a
                // new building of the same configuration is created and edit mode stays on.
                GameState.Instance.TryToBuy(buildingCost, "Building", configuration.id.ToString(), () => {
                    GameManager.instance.CreateNewBuilding(configuration);
                }, false);
            }
            else
            {
                if (exitEditMode)
                {
                    setMode(MODE_NORMAL);
                }
                // Outside the repeat-purchase path, the tutorial engine runs after placement.
                GameManager.instance.TutorialEngine.Process();
            }
        }
    }

    public void DiscardBuilding()
    {
        // Discarding always returns to normal mode.
        GameManager.instance.background.discardCurrentBuilding();
        setMode(MODE_NORMAL);
    }

    /// <summary>
    /// Shows the window now when none is open, otherwise it waits in the FIFO queue for
    /// OnWindowClose.
    /// </summary>
    public void QueueWindow(string name, object payload, Action action) {
        if (AnyWindowIsVisible()) {
            _windowsQueue.Add(new WindowsQueueElement(name, payload, action));
        } else {
            showWindow(name, payload, action);
        }
    }

    public void OnWindowClose(string name)
    {
        if (!AnyWindowIsVisible()) {
            // The next queued window opens only when no window is visible and no dialog panel is
            // up; while a dialog is up the overlay goes off but the queue stays for a later close.
            if (!DialogPanel.activeSelf && _windowsQueue.Count > 0){
                WindowsQueueElement windowsQueueElement = _windowsQueue[0];
                _windowsQueue.RemoveAt(0);
                showWindow(windowsQueueElement.Name, windowsQueueElement.Payload, windowsQueueElement.Callback);
            } else {
                backgroundOverlay.SetActive(false);
                if (_windowsQueue.Count == 0) {
                    if (OnCloseAllWindows != null) {
                        OnCloseAllWindows();
                    }
                    // Cleared after the call so the callback fires once.
                    OnCloseAllWindows = null;
                }
            }
        }
        // A null name, as OnHideTutorialPanel passes, only drains the queue and skips ads,
        // tutorial and analytics.
        if (name != null) {
            global::AdsChest.CheckConditions();
            GameManager.instance.TutorialEngine.Process();
            AnalyticsProcessor.TrackWindowClose(name);
        }
    }

    public void showWindow(string name)
    {
        showWindow(name, null, null);
    }

    public void showWindow(string name, object payload, Action action)
    {
        // The overlay is switched on only for the first window.
        if(!AnyWindowIsVisible()) {
            backgroundOverlay.SetActive(true);
        }

        // The name must be a registered window, or the dictionary lookup throws; the window is
        // activated before Init gets the payload and callback.
        Windows[name].SetActive(true);
        Windows[name].GetComponent<Window>().Init(payload, action);

        if (name != "BuyWindow" && name != "Mine")
        {
            // BuyWindow and Mine keep open panels, and so does FinalizeWindow when its payload is
            // null; every other window hides all panels.
            if (name != "FinalizeWindow" || payload != null)
            {
                HideAllPanels();
            }
        }
        GameManager.instance.TutorialEngine.Process();

        // For Bank the payload must be a boxed int: 1 gives "Crystals", any other value "Coins",
        // e.g. ShowBankWithGold passes 0. A null payload for Bank throws here.
        string windowType = name.Equals("Bank") ? ((int) payload == 1 ? "Crystals" : "Coins") : null;
        AnalyticsProcessor.TrackWindowOpen(name, windowType);
    }

    public void CloseCurrentWindow() {
        if(CurrentVisibleWindow != null) {
            // Closes the window as if the empty space around it was tapped.
            CurrentVisibleWindow.GetComponent<Window>().emptySpaceTap();
        }
    }

    public void ShowBankWithGold()
    {
        showWindow("Bank", 0, () => { });
    }

    public void ShowBankWithCrystals()
    {
        showWindow("Bank", 1, () => { });
    }

    // Показать что какое либо окно видно
    public bool AnyWindowIsVisible()
    {
        // Visibility is the active flag of any registered window.
        return Windows.Any(keyValue => keyValue.Value.activeSelf);
    }

    public bool AnyWindowIsVisibleExcept(string windowName) {
        return Windows.Any(keyValue => keyValue.Value.activeSelf && keyValue.Key != windowName);
    }

    public bool IsWindowVisible(string windowName)
    {
        return Windows[windowName].activeSelf;
    }

    // Метод показывает что какая либо из панелей видима
    public bool AnyPanelIsVisible()
    {
        return Panels.Any(keyValue => keyValue.Value.activeSelf);
    }

    // Панель видна на экране
    public bool IsPanelVisible(string panelName) {
        // Uses the Panel component's IsHidden flag, while AnyPanelIsVisible uses activeSelf.
        return !Panels[panelName].GetComponent<Panel>().IsHidden;
    }

    public bool AnyPanelIsTouched()
    {
        return Panels.Any(keyValue => keyValue.Value.activeSelf && Helpers.CheckIfGUIElementTouched(keyValue.Value));
    }

    /// <summary>
    /// Returns false while the tutorial points at a GUI element. Otherwise panels may hide only
    /// when one is visible, one was active at touch down, the touch is not on a panel and nothing
    /// is dragged; a touched building or animal that an active panel says needs no redraw keeps the
    /// panels open.
    /// </summary>
    public bool CanHidePanels(Building touchedBuilding = null, Animal touchedAnimal = null)
    {
        if (GameManager.instance.TutorialEngine.ClickableGuiElement != null) {
            return false;
        }
        bool result = AnyPanelIsVisible() &&
            AnyPanelIsActiveOnTouchDown &&
            !AnyPanelIsTouched() &&
            !AnyGUIElementIsDragged;

        if(touchedBuilding != null)
        {
            if(Panels.Any(keyValue => keyValue.Value.activeSelf && !keyValue.Value.GetComponent<Panel>().NeedsRedraw(touchedBuilding)))
            {
                return false;
            }
        }

        if (touchedAnimal != null){
            if (Panels.Any(keyValue => keyValue.Value.activeSelf && !keyValue.Value.GetComponent<Panel>().NeedsRedraw(touchedAnimal))) {
                return false;
            }
        }

        return result;
    }

    public void HideAllPanels(bool fromTutorialEngine = false, bool skipRestoringCameraPositions = false)
    {
        // Bottom buttons return first, since the bottom panels hide them when shown.
        ShowBottomButtons();

        Debug.Log("Hide all panels");
        foreach (KeyValuePair<string, GameObject> pair in Panels)
        {
            if (pair.Value.activeSelf)
            {
                Panel panel = pair.Value.GetComponent<Panel>();
                if(panel != null) {
                    // Panels with a Panel component hide through it; other panel objects are
                    // simply deactivated.
                    panel.Hide(skipRestoringCameraPositions);
                } else {
                    pair.Value.SetActive(false);
                }
            }
        }

        // Any building left pulsing is stopped and cleared.
        if(Building.CurrentlyPulsingBuilding != null)
        {
            Building.CurrentlyPulsingBuilding.PulseWithBlack(false);
            Building.CurrentlyPulsingBuilding = null;
        }
        // The tutorial engine passes true to avoid running itself again from here.
        if (!fromTutorialEngine) {
            GameManager.instance.TutorialEngine.Process();
        }
    }

    public void HideBottomButtons()
    {
        Debug.Log("Hide bottomGUI");
        _bottomGUI.GetComponent<BottomButtons>().Hide();
    }

    public void ShowBottomButtons()
    {
        Debug.Log("Show bottomGUI");
        _bottomGUI.GetComponent<BottomButtons>().Show();
    }

    ///<summary>
    ///Генерация и отображение нижней панели здания с тем что в нем можно сделать
    ///<summary>
    public void ShowBottomPanel<T>(Building building, List<T> items, Action<object> callback) {
        // Нужно перерисовывать панель только в том случае, если здание изменилось
        if (!Panels[BOTTOM_ITEMS_PANEL].GetComponent<Panel>().NeedsRedraw(building)) {
            return;
        }
        // The bottom buttons are hidden while the bottom panel is up; HideAllPanels brings them
        // back.
        HideBottomButtons();
        Debug.Log("Show Botttom");

        Panels[BOTTOM_ITEMS_PANEL].SetActive(false);
        // Deactivating and reactivating makes the panel run its OnDisable and OnEnable before
        // Init.
        Panels[BOTTOM_ITEMS_PANEL].SetActive(true);

        Panels[BOTTOM_ITEMS_PANEL].GetComponent<BottomPanel>().Init(building, items, callback);

        // Moves the panel to the end of its parent's children so it draws over its siblings.
        Panels[BOTTOM_ITEMS_PANEL].transform.SetAsLastSibling();

        GameManager.instance.TutorialEngine.Process();
    }

    ///<summary>
    ///Генерация и отображение нижней панели сельхоз. построек
    ///<summary>
    public void ShowBottomPanelForCropsAndAnimals(Building building, string toolName, Action callback)
    {
        // Нужно перерисовывать панель только в том случае, если здание изменилось
        if (!Panels[BOTTOM_ITEMS_PANEL].GetComponent<Panel>().NeedsRedraw(building))
        {
            return;
        }
        HideBottomButtons();
        Debug.Log("Show Botttom");

        Panels[BOTTOM_ITEMS_PANEL].SetActive(false);
        Panels[BOTTOM_ITEMS_PANEL].SetActive(true);

        // Same as ShowBottomPanel but Init takes a tool name and the panel's sibling order is left
        // as it is.
        Panels[BOTTOM_ITEMS_PANEL].GetComponent<BottomPanel>().Init(building, toolName, callback);

        GameManager.instance.TutorialEngine.Process();
    }

    ///<summary>
    /// Создание меню крафта
    ///<summary>
    public void ShowCraftMenu(Building building, List<RecipeConfiguration> recipes, Action<object> callback)
    {
        // The craft panel is reset and set up before ShowBottomPanel, which may return early when
        // the building is unchanged and leave the bottom panel as it was.
        Panels[CRAFT_PANEL].SetActive(false);
        Panels[CRAFT_PANEL].SetActive(true);

        Panels[CRAFT_PANEL].GetComponent<CraftPanel>().Init(building);
        ShowBottomPanel(building, recipes, callback);
    }

    ///<summary>
    /// Создание всплывающего окна информации о постройке
    ///<summary>
    public void ShowSpeedUpPanel(Building building)
    {
        // Activated before Init; the overloads differ only in what they pass to Init.
        Panels["SpeedUpPanel"].SetActive(true);
        Panels["SpeedUpPanel"].GetComponent<SpeedUpPanel>().Init(building);
        GameManager.instance.TutorialEngine.Process();
    }
    public void ShowSpeedUpPanel(Animal animal)
    {
        Panels["SpeedUpPanel"].SetActive(true);
        Panels["SpeedUpPanel"].GetComponent<SpeedUpPanel>().Init(animal);
        GameManager.instance.TutorialEngine.Process();
    }
    public void ShowSpeedUpPanel(Extension extension)
    {
        Panels["SpeedUpPanel"].SetActive(true);
        Panels["SpeedUpPanel"].GetComponent<SpeedUpPanel>().Init(extension);
        GameManager.instance.TutorialEngine.Process();
    }

    ///<summary>
    /// Создание всплывающего окна информации о новой команде
    ///<summary>
    public void ShowDialogPanel(int leftHeroId, int rightHeroId, List<KeyValuePair<int, string>> phrases, Action callback)
    {
        // Bottom buttons hide while the dialog is up, and OnWindowClose keeps queued windows
        // waiting while DialogPanel is active.
        HideBottomButtons();
        DialogPanel.SetActive(true);
        DialogPanel.GetComponent<DialogPanel>().Init(leftHeroId, rightHeroId, phrases, callback);
    }
    ///<summary>
    /// Создание всплывающего окна информации о новой команде
    ///<summary>
    public void ShowDialogPanelExtended(List<KeyValuePair<KeyValuePair<int, int>, string>> phrases, Action callback)
    {
        HideBottomButtons();
        DialogPanel.SetActive(true);
        DialogPanel.GetComponent<DialogPanel>().Init(phrases, callback);
    }

    public void ShowAdvicePanel(Adviser.AdviceHolder advice)
    {
        // Unlike the speed-up panel, the advice panel gets Init before it is activated.
        Panels["AdvicePanel"].GetComponent<AdvicePanel>().Init(advice);
        Panels["AdvicePanel"].SetActive(true);
    }

    public void HideAdvicePanel(bool hideByAction = false)
    {
        Panels["AdvicePanel"].GetComponent<AdvicePanel>().HideByAction();
    }

    public void OnHideTutorialPanel()
    {
        // Buttons come back and the window queue is drained through OnWindowClose(null), which
        // skips the close-tracking side effects.
        ShowBottomButtons();
        OnWindowClose(null);
    }

    #region Comix

    public void ShowTutorialPopup(string text, Vector2 position, bool fromSuperHero = false)
    {
        GameManager.instance.GUI.TutorialPopup.SetActive(true);
        GameManager.instance.GUI.TutorialPopup.transform.SetAsLastSibling();
        // The girl portrait shows by default and the man portrait when fromSuperHero is true.
        GameManager.instance.GUI.TutorialPopup.transform.Find("Image/Image/HeroGirl").gameObject.SetActive(!fromSuperHero);
        GameManager.instance.GUI.TutorialPopup.transform.Find("Image/Image/HeroMan").gameObject.SetActive(fromSuperHero);
        GameManager.instance.GUI.TutorialPopup.transform.localPosition = position;
        GameManager.instance.GUI.TutorialPopup.transform.Find("Bubble/Text").GetComponent<Text>().text = text;
        // Layouts are rebuilt from the inner text out to the popup so the bubble sizes to the new
        // text in the same frame.
        LayoutRebuilder.ForceRebuildLayoutImmediate(GameManager.instance.GUI.TutorialPopup.transform.Find("Bubble/Text").transform as RectTransform);
        LayoutRebuilder.ForceRebuildLayoutImmediate(GameManager.instance.GUI.TutorialPopup.transform.Find("Bubble").transform as RectTransform);
        LayoutRebuilder.ForceRebuildLayoutImmediate(GameManager.instance.GUI.TutorialPopup.transform as RectTransform);
    }

    public void HideTutorialPopup()
    {
        GameManager.instance.GUI.TutorialPopup.SetActive(false);
    }

    public void ShowComix1()
    {
        // Comics 1 to 3 hide the normal HUD behind the overlay; OnComixClose restores both.
        backgroundOverlay.SetActive(true);
        normalMode.SetActive(false);
        Comix1.SetActive(true);
        Comix1.transform.SetAsLastSibling();
    }

    public void ShowComix2()
    {
        backgroundOverlay.SetActive(true);
        normalMode.SetActive(false);
        Comix2.SetActive(true);
        Comix2.transform.SetAsLastSibling();
    }

    public void ShowComix3()
    {
        backgroundOverlay.SetActive(true);
        normalMode.SetActive(false);
        Comix3.SetActive(true);
        Comix3.transform.SetAsLastSibling();
    }

    public void ShowComix0()
    {
        // Comic 0 leaves the overlay and HUD as they are.
        Comix0.SetActive(true);
        Comix0.transform.SetAsLastSibling();
    }

    public void OnComixClose()
    {
        backgroundOverlay.SetActive(false);
        normalMode.SetActive(true);
    }

    /// <summary>
    /// Each check reports a comic closed once its object is inactive.
    /// </summary>
    public bool IsComix1Closed()
    {
        return !Comix1.activeSelf;
    }

    public bool IsComix2Closed()
    {
        return !Comix2.activeSelf;
    }

    public bool IsComix3Closed()
    {
        return !Comix3.activeSelf;
    }

    public bool IsComix0Closed()
    {
        return !Comix0.activeSelf;
    }
    #endregion

    public void ShowAnimTextMessage(Vector3 position, string text)
    {
        AnimTextMessage newMessage = Instantiate(Resources.Load<AnimTextMessage>("AnimNewTextMessage"));
        newMessage.text = text;
        // Parented to this GUI, then its scale is reset to one and it is moved to the given world
        // position.
        newMessage.transform.SetParent(gameObject.transform);
        newMessage.transform.localScale = Vector3.one;
        newMessage.transform.position = position;
    }

    public void SetGUIForMe()
    {
        friend.SetActive(false);
        actions.SetActive(true);
        leftSidebar.SetActive(true);

        editorButton.gameObject.SetActive(true);
        boatButton.gameObject.SetActive(true);
        truckButton.gameObject.SetActive(true);
        diaryButton.gameObject.SetActive(true);
        shopButton.gameObject.SetActive(true);
        homeButton.gameObject.SetActive(false);
    }

    public void SetGUIForFriend()
    {
        // The visited friend must be in userFriends under friendId, or indexing [0] throws.
        JSONObject friendFromUserFriends = GameManager.instance.userFriends.Where(userFriend => userFriend["id"].i.ToString() == GameManager.instance.friendId).ToList()[0];

        // The avatar changes only when both the profile info and the picture for the Facebook id
        // are cached; otherwise the previous sprite stays.
        if (!friendFromUserFriends["facebook_id"].IsNull && GameManager.instance.facebookInfo.ContainsKey(friendFromUserFriends["facebook_id"].i.ToString()) && GameManager.instance.facebookPictures.ContainsKey(friendFromUserFriends["facebook_id"].i.ToString())) {
            friend.transform.Find("FriendAvatar").GetComponent<Image>().sprite = GameManager.instance.facebookPictures[friendFromUserFriends["facebook_id"].i.ToString()];
        }

		if(!friendFromUserFriends["facebook_id"].IsNull && GameManager.instance.facebookInfo.ContainsKey(friendFromUserFriends["facebook_id"].i.ToString()))
		{
			friend.transform.Find("FriendName").GetComponent<Text>().text = GameManager.instance.facebookInfo[friendFromUserFriends["facebook_id"].i.ToString()]["first_name"].str;
		}
		else
		{
			// Without cached profile info the name falls back to "User" plus the friend's numeric
			// id.
			friend.transform.Find("FriendName").GetComponent<Text>().text = "User" + friendFromUserFriends["id"].i;
		}

        // The friend's level is computed from their exp with false as the farm flag.
        friend.transform.Find("FriendAvatar/FriendLevel/Lable_FriendLevel").GetComponent<Text>().text = GameState.Instance.getUserLevel(Convert.ToInt32(friendFromUserFriends["exp"].i), false).ToString();
        updateFriendGUIActionButton();
        friend.SetActive(true);
        actions.SetActive(false);
        leftSidebar.SetActive(false);

        editorButton.gameObject.SetActive(false);
        boatButton.gameObject.SetActive(false);
        truckButton.gameObject.SetActive(false);
        diaryButton.gameObject.SetActive(false);
        shopButton.gameObject.SetActive(false);
        homeButton.gameObject.SetActive(true);
    }

    /// <summary>
    /// In the Preloader scene the error window is found as a direct child; elsewhere it comes from
    /// the Windows dictionary.
    /// </summary>
    public void CloseErrorWindow()
    {
        bool isPreloader = SceneManager.GetActiveScene ().name == "Preloader";
        
        if (isPreloader) {
            GameObject _preloaderWindow = transform.Find ("ErrorWindow").gameObject;
            _preloaderWindow.GetComponent<Window> ().closeWindow (false);
        } else {
            Windows ["ErrorWindow"].GetComponent<Window> ().closeWindow (false);
        }
    }

    /// <summary>
    /// The visited user counts as a friend if listed in userFriends or outRequests; the button then
    /// shows "−" and removes, otherwise it shows "+" and adds.
    /// </summary>
    private void updateFriendGUIActionButton()
    {
        List<JSONObject> userFriend = GameManager.instance.userFriends.Where(item => item["id"].i.ToString() == GameManager.instance.friendId).ToList();
        userFriend.AddRange(GameManager.instance.outRequests.Where(item => item["id"].i.ToString() == GameManager.instance.friendId).ToList());
        Debug.Log(userFriend.Count);
        if (userFriend.Count > 0)
        {
            friend.transform.Find("AddFriendButton").GetComponent<Button>().onClick.RemoveAllListeners();
            friend.transform.Find("AddFriendButton/Text").GetComponent<Text>().text = "−";
            friend.transform.Find("AddFriendButton").GetComponent<Button>().onClick.AddListener(() =>
            {
                // Removal does not wait for the server reply; the user is dropped from every local
                // list at once and the button redraws.
                GameManager.instance.ServerActions.RemoveFriend(GameManager.instance.friendId, (downloadHandler) => {});
                GameManager.instance.userFriends.RemoveAll(item => item["id"].i.ToString() == GameManager.instance.friendId);
                GameManager.instance.outRequests.RemoveAll(item => item["id"].i.ToString() == GameManager.instance.friendId);
                GameManager.instance.inRequests.RemoveAll(item => item["id"].i.ToString() == GameManager.instance.friendId);
                GameManager.instance.userFriends.RemoveAll(item => item["id"].i.ToString() == GameManager.instance.friendId);
                updateFriendGUIActionButton();
            });
        }
        else
        {
            friend.transform.Find("AddFriendButton").GetComponent<Button>().onClick.RemoveAllListeners();
            friend.transform.Find("AddFriendButton/Text").GetComponent<Text>().text = "+";
            friend.transform.Find("AddFriendButton").GetComponent<Button>().onClick.AddListener(() =>
            {
                // A local request entry is built from friendObject and added to outRequests before
                // the server call, so the redraw at the end flips the button to "−" at once.
                JSONObject help = new JSONObject();

                help.AddField("id", Convert.ToInt64(GameManager.instance.friendId));
                help.AddField("out_user_id", 0);
                help.AddField("in_user_id", Convert.ToInt64(GameManager.instance.friendId));
                help.AddField("accepted", 0);
                help.AddField("facebook_id", GameManager.instance.friendObject["facebook_id"]);
                help.AddField("exp", GameManager.instance.friendObject["exp"]);

                GameManager.instance.outRequests.Add(help);
                GameManager.instance.ServerActions.AddFriend(GameManager.instance.friendId, (downloadHandler) => {
                    // Only a reply of "1" moves the entry into userFriends and clears it from both
                    // request lists.
                    if (downloadHandler.text == "1") {
                        GameManager.instance.userFriends.Add(GameManager.instance.outRequests.Where(randomFriend=>randomFriend["id"].i.ToString()==GameManager.instance.friendId).ToList()[0]);
                        GameManager.instance.outRequests.RemoveAll(item => item["id"].i.ToString() == GameManager.instance.friendId);
                        GameManager.instance.inRequests.RemoveAll(item => item["id"].i.ToString() == GameManager.instance.friendId);
                        updateFriendGUIActionButton();
                    }
                });
                updateFriendGUIActionButton();
            });
        }
    }
    public IEnumerator ScheduleRateMeWindow()
    {
        // Waits three seconds, then queues the rate window so it opens behind any window already
        // on screen.
        yield return new WaitForSeconds(3);

        GameManager.instance.GUI.QueueWindow("RateMe", null, () => { });
    }

    /// <summary>
    /// Holds the arguments of a deferred showWindow call until OnWindowClose can open it.
    /// </summary>
    private class WindowsQueueElement
    {
        public string Name;
        public object Payload;
        public Action Callback;

        public WindowsQueueElement(string name, object payload, Action callback)
        {
            Name = name;
            Payload = payload;
            Callback = callback;
        }
    }
}
