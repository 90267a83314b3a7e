/*
 * Runs the orders map window: it places one pin per open order on region slots, shows a detail
 * panel for the selected order, and handles the send, cancel and speed-up actions. Init redraws
 * regions and pins and then picks an order. Pin clicks and region clicks both go through
 * SelectOrder, which highlights the tab and region and rebuilds the panel through RedrawOrderInfo.
 * State shared between methods is the _pins map, the selected order and region ids, and a
 * millisecond send-cooldown timestamp that Update reads every frame to animate the countdowns.
 * Awake must run before anything else, because every other method uses the objects it looks up.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SmartLocalization;
using UnityEngine;
using UnityEngine.UI;
using Random = UnityEngine.Random;

public class OrdersWindow : Window
{
    /// <summary>
    /// Length of the send cooldown in milliseconds. It is added to the current time when an order
    /// is sent, and it is the divisor that turns the remaining cooldown into the send button's fill
    /// fraction.
    /// </summary>
    public const int ORDER_TRIP_TIME = 13000;

    /// <summary>
    /// Set up in the inspector. An order's region value is an index into regions, and its pin value
    /// is an index into that region's pins.
    /// </summary>
    [Serializable]
    public class RegionInfo
    {
        /// <summary>
        /// Used as a localization key, not shown directly: RedrawOrderInfo passes it to
        /// LanguageManager.GetTextValue.
        /// </summary>
        public string regionName;
        public GameObject regionObject;
        public List<PinInfo> pins;
    }

    [Serializable]
    public class PinInfo
    {
        /// <summary>
        /// Localization key for the city label, looked up the same way as regionName.
        /// </summary>
        public string cityName;
        /// <summary>
        /// Slot under which DrawPin parents an order's pin; ClearPinPositions empties these slots.
        /// </summary>
        public GameObject pinObject;
    }

    public List<RegionInfo> regions;

    /// <summary>
    /// Hidden template objects found in Awake. DrawPin and RedrawOrderInfo clone them with
    /// Instantiate and activate the clones.
    /// </summary>
    private GameObject _exampleNormalPin;
    private GameObject _exampleReadyPin;
    private GameObject _exampleCanceledPin;
    private GameObject _exampleSuperNormalPin;
    private GameObject _exampleSuperReadyPin;
    private GameObject _exampleOrderItemYes;
    private GameObject _exampleOrderItemNo;
    private GameObject _exampleSuperOrderItemYes;
    private GameObject _exampleSuperOrderItemNo;
    /// <summary>
    /// Fixed parts of the detail panel that RedrawOrderInfo shows, hides or fills in for each kind
    /// of order.
    /// </summary>
    private GameObject _orderExp;
    private GameObject _orderMoney;
    private GameObject _orderCancelButton;
    private GameObject _orderItemsContainer;
    private GameObject _orderSuperItemsContainer;
    private GameObject _orderCancelContainer;
    private GameObject _costCaption;
    /// <summary>
    /// Two send buttons, each with a countdown overlay. The inactive one shows a cancelled order's
    /// countdown, and the active one shows the send cooldown; Update animates both overlays.
    /// </summary>
    private GameObject _sendButtonInactive;
    private GameObject _sendButtonInactiveProgress;
    private GameObject _sendButtonInactiveProgressFiller;
    private GameObject _sendButtonInactiveProgressLabel;
    private GameObject _sendButtonActive;
    private GameObject _sendButtonActiveProgress;
    private GameObject _sendButtonActiveProgressFiller;
    private GameObject _sendButtonActiveProgressLabel;
    private GameObject _messageCaption;
    private GameObject _regionName;
    private GameObject _cityName;
    private GameObject _heroProgress;
    private GameObject _cancelOrderText;
    private GameObject _heroAvatar;
    private GameObject _messageCircles;
    private GameObject _lockedHero;
    private GameObject _heroPlace;
    private GameObject _heroText;
    private GameObject _cancelSpeedUpButton;
    private TabSwitcher _tabSwitcher;
    /// <summary>
    /// Counts region buttons set up as unlocked, so that RedrawMapRegions can skip its work once
    /// the count equals regions_max.
    /// </summary>
    private int _regionsInited;
    /// <summary>
    /// Maps order id to its instantiated pin. DrawPin adds with Dictionary.Add, which throws on a
    /// duplicate key, so an existing entry has to be removed first, as CancelCurrentOrder and
    /// RedrawUnavailablePins do.
    /// </summary>
    private Dictionary<int, GameObject> _pins = new Dictionary<int, GameObject>();
    /// <summary>
    /// -1 means no order is selected yet. Init falls back to the first order in the list when this
    /// id is not in the orders dictionary.
    /// </summary>
    private int _currentlySelectedOrder = -1;
    /// <summary>
    /// -1 means no region is highlighted, so the first SelectOrder has no old region to reset.
    /// </summary>
    private int _currentlySelectedRegion = -1;
    /// <summary>
    /// Absolute time in milliseconds when sending is allowed again. It starts at -1, so the
    /// cooldown is over from the start.
    /// </summary>
    private long _nextOrderAvailabilityTime = -1;

    /// <summary>
    /// GameObject.Find only returns active objects, so the templates are found first and then
    /// deactivated; a later Find by the same path would return null. The lookups that use
    /// transform.Find search only under this window but also reach inactive children.
    /// </summary>
    private void Awake()
    {
        _exampleNormalPin = GameObject.Find("Map/MapMask/MapRegion1/PinPosition2/PinNormal");
        _exampleNormalPin.SetActive(false);
        _exampleReadyPin = GameObject.Find("Map/MapMask/MapRegion1/PinPosition1/PinNormalReady");
        _exampleReadyPin.SetActive(false);
        _exampleCanceledPin = GameObject.Find("Map/MapMask/MapRegion1/PinPosition3/PinCancelled");
        _exampleCanceledPin.SetActive(false);
        _exampleSuperNormalPin = GameObject.Find("Map/MapMask/MapRegion2/PinPosition1/PinNewHero");
        _exampleSuperNormalPin.SetActive(false);
        _exampleSuperReadyPin = GameObject.Find("Map/MapMask/MapRegion2/PinPosition2/PinNewHeroReady");
        _exampleSuperReadyPin.SetActive(false);
        _exampleOrderItemYes = GameObject.Find("OrderInfo/OrderPanel/OrderItemYes");
        _exampleOrderItemYes.SetActive(false);
        _exampleOrderItemNo = GameObject.Find("OrderInfo/OrderPanel/OrderItemNo");
        _exampleOrderItemNo.SetActive(false);
        _exampleSuperOrderItemYes = GameObject.Find("OrderInfo/SuperOrderPanel/SuperOrderItemYes");
        _exampleSuperOrderItemYes.SetActive(false);
        _exampleSuperOrderItemNo = GameObject.Find("OrderInfo/SuperOrderPanel/SuperOrderItemNo");
        _exampleSuperOrderItemNo.SetActive(false);
        _orderExp = GameObject.Find("OrderInfo/Reward/Exp");
        _orderMoney = GameObject.Find("OrderInfo/Reward/Gold");
        _orderCancelButton = GameObject.Find("OrderInfo/CancelButton");
        _orderItemsContainer = GameObject.Find("OrderInfo/OrderPanel");
        _orderSuperItemsContainer = GameObject.Find("OrderInfo/SuperOrderPanel");
        _orderCancelContainer = GameObject.Find("OrderInfo/CanceledOrder");
        _costCaption = transform.Find("OrderInfo/RewardCaption").gameObject;
        _sendButtonInactive = GameObject.Find("ButtonInactive");
        _sendButtonInactiveProgress = GameObject.Find("ButtonInactive/ExpProgress");
        _sendButtonInactiveProgressFiller = GameObject.Find("ButtonInactive/ExpProgress/Filler");
        _sendButtonInactiveProgressLabel = GameObject.Find("ButtonInactive/ExpProgress/Label");
        _sendButtonActive = GameObject.Find("ButtonActive");
        _sendButtonActiveProgress = GameObject.Find("ButtonActive/ExpProgress");
        _sendButtonActiveProgressFiller = GameObject.Find("ButtonActive/ExpProgress/Filler");
        _sendButtonActiveProgressLabel = GameObject.Find("ButtonActive/ExpProgress/Label");
        _messageCaption = transform.Find("Map/MapMask/HeroTextBubble/MessageCaption").gameObject;
        _regionName = GameObject.Find("Map/MapMask/HeroTextBubble/MessageCaption/MapRegionName");
        _cityName = GameObject.Find("Map/MapMask/HeroTextBubble/MessageCaption/CityName");
        _heroProgress = GameObject.Find("OrderInfo/HeroPresentProgress");
        _cancelOrderText = transform.Find("Map/MapMask/HeroTextBubble/CancelOrderMessage").gameObject;
        _heroAvatar = transform.Find("Map/MapMask/HeroAvatar").gameObject;
        _messageCircles = transform.Find("Map/MapMask/MessageCircles").gameObject;
        _heroPlace = transform.Find("Map/MapMask/HeroAvatar/HeroMask/HeroLeft").gameObject;
        _lockedHero = transform.Find("Map/MapMask/HeroAvatar/HeroMask/LockedHero").gameObject;
        _heroText = transform.Find("Map/MapMask/HeroTextBubble/MessageText").gameObject;
        _cancelSpeedUpButton = GameObject.Find("OrderInfo/CanceledOrder/GreenButton");
        _tabSwitcher = transform.Find("Map").GetComponent<TabSwitcher>();
    }

    private void Update()
    {
        // Send cooldown countdown. The overlay stays visible until the cooldown passes and then
        // hides itself, which also ends the early return in SendCurrentOrder.
        if (_sendButtonActiveProgress.activeSelf)
        {
            var now = Helpers.GetCurrentTimeInMilliseconds();
            if (now < _nextOrderAvailabilityTime)
            {
                // Remaining cooldown in ms. Example: 6500 left gives fill 6500/13000 = 0.5.
                // Because progress is a long, progress / 1000 is integer division and gives 6, and
                // the label shows 6 + 1 = "7".
                var progress = _nextOrderAvailabilityTime - now;

                _sendButtonActiveProgressFiller.GetComponent<Image>().fillAmount = progress / (float)ORDER_TRIP_TIME;
                _sendButtonActiveProgressLabel.GetComponent<Text>().text = (Mathf.CeilToInt(progress / 1000) + 1).ToString();
            }
            else
            {
                _sendButtonActiveProgress.SetActive(false);
            }
        }

        // Countdown for a cancelled order. It reads the selected order straight from the
        // dictionary, so that order has to be present while the inactive overlay is visible.
        if (_sendButtonInactive.activeSelf && _sendButtonInactiveProgress.activeSelf)
        {
            var now = Helpers.GetCurrentTimeInMilliseconds();
            // Cancel times are stored in seconds and scaled by 1000L to match the millisecond
            // clock as a long. Example: start 100, finish 160 and now 130000 ms give 30000 ms
            // remaining, fill 30000/60000 = 0.5, and a label of SecondsToHHMMSS(31).
            if (now < GameState.Instance.ordersHolder.dict[_currentlySelectedOrder].cancel_finish_time * 1000L)
            {
                var progress = GameState.Instance.ordersHolder.dict[_currentlySelectedOrder].cancel_finish_time * 1000L - now;

                _sendButtonInactiveProgressFiller.GetComponent<Image>().fillAmount = progress / (float)(GameState.Instance.ordersHolder.dict[_currentlySelectedOrder].cancel_finish_time * 1000L - GameState.Instance.ordersHolder.dict[_currentlySelectedOrder].cancel_start_time * 1000L);
                _sendButtonInactiveProgressLabel.GetComponent<Text>().text = Helpers.SecondsToHHMMSS(Mathf.CeilToInt(progress / 1000) + 1);
            }
        }

        // Runs every frame. The callback syncs the pins with the orders dictionary. If the
        // selected order has been removed, it selects the first order in the list, which therefore
        // must not be empty.
        GameState.Instance.CheckCanceledOrders(() =>
        {
            RedrawUnavailablePins();
            if (!GameState.Instance.ordersHolder.dict.ContainsKey(_currentlySelectedOrder))
            {
                SelectOrder(GameState.Instance.ordersHolder.list[0].id);
            }
        });
    }

    public override void Init(object payload, Action callback)
    {
        base.Init(payload, callback);
        // Only a non-negative boxed int preselects an order. In any other case the field keeps its
        // earlier value, and the fallback below applies if that id is not a current order.
        if (payload != null && payload is int && (int)payload >= 0)
        {
            _currentlySelectedOrder = (int)payload;
        }

        SoundPlayer.instance.PlayOrderHouse();

        // Regions come first, then pins, then selection, because SelectOrder needs the pins the
        // tab switcher selects from and the region buttons it animates.
        RedrawMapRegions();
        RedrawPins();
        SelectOrder(GameState.Instance.ordersHolder.dict.ContainsKey(_currentlySelectedOrder) ? _currentlySelectedOrder : GameState.Instance.ordersHolder.list[0].id);
    }

    public void RedrawMapRegions()
    {
        // Example: with regions_max 3, the first call raises the counter to 3, so later calls at
        // the same level return here.
        if (_regionsInited == LevelConfiguration.getCurrentLevelConfiguration().regions_max)
            return;

        // The seven map region buttons are found by the names MapRegion1 to MapRegion7. The loop
        // uses a zero-based i, so MapRegion(i+1) is unlocked when i < regions_max.
        for (int i = 0; i < 7; ++i)
        {
            var region = GameObject.Find("Map/MapMask/MapRegion" + (i + 1)).GetComponent<Button>();

            // Pending triggers are cleared so that a trigger queued earlier cannot override the
            // state forced below.
            region.animator.ResetTrigger("Normal");
            region.animator.ResetTrigger("Highlighted");
            region.animator.ResetTrigger("Pressed");
            region.animator.ResetTrigger("Disabled");

            if (i < LevelConfiguration.getCurrentLevelConfiguration().regions_max)
            {
                // Every trigger is mapped to the same state, so hover or press cannot change how
                // the button looks. Unlocked regions always show "Normal", and CrossFade with 0.01
                // switches almost at once.
                region.animationTriggers.normalTrigger = "Normal";
                region.animationTriggers.highlightedTrigger = "Normal";
                region.animationTriggers.pressedTrigger = "Normal";
                region.animationTriggers.disabledTrigger = "Normal";

                region.animator.SetTrigger("Normal");
                region.animator.CrossFade("Normal", 0.01f);
                ++_regionsInited;
            }
            else
            {
                // Locked regions are held in "Disabled" in the same way. SelectRegion shows the
                // unlock level when one of them is clicked.
                region.animationTriggers.normalTrigger = "Disabled";
                region.animationTriggers.highlightedTrigger = "Disabled";
                region.animationTriggers.pressedTrigger = "Disabled";
                region.animationTriggers.disabledTrigger = "Disabled";

                region.animator.SetTrigger("Disabled");
                region.animator.CrossFade("Disabled", 0.01f);
            }
        }
    }

    public void RedrawUnavailablePins()
    {
        // Removes at most one pin per call. The break is also needed because removing from _pins
        // while enumerating it would throw.
        foreach (var orderId in _pins.Keys)
        {
            if (!GameState.Instance.ordersHolder.dict.ContainsKey(orderId))
            {
                Destroy(_pins[orderId]);
                _pins.Remove(orderId);
                break;
            }
        }

        // Checked after the removal above. If the selected order's pin was just destroyed, or
        // never existed, the selection moves to the pin added below.
        var currentOrderIsNew = !_pins.ContainsKey(_currentlySelectedOrder);
        var newOrderId = -1;
        // Adds at most one missing pin per call. newOrderId stays -1 when nothing is added.
        foreach (var orderId in GameState.Instance.ordersHolder.dict.Keys)
        {
            // An order with finish == -1 gets no pin, as in RedrawPins.
            if (!_pins.ContainsKey(orderId) && GameState.Instance.ordersHolder.dict[orderId].finish != -1)
            {
                DrawPin(orderId, GameState.Instance.ordersHolder.dict[orderId]);
                newOrderId = orderId;
                break;
            }
        }

        if (currentOrderIsNew)
            SelectOrder(newOrderId);
    }

    public void RedrawPins()
    {
        // Rebuilds every pin from scratch: the id map and the pin slots are emptied first, so Add
        // in DrawPin meets no duplicates.
        ClearPinPositions();

        foreach (var orderId in GameState.Instance.ordersHolder.dict.Keys)
        {
            if (GameState.Instance.ordersHolder.dict[orderId].finish != -1)
                DrawPin(orderId, GameState.Instance.ordersHolder.dict[orderId]);
        }
    }

    public void DrawPin(int orderId, UserOrder order)
    {
        GameObject pin;

        // A positive cancel_finish_time marks a cancelled order and takes priority over pattern.
        // Otherwise the "ready" template is chosen when the player already holds the order's full
        // cost.
        if (order.cancel_finish_time > 0)
        {
            pin = Instantiate(_exampleCanceledPin);
        }
        else if (order.pattern == UserOrder.PATTERN_SUPER)
        {
            if (GameState.Instance.HasItems(order.cost))
                pin = Instantiate(_exampleSuperReadyPin);
            else
                pin = Instantiate(_exampleSuperNormalPin);
        }
        else
        {
            if (GameState.Instance.HasItems(order.cost))
                pin = Instantiate(_exampleReadyPin);
            else
                pin = Instantiate(_exampleNormalPin);
        }

        // Links the pin to its order id, so that _tabSwitcher.SelectTab(orderId) in SelectOrder
        // highlights this pin.
        pin.GetComponent<TabSwitcher>().customTabId = orderId;

        pin.SetActive(true);
        // worldPositionStays false keeps the template's local layout under the slot, instead of
        // preserving its world position.
        pin.transform.SetParent(regions[order.region].pins[order.pin].pinObject.transform, false);
        
        // Only uncancelled pins get a hero icon; cancelled pins use their template as it is. The
        // icon key is built from the hero id of the order's result items.
        if (order.cancel_finish_time == 0)
        {
            pin.transform.Find("Hero").GetComponent<Image>().sprite =
                GameManager.instance.icons["tab_her_" + Helpers.GetHeroId(order.result) + "_i"];

            // The Super marker stays visible only for special and super orders.
            if (order.pattern != UserOrder.PATTERN_SPECIAL && order.pattern != UserOrder.PATTERN_SUPER)
                pin.transform.Find("Super").gameObject.SetActive(false);
        }

        // Clicking the pin that is already selected does nothing, which avoids rebuilding the
        // panel for no change.
        pin.GetComponent<Button>().onClick.AddListener(() =>
        {
            if (_currentlySelectedOrder != orderId)
            {
                SelectOrder(orderId);
            }
        });

        _pins.Add(orderId, pin);
    }

    /// <summary>
    /// The order must exist in the orders dictionary. RedrawOrderInfo uses the parameter, not the
    /// field, so it can run before the fields are updated at the end.
    /// </summary>
    public void SelectOrder(int orderId)
    {
        _tabSwitcher.SelectTab(orderId);

        RedrawOrderInfo(orderId);

        var order = GameState.Instance.ordersHolder.dict[orderId];

        // Region animation changes only when the region changes. The old region goes back to
        // "Normal" and the new one is held in "Pressed", with all four triggers mapped as in
        // RedrawMapRegions.
        if (_currentlySelectedRegion != order.region)
        {
            if (_currentlySelectedRegion != -1)
            {
                var oldRegion = regions[_currentlySelectedRegion].regionObject.GetComponent<Button>();

                oldRegion.animator.ResetTrigger("Normal");
                oldRegion.animator.ResetTrigger("Highlighted");
                oldRegion.animator.ResetTrigger("Pressed");
                oldRegion.animator.ResetTrigger("Disabled");

                oldRegion.animationTriggers.normalTrigger = "Normal";
                oldRegion.animationTriggers.highlightedTrigger = "Normal";
                oldRegion.animationTriggers.pressedTrigger = "Normal";
                oldRegion.animationTriggers.disabledTrigger = "Normal";

                oldRegion.animator.SetTrigger("Normal");
                oldRegion.animator.CrossFade("Normal", 0.1f);
            }

            var newRegion = regions[order.region].regionObject.GetComponent<Button>();

            newRegion.animator.ResetTrigger("Normal");
            newRegion.animator.ResetTrigger("Highlighted");
            newRegion.animator.ResetTrigger("Pressed");
            newRegion.animator.ResetTrigger("Disabled");

            newRegion.animationTriggers.normalTrigger = "Pressed";
            newRegion.animationTriggers.highlightedTrigger = "Pressed";
            newRegion.animationTriggers.pressedTrigger = "Pressed";
            newRegion.animationTriggers.disabledTrigger = "Pressed";

            newRegion.animator.SetTrigger("Pressed");
            newRegion.animator.CrossFade("Pressed", 0.1f);
        }

        _currentlySelectedOrder = orderId;
        _currentlySelectedRegion = order.region;
    }

    /// <summary>
    /// regionId is 1-based: it is compared with order.region + 1 and used in the MapRegion object
    /// name. Orders with finish == -1 have no pin and are skipped here too.
    /// </summary>
    public void SelectRegion(int regionId)
    {
        var ordersOfRegion = GameState.Instance.ordersHolder.list.Where(userOrder =>
        {
            return userOrder.region == regionId - 1 && userOrder.finish != -1;
        }).ToList();

        // With several orders, ready ones (cost fully held) are preferred. A different order from
        // the current one is chosen whenever possible, so repeated clicks cycle through the
        // region.
        if (ordersOfRegion.Count > 1)
        {
            var readyOrdersOfRegion = ordersOfRegion.Where(userOrder =>
            {
                return GameState.Instance.HasItems(userOrder.cost);
            }).ToList();

            var newOrderId = -1;

            if (readyOrdersOfRegion.Count > 1)
            {
                // With two or more ready orders, ids are drawn at random until one differs from
                // the current selection.
                while (newOrderId == -1 || newOrderId == _currentlySelectedOrder)
                    newOrderId = readyOrdersOfRegion[Random.Range(0, readyOrdersOfRegion.Count)].id;
            }
            else if (readyOrdersOfRegion.Count > 0 && _currentlySelectedOrder != readyOrdersOfRegion[0].id)
            {
                newOrderId = readyOrdersOfRegion[0].id;
            }

            // Reached when no ready order exists or the single ready one is already selected.
            // Example: ready [A], A is current, region has [A, B], so random draws repeat until B
            // is picked. Termination relies on ordersOfRegion holding more than one distinct id.
            if (newOrderId == -1)
            {
                newOrderId = ordersOfRegion[Random.Range(0, ordersOfRegion.Count)].id;
                while (newOrderId == _currentlySelectedOrder)
                    newOrderId = ordersOfRegion[Random.Range(0, ordersOfRegion.Count)].id;
            }

            if (_currentlySelectedOrder != newOrderId)
                SelectOrder(newOrderId);
        }
        else if (ordersOfRegion.Count > 0)
        {
            if (_currentlySelectedOrder != ordersOfRegion[0].id)
                SelectOrder(ordersOfRegion[0].id);
        }
        else
        {
            // A region with no orders shows a message only if it is still locked. The unlock level
            // is the id of the first level config whose regions_max equals regionId. Example:
            // regionId 5 matches a level with id 8, and the formatted text uses 8.
            var maxRegion = LevelConfiguration.getCurrentLevelConfiguration().regions_max;
            if (regionId > maxRegion)
            {
                var level = -1;
                for (int i = 0; i < GameConfiguration.levels.list.Count; ++i)
                {
                    if (GameConfiguration.levels.list[i].regions_max == regionId)
                    {
                        level = GameConfiguration.levels.list[i].id;
                        break;
                    }
                }

                if (level != -1)
                {

                    GameManager.instance.GUI.ShowAnimTextMessage(transform.Find("Map/MapMask/MapRegion" + regionId).position,
                        string.Format(LanguageManager.Instance.GetTextValue("shop_available_at"), level));
                }
            }
        }
    }

    public void RedrawOrderInfo(int orderId)
    {
        // Whole seconds, the same unit as cancel_start_time and cancel_finish_time, which are
        // compared with it directly below.
        var now = Helpers.GetCurrentTime();

        // Both item lists are passed through this helper before new item entries are instantiated
        // into them further down.
        Helpers.RemoveAllInactiveChildren(_orderItemsContainer);
        Helpers.RemoveAllInactiveChildren(_orderSuperItemsContainer);

        var order = GameState.Instance.ordersHolder.dict[orderId];
        // Cancelled order: the reward, hero and item parts are hidden, and the panel shows the
        // cancel message, a diamond speed-up button and the inactive send button with the cancel
        // countdown.
        if (order.cancel_finish_time > 0)
        {
            _regionName.SetActive(false);
            _cityName.SetActive(false);
            _orderExp.SetActive(false);
            _orderMoney.SetActive(false);
            _heroProgress.SetActive(false);
            _orderItemsContainer.SetActive(false);
            _orderSuperItemsContainer.SetActive(false);
            _orderCancelContainer.SetActive(true);
            _costCaption.SetActive(false);
            _sendButtonInactive.SetActive(true);
            _sendButtonActive.SetActive(false);
            _messageCaption.SetActive(false);
            _cancelOrderText.SetActive(true);
            _heroAvatar.SetActive(false);
            _messageCircles.SetActive(false);
            _heroText.SetActive(false);

            _orderCancelButton.GetComponent<Button>().interactable = false;
            // Speed-up cost is based on the seconds left in the cancel. The layout rebuilds make
            // text-sized elements fit the new number in the same frame.
            _cancelSpeedUpButton.transform.Find("Count").GetComponent<Text>().text = Helpers.GetSpeedUpCost(order.cancel_finish_time - now).ToString();
            LayoutRebuilder.ForceRebuildLayoutImmediate(_cancelSpeedUpButton.transform.Find("Count").transform as RectTransform);
            LayoutRebuilder.ForceRebuildLayoutImmediate(_cancelSpeedUpButton.transform as RectTransform);
            _sendButtonInactive.transform.Find("ExpProgress/Label").GetComponent<Text>().text = Helpers.SecondsToHHMMSS(order.cancel_finish_time - now);
            // Fill starts at remaining/total and then falls toward 0. Example: 20 s left of a 60 s
            // cancel gives 0.333.
            _sendButtonInactive.transform.Find("ExpProgress/Filler").GetComponent<Image>().fillAmount = (order.cancel_finish_time - now) / (float)(order.cancel_finish_time - order.cancel_start_time);
        } 
        else
        {
            _regionName.SetActive(true);
            _cityName.SetActive(true);
            _regionName.GetComponent<Text>().text = LanguageManager.Instance.GetTextValue(regions[order.region].regionName);
            _cityName.GetComponent<Text>().text = LanguageManager.Instance.GetTextValue(regions[order.region].pins[order.pin].cityName);

            _orderExp.SetActive(true);
            _orderMoney.SetActive(true);
            _messageCaption.SetActive(true);
            _cancelOrderText.SetActive(false);
            _heroAvatar.SetActive(true);
            _messageCircles.SetActive(true);

            // Reward labels are filled from Exp and Gold entries in result; other result items are
            // ignored here.
            for (int i = 0; i < order.result.Count; ++i)
            {
                if (order.result[i].item_id == (int)ItemType.Exp)
                {
                    _orderExp.transform.Find("Text").GetComponent<Text>().text = order.result[i].item_count.ToString();
                }
                else if (order.result[i].item_id == (int)ItemType.Gold)
                {
                    _orderMoney.transform.Find("Text").GetComponent<Text>().text = order.result[i].item_count.ToString();
                }
            }

            if (order.pattern == UserOrder.PATTERN_NORMAL || order.pattern == UserOrder.PATTERN_SPECIAL)
            {
                // Takes the first result item in the hero item range and turns it into a 1-based
                // hero number. Example: the item id FirstHero + 2 gives hero 3. The query throws
                // if result has no hero item.
                var heroId = (from item in order.result where item.item_id >= (int)ItemType.FirstHero && item.item_id <= (int)ItemType.LastHero select item).ToList()[0].item_id - (int)ItemType.FirstHero + 1;
                var heroCount = GameState.Instance.getItemCount((int)ItemType.FirstHero + heroId - 1);
                // The hero item count packs level and progress. Example: 250 gives level 2 with 50
                // shown on the bar, and the label shows level 3 because it is 1-based.
                var heroLevel = Mathf.FloorToInt(heroCount / 100f);
                var heroCountInPercent = heroCount - heroLevel * 100;
                _heroProgress.SetActive(true);
                _heroProgress.GetComponent<ProgressBar.ProgressBarBehaviour>().SetCurrentValue(heroCountInPercent);
                _heroProgress.transform.Find("Image/Text").GetComponent<Text>().text = (heroLevel + 1).ToString();

                _orderItemsContainer.SetActive(true);
                _orderSuperItemsContainer.SetActive(false);
                _orderCancelContainer.SetActive(false);
                _costCaption.SetActive(true);

                _sendButtonInactive.SetActive(false);
                _sendButtonActive.SetActive(true);

                // Only normal orders with start_order_id 0 can be cancelled; special orders and
                // linked orders cannot.
                if (order.pattern == UserOrder.PATTERN_NORMAL && order.start_order_id == 0)
                    _orderCancelButton.GetComponent<Button>().interactable = true;
                else
                    _orderCancelButton.GetComponent<Button>().interactable = false;

                for (int i = 0; i < order.cost.Count; ++i)
                {
                    GameObject item;

                    // Each cost item uses the "Yes" or "No" template depending on whether the held
                    // count covers the needed count.
                    if (GameState.Instance.getItemCount(order.cost[i].item_id) >= order.cost[i].item_count)
                        item = Instantiate(_exampleOrderItemYes, _orderItemsContainer.transform);
                    else
                        item = Instantiate(_exampleOrderItemNo, _orderItemsContainer.transform);

                    item.SetActive(true);
                    item.GetComponent<Image>().sprite = GameManager.instance.icons[GameConfiguration.GetItem(order.cost[i].item_id).image + "_i"];
                    item.transform.Find("ItemCounter/Need").GetComponent<Text>().text = order.cost[i].item_count.ToString();
                    item.transform.Find("ItemCounter/Have").GetComponent<Text>().text = GameState.Instance.getItemCount(order.cost[i].item_id).ToString();

                    item.GetComponent<ItemWithHint>().Init(GameConfiguration.GetItem(order.cost[i].item_id), item.GetComponent<RectTransform>());

                    LayoutRebuilder.ForceRebuildLayoutImmediate(item.transform.Find("ItemCounter/Need").transform as RectTransform);
                    LayoutRebuilder.ForceRebuildLayoutImmediate(item.transform.Find("ItemCounter/Have").transform as RectTransform);
                    LayoutRebuilder.ForceRebuildLayoutImmediate(item.transform.Find("ItemCounter").transform as RectTransform);
                }

                _lockedHero.SetActive(false);
                _heroPlace.SetActive(true);
                Helpers.RemoveAllInactiveChildren(_heroPlace);
                // Hero art is loaded from Resources by hero number, for example "Heroes/Hero3",
                // into a hero slot that has just been cleared.
                var prefab = Instantiate(Resources.Load("Heroes/Hero" + heroId) as GameObject);
                prefab.transform.SetParent(_heroPlace.transform, false);

                prefab.SetActive(true);

                string heroText = null;
                // Special orders use their configured text. Until the Tutorial_08 quest is done, a
                // fixed tutorial hint is shown. After that a random line is picked from this
                // hero's entries and the generic entries with hero_id 0, so at least one such
                // entry must exist.
                if (order.pattern == UserOrder.PATTERN_SPECIAL)
                {
                    heroText = GameConfiguration.GetTranslation(GameConfiguration.specialOrderConfiguration.dict[order.start_order_id].text);
                }
                else if (!GameManager.instance.TutorialEngine.IsQuestCompleted("Tutorial_08"))
                {
                    heroText = LanguageManager.Instance.GetTextValue("tutorial9_hint2");
                }
                else
                {
                    var list = GameConfiguration.heroOrderTextConfiguration.list.Where(orderText =>
                    {
                        return orderText.hero_id == heroId || orderText.hero_id == 0;
                    }).ToList();

                    heroText = GameConfiguration.GetTranslation(list[Random.Range(0, list.Count)].text);
                }

                if (heroText != null)
                {
                    _heroText.SetActive(true);
                    // Prefixed with the hero's translated name, for example "Name: text", then
                    // laid out at once so the bubble fits.
                    _heroText.GetComponent<Text>().text = GameConfiguration.GetTranslation(GameConfiguration.heroConfiguration.dict[heroId].name) + ": " + heroText;
                    LayoutRebuilder.ForceRebuildLayoutImmediate(_heroText.transform as RectTransform);
                }
                else
                {
                    _heroText.SetActive(false);
                }

                // During the cooldown after a send, the active button still shows but with its
                // progress overlay, which makes SendCurrentOrder return early. The cooldown is in
                // milliseconds.
                if (Helpers.GetCurrentTimeInMilliseconds() >= _nextOrderAvailabilityTime)
                {
                    _sendButtonInactive.SetActive(false);
                    _sendButtonActive.SetActive(true);

                    _sendButtonActiveProgress.SetActive(false);
                }
                else
                {
                    _sendButtonInactive.SetActive(false);
                    _sendButtonActive.SetActive(true);

                    _sendButtonActiveProgress.SetActive(true);
                }
            }
            else
            {
                // Super order: the hero is shown locked and there is no progress bar or cancel.
                // The send button is active only when the full cost is held, and the inactive
                // state shows no countdown.
                _heroProgress.SetActive(false);
                _orderItemsContainer.SetActive(false);
                _orderSuperItemsContainer.SetActive(true);
                _orderCancelContainer.SetActive(false);
                _costCaption.SetActive(true);

                if (GameState.Instance.HasItems(order.cost))
                {
                    if (Helpers.GetCurrentTimeInMilliseconds() >= _nextOrderAvailabilityTime)
                    {
                        _sendButtonInactive.SetActive(false);
                        _sendButtonActive.SetActive(true);

                        _sendButtonActiveProgress.SetActive(false);
                    }
                    else
                    {
                        _sendButtonInactive.SetActive(false);
                        _sendButtonActive.SetActive(true);

                        _sendButtonActiveProgress.SetActive(true);
                    }
                }
                else
                {
                    _sendButtonActive.SetActive(false);
                    _sendButtonInactive.SetActive(true);

                    _sendButtonInactiveProgress.SetActive(false);
                }

                _orderCancelButton.GetComponent<Button>().interactable = false;

                _heroPlace.SetActive(false);
                _heroText.SetActive(true);
                _heroText.GetComponent<Text>().text = LanguageManager.Instance.GetTextValue("orders_center_super");
                LayoutRebuilder.ForceRebuildLayoutImmediate(_heroText.transform as RectTransform);

                // Same hero-number conversion as the normal branch; it is used here to pick the
                // locked "hero{n}_new" image.
                var heroId = (from item in order.result where item.item_id >= (int)ItemType.FirstHero && item.item_id <= (int)ItemType.LastHero select item).ToList()[0].item_id - (int)ItemType.FirstHero + 1;
                _lockedHero.SetActive(true);
                _lockedHero.GetComponent<Image>().sprite = GameManager.instance.icons["hero" + heroId + "_new"];

                for (int i = 0; i < order.cost.Count; ++i)
                {
                    GameObject item;

                    if (GameState.Instance.getItemCount(order.cost[i].item_id) >= order.cost[i].item_count)
                        item = Instantiate(_exampleSuperOrderItemYes, _orderSuperItemsContainer.transform);
                    else
                        item = Instantiate(_exampleSuperOrderItemNo, _orderSuperItemsContainer.transform);

                    item.SetActive(true);

                    item.GetComponent<ItemWithHint>().Init(GameConfiguration.GetItem(order.cost[i].item_id), item.GetComponent<RectTransform>());

                    item.transform.Find("Image").GetComponent<Image>().sprite = GameManager.instance.icons[GameConfiguration.GetItem(order.cost[i].item_id).image + "_i"];
                }
            }
        }
    }

    /// <summary>
    /// Ignored while the send cooldown overlay is visible.
    /// </summary>
    public void SendCurrentOrder()
    {
        if (_sendButtonActiveProgress.activeSelf)
            return;

        // When the truck is waiting to be unloaded, the cost goes through TryToBuy first. On
        // success, sendJob is queued to run when the truck unloads, the truck is clicked, and the
        // window closes. Otherwise the order is sent at once.
        if (GameManager.instance.Truck.IsWaitingForUnLoading())
        {
            GameState.Instance.TryToBuy(GameState.Instance.ordersHolder.dict[_currentlySelectedOrder].cost, "Order", GameState.Instance.ordersHolder.dict[_currentlySelectedOrder].pattern.ToString(), () =>
            {
                GameManager.instance.Truck.SetOnTruckUnload(sendJob);
                GameManager.instance.Truck.OnClick(true, string.Empty, 0);
                closeWindow(true);
            });
        }
        else
        {
            sendJob();
        }
    }

    private void sendJob()
    {
        // Everything below runs in SendOrder's callback and still reads the selected order from
        // the dictionary, so that order has to be present there at that point.
        GameState.Instance.SendOrder(GameState.Instance.ordersHolder.dict[_currentlySelectedOrder], () =>
        {
            // Starts the cooldown that Update shows and that SendCurrentOrder enforces.
            _nextOrderAvailabilityTime = Helpers.GetCurrentTimeInMilliseconds() + OrdersWindow.ORDER_TRIP_TIME;
            GameManager.instance.Truck.SendAway(GameState.Instance.ordersHolder.dict[_currentlySelectedOrder]);

            if (GameState.Instance.ordersHolder.dict[_currentlySelectedOrder].pattern == UserOrder.PATTERN_SPECIAL || GameState.Instance.ordersHolder.dict[_currentlySelectedOrder].pattern == UserOrder.PATTERN_SUPER)
            {
                // The translated dialog is JSON with entries under keys "0", "1" and so on, read
                // until a key is missing. A side of 0 is stored as -1, and the "left" and "right"
                // values are mapped the same way.
                var dialogs = new JSONObject(GameConfiguration.GetTranslation(GameConfiguration.specialOrderConfiguration.dict[GameState.Instance.ordersHolder.dict[_currentlySelectedOrder].start_order_id].dialog));
                var dialogList = new List<KeyValuePair<int, string>>();
                var k = 0;
                while (dialogs[k.ToString()] != null)
                {
                    dialogList.Add(new KeyValuePair<int, string>((int)dialogs[k]["side"].n != 0 ? (int)dialogs[k]["side"].n : -1, dialogs[k]["message"].str));
                    ++k;
                }

                var heroId = GameConfiguration.specialOrderConfiguration.dict[GameState.Instance.ordersHolder.dict[_currentlySelectedOrder].start_order_id].hero_id;

                // Super orders open the HeroShare window for the config's hero once the dialog
                // ends; special orders only show the dialog.
                if (GameState.Instance.ordersHolder.dict[_currentlySelectedOrder].pattern == UserOrder.PATTERN_SUPER)
                    GameManager.instance.GUI.ShowDialogPanel((int)dialogs["left"].n != 0 ? (int)dialogs["left"].n : -1, (int)dialogs["right"].n != 0 ? (int)dialogs["right"].n : -1,
                        dialogList, () =>
                        {
                            GameManager.instance.GUI.showWindow("HeroShare", heroId, () => { });
                        });
                else
                    GameManager.instance.GUI.ShowDialogPanel((int)dialogs["left"].n != 0 ? (int)dialogs["left"].n : -1, (int)dialogs["right"].n != 0 ? (int)dialogs["right"].n : -1,
                        dialogList, () =>
                        {
                            // nop
                        });
            }

            // Picks the order to preselect next time. Ready orders are preferred; when there are
            // none, or only the one just sent, every order in the list is considered.
            var readyOrders = GameState.Instance.ordersHolder.list.Where(userOrder =>
                {
                    return GameState.Instance.HasItems(userOrder.cost) && userOrder.finish != -1;
                }
            ).ToList();

            if (readyOrders.Count == 0 || (readyOrders.Count == 1 && readyOrders[0] == GameState.Instance.ordersHolder.dict[_currentlySelectedOrder]))
                readyOrders = GameState.Instance.ordersHolder.list;

            if (readyOrders.Count > 1 || (readyOrders.Count == 1 && readyOrders[0] != GameState.Instance.ordersHolder.dict[_currentlySelectedOrder]))
            {
                // Every other order with finish != -1 is selected in turn, so the last one in list
                // order stays selected. Example: with ready [A current, B, C], B and then C are
                // selected, and C remains.
                foreach (var userOrder in readyOrders)
                {
                    if (userOrder.id != _currentlySelectedOrder && userOrder.finish != -1)
                    {
                        SelectOrder(userOrder.id);
                    }
                }
            }

            closeWindow(true);
        });
    }

    /// <summary>
    /// After cancelling, the pin is destroyed and drawn again, because DrawPin picks its template
    /// from the order's state and adds with Dictionary.Add. Reselecting rebuilds the panel from the
    /// order's new state.
    /// </summary>
    public void CancelCurrentOrder()
    {
        GameState.Instance.CancelOrder(GameState.Instance.ordersHolder.dict[_currentlySelectedOrder]);
        Destroy(_pins[_currentlySelectedOrder]);
        _pins.Remove(_currentlySelectedOrder);
        DrawPin(_currentlySelectedOrder, GameState.Instance.ordersHolder.dict[_currentlySelectedOrder]);
        SelectOrder(_currentlySelectedOrder);
    }

    public void SpeedUpCurrentCanceledOrder()
    {
        // now is captured before the purchase. The price is based on the seconds left, and on
        // success the finish time is set to that moment, which ends the countdown. Example: 90 s
        // left gives GetSpeedUpCost(90) diamonds.
        var now = Helpers.GetCurrentTime();
        var order = GameState.Instance.ordersHolder.dict[_currentlySelectedOrder];
        GameState.Instance.TryToBuy(new List<ItemWithCount>() { new ItemWithCount() { item_id = ItemConfiguration.ITEM_DIAMONDS, item_count = Helpers.GetSpeedUpCost(order.cancel_finish_time - now) } }, "SpeedUp", "Order", () =>
        {
            GameState.Instance.ordersHolder.dict[_currentlySelectedOrder].cancel_finish_time = now;
        }, true);
    }

    /// <summary>
    /// Clearing _pins does not destroy pin objects. They are removed from the slots by the helper
    /// loop below.
    /// </summary>
    private void ClearPinPositions()
    {
        _pins.Clear();

        for (int i = 0; i < regions.Count; ++i)
        {
            for (int j = 0; j < regions[i].pins.Count; ++j)
            {
                Helpers.RemoveAllInactiveChildren(regions[i].pins[j].pinObject);
            }
        }
    }

    /// <summary>
    /// Sets the absolute millisecond time that ends the send cooldown, in the same unit as
    /// GetCurrentTimeInMilliseconds.
    /// </summary>
    public void SetNextOrderAvailabilityTime(long time)
    {
        _nextOrderAvailabilityTime = time;
    }
}
