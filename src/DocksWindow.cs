/*
 * Runs the dock window, which shows up to three ships. Each ship is addressed by a boat index from
 * 0 to 2 into parallel lists of ship objects, speed-up buttons and per-ship states. Init lays out
 * each boat in GameState's boats list from its start and finish times. Update then refreshes the
 * countdowns every frame and turns an away ship into an arriving one once its finish time passes.
 * Order boxes are filled through one shared load panel: PositionLoadPanel stores which boat and
 * box it refers to, and LoadBox and RequestHelp act on that stored pair, so the panel must be
 * opened first. Once every cost is met, the boat is dispatched for a randomised time, and
 * collecting its result deletes the boat and refills the slot with the boat
 * BoatsGenerator.CheckBoats leaves at that index.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using SmartLocalization;
using System;
using System.Linq;
using System.Collections.Generic;

/// <summary>
/// Inherits Init(payload, callback) from Window. RequestHelp, LoadBox, SpeedUpShip, CollectBoxes,
/// BuyNewBoat and CheckBoatsForDelivery are public entry points that nothing in this class calls.
/// </summary>
public class DocksWindow : Window {
	/// <summary>
	/// Indexed by UserBoat.index (0 to 2), while animation clip names use index + 1, so boat 0
	/// plays "Ship1_…".
	/// </summary>
	private List<GameObject> _ships;
	private List<GameObject> _speedUpShipButtons;

	/// <summary>
	/// The values stored in _shipStates. LOAD waits for cargo, DISPATCHING is set when the load
	/// clip starts, AWAY means the countdown is running, and ARRIVING means the ship is back and
	/// can be collected.
	/// </summary>
	private const int SHIP_STATE_LOAD = 0;
	private const int SHIP_STATE_DISPATCHING = 1;
	private const int SHIP_STATE_AWAY = 2;
	private const int SHIP_STATE_ARRIVING = 3;

	private List<int> _shipStates;
	private GameObject _loadPanel;
	private UserBoat _loadPanelUserBoat;
	/// <summary>
	/// Stays -1 until a box is tapped. LoadBox and RequestHelp index userBoat.cost with it, so they
	/// depend on PositionLoadPanel having run.
	/// </summary>
	private int _loadPanelBoxIndex = -1;

	/// <summary>
	/// Every child path must exist under this window, because reading .gameObject from a null Find
	/// result throws.
	/// </summary>
	void Awake() {
		_ships = new List<GameObject>() {
			transform.Find("Mask/Ship1").gameObject,
			transform.Find("Mask/Ship2").gameObject,
			transform.Find("Mask/Ship3").gameObject
		};
		
		// These placeholders are overwritten in Init from the real boats before anything reads
		// them.
		_shipStates = new List<int>() { SHIP_STATE_LOAD, SHIP_STATE_LOAD, SHIP_STATE_LOAD };

		_speedUpShipButtons = new List<GameObject>() {
			transform.Find("GreenButton1").gameObject,
			transform.Find("GreenButton2").gameObject,
			transform.Find("GreenButton3").gameObject
		};

		_loadPanel = transform.Find("LoadPanel").gameObject;
	}

	void Update() {
		// close load panel if player touches anoter place
		if (GameManager.instance.TutorialEngine.IsQuestCompleted("Tutorial_18") && _loadPanel.activeSelf
			&& (EventSystem.current.currentSelectedGameObject == null || (EventSystem.current.currentSelectedGameObject != null && !Helpers.HasParentWithNameWhichContains(EventSystem.current.currentSelectedGameObject, "ShipBox") && !Helpers.HasParentWithNameWhichContains(EventSystem.current.currentSelectedGameObject, "LoadPanel")))) {
			// This runs only after Tutorial_18 is completed. A selection under an object whose
			// name contains "ShipBox" or "LoadPanel" keeps the panel open, so tapping a box or a
			// panel button does not close it.
			_loadPanel.SetActive(false);
		}


		// update timers
		int time = Helpers.GetCurrentTime();
		// Only boats with start_time > 0, meaning they have been dispatched, take part in timer
		// handling.
		foreach (UserBoat userBoat in GameState.Instance.boatsHolder.list) {
			if (userBoat.start_time > 0) {
				// While a dispatched or away ship is still before finish_time, its countdown text
				// is refreshed every frame.
				if (time < userBoat.finish_time && (_shipStates[userBoat.index] == SHIP_STATE_DISPATCHING || _shipStates[userBoat.index] == SHIP_STATE_AWAY)) {
					GameObject ship = _ships[userBoat.index];
					GameObject timer = ship.transform.Find("Timer").gameObject;
					// Shows the remaining seconds. For example, finish_time 1000 and time 940 give
					// 60 seconds, formatted by SecondsToHHMMSS.
					timer.transform.Find("Timer").GetComponent<Text>().text = Helpers.SecondsToHHMMSS(userBoat.finish_time - time);
					
					// The switch to AWAY and the speed-up button happen only while the Timer
					// object is already active. Init activates it directly, but
					// CheckBoatForDispatch does not.
					if (timer.activeSelf) {
						_shipStates[userBoat.index] = SHIP_STATE_AWAY;
						timer.SetActive(true);
						// The speed-up price is recomputed each frame from the remaining seconds,
						// using the same helper that SpeedUpShip charges diamonds with.
						_speedUpShipButtons[userBoat.index].transform.Find("Count").GetComponent<Text>().text = Helpers.GetSpeedUpCost(userBoat.finish_time - time).ToString();
						// The button stays hidden while visiting a friend's farm.
						_speedUpShipButtons[userBoat.index].SetActive(!GameManager.instance.atFriendsFarm);
						// Count is rebuilt before its parent so the button resizes to the new text
						// width in the same frame.
						LayoutRebuilder.ForceRebuildLayoutImmediate(_speedUpShipButtons[userBoat.index].transform.Find("Count") as RectTransform);
						LayoutRebuilder.ForceRebuildLayoutImmediate(_speedUpShipButtons[userBoat.index].transform as RectTransform);
						
						GameManager.instance.TutorialEngine.Process();
					}
				} else if (_shipStates[userBoat.index] == SHIP_STATE_AWAY) {
					// A result that already exists, for example one made by CheckBoatsForDelivery,
					// is kept rather than regenerated.
					if (userBoat.result.Count == 0) {
						BoatsGenerator.GenerateBoatReward(userBoat);
					}
					_shipStates[userBoat.index] = SHIP_STATE_ARRIVING;
					_ships[userBoat.index].GetComponent<Animator>().Play("Ship" + (userBoat.index + 1) + "_arrive");
					_speedUpShipButtons[userBoat.index].SetActive(false);
					// Looks up the first berth building in GameState, finds it in
					// location.PlacedBuildings and tells its DockBuilding which boat changed. This
					// needs at least one berth; the same lookup is repeated in later methods.
					GameManager.instance.location.PlacedBuildings[GameState.Instance.GetBuildingsByType(BuildingConfiguration.BUILDING_TYPE_BERTH)[0]].GetComponent<DockBuilding>().ChangeBoatState(userBoat.index);
					GameManager.instance.GUI.UpdateIndicators();
					GameManager.instance.TutorialEngine.Process();
				}
			}
		}
	}

	public override void Init(object payload, Action callback) {
		base.Init(payload, callback);
		SoundPlayer.instance.PlayBoat();

		// Holds 1-based ship numbers. Each boat present removes index + 1, and the numbers left
		// over are hidden. For example, boats with index 0 and 2 leave {2}, so _ships[1] is
		// hidden.
		List<int> boatsToClose = new List<int>{1, 2, 3};

		int time = Helpers.GetCurrentTime();

		for(int i = 0; i < GameState.Instance.boatsHolder.list.Count; i++) {
			UserBoat userBoat = GameState.Instance.boatsHolder.list[i];
			_ships[userBoat.index].SetActive(true);
			if (userBoat.start_time > 0) {
				// The ship is still away, so the "_timer" clip plays and the state goes straight
				// to AWAY, skipping DISPATCHING.
				if (time < userBoat.finish_time) {
					_ships[userBoat.index].GetComponent<Animator>().Play("Ship" + (userBoat.index + 1) + "_timer");
					_shipStates[userBoat.index] = SHIP_STATE_AWAY;
					GameObject timer = _ships[userBoat.index].transform.Find("Timer").gameObject;
					timer.transform.Find("Timer").GetComponent<Text>().text = Helpers.SecondsToHHMMSS(userBoat.finish_time - time);
					timer.SetActive(true);
					_speedUpShipButtons[userBoat.index].transform.Find("Count").GetComponent<Text>().text = Helpers.GetSpeedUpCost(userBoat.finish_time - time).ToString();
					_speedUpShipButtons[userBoat.index].SetActive(!GameManager.instance.atFriendsFarm);
					LayoutRebuilder.ForceRebuildLayoutImmediate(_speedUpShipButtons[userBoat.index].transform.Find("Count") as RectTransform);
					LayoutRebuilder.ForceRebuildLayoutImmediate(_speedUpShipButtons[userBoat.index].transform as RectTransform);
				} else {
					if (userBoat.result.Count == 0) {
						BoatsGenerator.GenerateBoatReward(userBoat);
					}
					_shipStates[userBoat.index] = SHIP_STATE_ARRIVING;
					// Playing on layer 0 at normalized time 1.0 jumps to the end of the clip, so
					// reopening the window shows the ship already docked instead of replaying the
					// arrival.
					_ships[userBoat.index].GetComponent<Animator>().Play("Ship" + (userBoat.index + 1) + "_arrive", 0, 1.0f);
					FillResultBoxes(_ships[userBoat.index], userBoat);
				}
			} else {
				// A boat with no start_time is waiting for cargo. The order clip is also shown at
				// its final frame.
				_ships[userBoat.index].GetComponent<Animator>().Play("Ship" + (userBoat.index + 1) + "_order", 0, 1.0f);
				_shipStates[userBoat.index] = SHIP_STATE_LOAD;
				FillOrderBoxes(_ships[userBoat.index], userBoat);
			}
			boatsToClose.RemoveAt(boatsToClose.IndexOf(userBoat.index + 1));
		}

		for(int i = 0; i < boatsToClose.Count; i++) {
			_ships[boatsToClose[i] - 1].SetActive(false);
		}

		DrawBuyBoatControls();
	}

	/// <summary>
	/// Uses the box group named after the number of costs. Only BoxesX3 to BoxesX5 are looked for,
	/// so cost.Count must be 3 to 5, and the other two groups are hidden.
	/// </summary>
	private void FillOrderBoxes(GameObject ship, UserBoat userBoat) {
		GameObject boxes = ship.transform.Find("ShipBack/Mask/BoxesGroup/Boxes/BoxesX" + userBoat.cost.Count).gameObject;
		boxes.SetActive(true);
		for(int i = 3; i <= 5; i++) {
			if (ship.transform.Find("ShipBack/Mask/BoxesGroup/Boxes/BoxesX" + i).gameObject != boxes)
				ship.transform.Find("ShipBack/Mask/BoxesGroup/Boxes/BoxesX" + i).gameObject.SetActive(false);
		}

		for(int i = 0; i < userBoat.cost.Count; i++) {
			UserBoatCost boatCost = userBoat.cost[i];
			// Returns the player's own request for this box first, then one from helpsToMe, or
			// null.
			JSONObject helpObject = getBoxHelpRequest(userBoat.id, i);
			GameObject box = boxes.transform.Find("ShipBox" + (i + 1)).gameObject;
			
			// Listeners are cleared because LoadBox refills every boat, and repeated calls would
			// otherwise stack handlers on the same button.
			box.GetComponent<Button>().onClick.RemoveAllListeners();

			// A friend has answered the request (out_user_id > 0), so the friend-closed box
			// variant is shown instead of the plain closed one.
			if (helpObject != null && helpObject["out_user_id"].i > 0) {
				box.transform.Find("BoxClosed").gameObject.SetActive(false);
				box.transform.Find("BoxFriendClosed").gameObject.SetActive(true);

				// The box is already filled: the tap animation jumps to its end and is frozen with
				// speed 0, and a check replaces the ticket.
				if (boatCost.item_count > 0) {
					box.transform.Find("BoxFriendClosed").GetComponent<Animator>().Play("ShipBox_Help-tap", -1, 1.0f);
					box.transform.Find("BoxFriendClosed").GetComponent<Animator>().speed = 0.0f;
					box.transform.Find("BoxFriendClosed/FriendAvatar/Ticket").gameObject.SetActive(false);
					box.transform.Find("BoxFriendClosed/FriendAvatar/Check").gameObject.SetActive(true);

					// The avatar is replaced only when a picture is cached under the facebook_id
					// string; otherwise the current sprite stays.
					if (GameManager.instance.facebookPictures.ContainsKey(helpObject["facebook_id"].i.ToString()))
						box.transform.Find("BoxFriendClosed/FriendAvatar").GetComponent<Image>().sprite = GameManager.instance.facebookPictures[helpObject["facebook_id"].i.ToString()];
				} else {
					// The box is not yet filled, so it idles and waits for the player to accept
					// the friend's help.
					box.transform.Find("BoxFriendClosed").gameObject.SetActive(true);
					box.transform.Find("BoxFriendClosed").GetComponent<Animator>().Play("ShipBox_Help-idle");

					if (GameManager.instance.facebookPictures.ContainsKey(helpObject["facebook_id"].i.ToString()))
						box.transform.Find("BoxFriendClosed/FriendAvatar").GetComponent<Image>().sprite = GameManager.instance.facebookPictures[helpObject["facebook_id"].i.ToString()];

						// The lambda needs its own copy, because a C# for-loop shares one variable
						// i across iterations.
						int boxIndex = i;
						box.GetComponent<Button>().onClick.AddListener(() => {
							// The server call has an empty callback. The box is marked full and
							// was_help is set locally right away, and CheckBoatForDispatch may
							// send the boat at once.
							GameManager.instance.ServerActions.AcceptHelp(helpObject["id"].i.ToString(), "boat", userBoat.id.ToString(), boxIndex.ToString(), (downloadHandler) => {});
							GameManager.instance.GUI.ShowAnimTextMessage(box.transform.position, LanguageManager.Instance.GetTextValue("dock_hint_ticket_sent"));
							box.GetComponent<Button>().onClick.RemoveAllListeners();
							box.transform.Find("BoxFriendClosed").GetComponent<Animator>().Play("ShipBox_Help-tap");
							boatCost.item_count = boatCost.need_item_count;
							userBoat.was_help = 1;
							CheckBoatForDispatch(userBoat);
						});
					}
			} else {
				// No answered help and the box is already filled, so only the closed box is shown
				// and no click handler is added.
				if (boatCost.item_count > 0) {
					box.transform.Find("BoxFriendClosed").gameObject.SetActive(false);
					box.transform.Find("BoxClosed").gameObject.SetActive(true);
					
					continue;
				}
				
				// All overlays are reset first. The help badge is shown on the player's own farm
				// only when a request exists for this box.
				box.transform.Find("BoxFriendClosed").gameObject.SetActive(false);
				box.transform.Find("ShipBoxHelp").gameObject.SetActive(false);
				box.transform.Find("BoxClosed").gameObject.SetActive(false);
				if (!GameManager.instance.atFriendsFarm && helpObject != null)
					box.transform.Find("ShipBoxHelp").gameObject.SetActive(true);
				
				box.transform.Find("Item").GetComponent<Image>().sprite = GameManager.instance.icons[GameConfiguration.GetItem(boatCost.item_id).iconName];
				box.transform.Find("Item/ItemCounter/Need").GetComponent<Text>().text = boatCost.need_item_count.ToString();
				Text itemCounterObject = box.transform.Find("Item/ItemCounter/Have").GetComponent<Text>();
				int count = GameState.Instance.getItemCount(boatCost.item_id, GameManager.instance.atFriendsFarm);
				itemCounterObject.text = count.ToString();
				// isEnough compares need with owned. For example, need 5 and have 3 turns the Have
				// text red and hides Item/Image.
				bool isEnough = boatCost.need_item_count <= GameState.Instance.getItemCount(boatCost.item_id, GameManager.instance.atFriendsFarm);
				box.transform.Find("Item/ItemCounter/Have").GetComponent<Text>().color = isEnough ? Color.white : Helpers.RedColor();
				
				int boxIndex = i;
				
				// On a friend's farm, only boxes with an entry in friendsHelpRequests that matches
				// friendId, boat id and box index are tappable, and only while its out_user_id is
				// 0. Answered ones show as closed.
				if (GameManager.instance.atFriendsFarm) {
					List<JSONObject> friendHelpRequests = GameManager.instance.friendsHelpRequests.Where(request => request["id"].i.ToString() == GameManager.instance.friendId && request["help_type"].str == "boat" && request["help_id"].i.ToString() == userBoat.id.ToString() && request["help_sub_id"].i.ToString() == i.ToString()).ToList();
					if (friendHelpRequests.Count > 0) {
						if (friendHelpRequests[0]["out_user_id"].i == 0) {
							box.transform.Find("ShipBoxHelp").gameObject.SetActive(true);
							box.transform.Find("Item/Image").gameObject.SetActive(isEnough);
							box.GetComponent<Button>().onClick.AddListener(() => {
								PositionLoadPanel(box, userBoat, boxIndex);
							});
						} else {
							box.transform.Find("BoxClosed").gameObject.SetActive(true);
						}
					} else {
						box.transform.Find("Item/Image").gameObject.SetActive(false);
					}
				} else {
					// On the player's own farm, every unfilled box opens the panel even without
					// enough items; TryToBuy in LoadBox decides whether the purchase goes ahead.
					box.transform.Find("Item/Image").gameObject.SetActive(isEnough);
					box.GetComponent<Button>().onClick.AddListener(() => {
							PositionLoadPanel(box, userBoat, boxIndex);
						});
				}
			}
		}
	}

	/// <summary>
	/// Hides all five stickers and the bomb sticker, then shows result entry i on Sticker(i+1) with
	/// its item icon. This only works for up to five results.
	/// </summary>
	private void FillResultBoxes(GameObject ship, UserBoat userBoat) {
		GameObject container = ship.transform.Find("ShipFront/Mask/BoxesGroup/Container").gameObject;
		for(int i = 1; i <= 5; i++) {
			container.transform.Find("Sticker" + i).GetComponent<Image>().enabled = false;
			container.transform.Find("Sticker" + i + "/Item").GetComponent<Image>().enabled = false;
		}
		container.transform.Find("StickerBomb").GetComponent<Image>().enabled = false;

		for(int i = 0; i < userBoat.result.Count; i++) {
			UserBoatReward reward = userBoat.result[i];
			container.transform.Find("Sticker" + (i + 1)).GetComponent<Image>().enabled = true;
			container.transform.Find("Sticker" + (i + 1) + "/Item").GetComponent<Image>().enabled = true;
			container.transform.Find("Sticker" + (i + 1) + "/Item").GetComponent<Image>().sprite = GameManager.instance.icons[GameConfiguration.GetItem(reward.item_id).iconName];
		}
	}

	/// <summary>
	/// Records the boat and box that LoadBox and RequestHelp will use later, then places the panel
	/// under the box.
	/// </summary>
	private void PositionLoadPanel(GameObject box, UserBoat userBoat, int boxIndex) {
		_loadPanelUserBoat = userBoat;
		_loadPanelBoxIndex = boxIndex;

		Vector3[] v = new Vector3[4];
		box.transform.GetComponent<RectTransform>().GetLocalCorners(v);
		// GetLocalCorners returns bottom-left, top-left, top-right, bottom-right. Averaging the x
		// of corners 1 and 2 with the bottom y gives the box's bottom centre. For example, a
		// 100-wide box with a centred pivot gives x 0.
		Vector3 boxCenter = new Vector3((v[1].x + v[2].x) / 2.0f, v[0].y, v[0].z);

		// Adding localPosition turns the corner point into the parent's space before converting it
		// into this window's space.
		Vector2 p = Helpers.ConvertLocalGUIPointInObjectToOtherObject(box.transform.parent, boxCenter + box.transform.localPosition, gameObject);
		_loadPanel.transform.localPosition = p;

		_loadPanel.transform.Find("Header/BlueTop/Text").GetComponent<Text>().text = GameConfiguration.GetTranslation(GameConfiguration.GetItem(userBoat.cost[boxIndex].item_id).name);
		_loadPanel.transform.Find("TextDescription").GetComponent<Text>().text = GameConfiguration.GetTranslation(GameConfiguration.GetItem(userBoat.cost[boxIndex].item_id).description);

		if (!GameManager.instance.atFriendsFarm) {
			// True when any box of the boat has a request, so one request hides the help button
			// for every box of that boat.
			bool helpRequestSent = checkBoatHelpRequests(userBoat);
			_loadPanel.transform.Find("GreenButtonHelp").gameObject.SetActive(!helpRequestSent);
			_loadPanel.transform.Find("HelpRequestSent").gameObject.SetActive(helpRequestSent);
		} else {
			_loadPanel.transform.Find("GreenButtonHelp").gameObject.SetActive(false);
			_loadPanel.transform.Find("HelpRequestSent").gameObject.SetActive(false);
		}

		// Until Tutorial_19 is completed, neither the help button nor the sent label appears.
		if (!GameManager.instance.TutorialEngine.IsQuestCompleted("Tutorial_19")) {
			_loadPanel.transform.Find("GreenButtonHelp").gameObject.SetActive(false);
			_loadPanel.transform.Find("HelpRequestSent").gameObject.SetActive(false);
		}

		_loadPanel.SetActive(true);
		
		GameManager.instance.TutorialEngine.Process();
	}

	/// <summary>
	/// Checks each cost index of the boat and stops at the first box that has a request in either
	/// list.
	/// </summary>
	private bool checkBoatHelpRequests(UserBoat userBoat) {
		for (int i = 0; i < userBoat.cost.Count; ++i) {
			if (getBoxHelpRequest(userBoat.id, i) != null)
				return true;
		}
		return false;
	}

	/// <summary>
	/// The boatId argument is compared against help_id, and callers pass userBoat.id. The
	/// player's own requests are checked before those from helpsToMe.
	/// </summary>
	private JSONObject getBoxHelpRequest(int boatId, int boxIndex) {
		// Ids are matched by comparing the integer fields as strings.
		List<JSONObject> myBoatHelpRequests = GameManager.instance.myHelpRequests.Where(helpRequest => helpRequest["help_type"].str == "boat" && helpRequest["help_id"].i.ToString() == boatId.ToString() && helpRequest["help_sub_id"].i.ToString() == boxIndex.ToString()).ToList();
		List<JSONObject> friendBoatHelpRequests = GameManager.instance.helpsToMe.Where(helpRequest => helpRequest["help_type"].str == "boat" && helpRequest["help_id"].i.ToString() == boatId.ToString() && helpRequest["help_sub_id"].i.ToString() == boxIndex.ToString()).ToList();
		if (myBoatHelpRequests.Count > 0)
			return myBoatHelpRequests[0];
		else if (friendBoatHelpRequests.Count > 0)
			return friendBoatHelpRequests[0];
		return null;
	}

	/// <summary>
	/// Relies on the boat and box stored by PositionLoadPanel.
	/// </summary>
	public void RequestHelp() {
		_loadPanel.SetActive(false);

		// This local placeholder (id 0, out_user_id 0) lets getBoxHelpRequest find the request at
		// once, without waiting for the server, whose callback is empty.
		JSONObject helpObject = new JSONObject(JSONObject.Type.OBJECT);
			helpObject.AddField("id", 0);
			helpObject.AddField("out_user_id", 0);
			helpObject.AddField("in_user_id", 0);
			helpObject.AddField("help_type", "boat");
			helpObject.AddField("help_id", _loadPanelUserBoat.id);
			helpObject.AddField("help_sub_id", _loadPanelBoxIndex);
			helpObject.AddField("accepted", 0);
		GameManager.instance.myHelpRequests.Add(helpObject);
		
		GameManager.instance.ServerActions.RequestHelp("boat", _loadPanelUserBoat.id.ToString(), _loadPanelBoxIndex.ToString(), (downloadHandler) => {
		});



		// Builds the same box path that FillOrderBoxes uses, from the cost count and the 1-based
		// box number.
		_ships[_loadPanelUserBoat.index].transform.Find("ShipBack/Mask/BoxesGroup/Boxes/BoxesX" + _loadPanelUserBoat.cost.Count + "/ShipBox" + (_loadPanelBoxIndex + 1) + "/ShipBoxHelp").gameObject.SetActive(true);
	}

	public void LoadBox() {
		_loadPanel.SetActive(false);

		UserBoatCost cost = _loadPanelUserBoat.cost[_loadPanelBoxIndex];
		// The price is the full need_item_count, whatever the box's current item_count. The
		// success callback below runs only when TryToBuy accepts.
		GameState.Instance.TryToBuy(new List<UserBoatCost>() {
			new UserBoatCost { item_id = cost.item_id, item_count = cost.need_item_count }
		}, "Boat", _loadPanelUserBoat.id.ToString(), () => {
			// When helping a friend, every matching request is marked locally with out_user_id -1,
			// and the server is told using the first match's id.
			if (GameManager.instance.atFriendsFarm) {
				List<JSONObject> friendHelpRequests = GameManager.instance.friendsHelpRequests.Where(request => request["id"].i.ToString() == GameManager.instance.friendId && request["help_type"].str == "boat" && request["help_id"].i.ToString() == _loadPanelUserBoat.id.ToString() && request["help_sub_id"].i.ToString() == _loadPanelBoxIndex.ToString()).ToList();
				if (friendHelpRequests.Count > 0) {
					for(int i = 0; i < GameManager.instance.friendsHelpRequests.Count; i++) {
						if (GameManager.instance.friendsHelpRequests[i]["id"].i.ToString() == GameManager.instance.friendId && GameManager.instance.friendsHelpRequests[i]["help_type"].str == "boat" && GameManager.instance.friendsHelpRequests[i]["help_id"].i.ToString() == _loadPanelUserBoat.id.ToString() && GameManager.instance.friendsHelpRequests[i]["help_sub_id"].i.ToString() == _loadPanelBoxIndex.ToString()) {
							GameManager.instance.friendsHelpRequests[i].SetField("out_user_id", -1);
						}
					}

					GameManager.instance.ServerActions.HelpUser(friendHelpRequests[0]["id"].i.ToString(), "boat", _loadPanelUserBoat.id.ToString(), _loadPanelBoxIndex.ToString(), (downloadHandler) => {
					});
				}
			} else {
				// On the player's own farm, filling a box withdraws any help request for it, both
				// on the server and in both local lists.
				JSONObject helpObject = getBoxHelpRequest(_loadPanelUserBoat.id, _loadPanelBoxIndex);
				if (helpObject != null) {
					Debug.Log(helpObject["id"].i);
					GameManager.instance.ServerActions.RemoveHelp(helpObject["id"].i.ToString(), "boat", _loadPanelUserBoat.id.ToString(), _loadPanelBoxIndex.ToString(), (downloadHandler) => {
					});
					GameManager.instance.myHelpRequests.RemoveAll(helpRequest => helpRequest["help_type"].str == "boat" && helpRequest["help_id"].i.ToString() == _loadPanelUserBoat.id.ToString() && helpRequest["help_sub_id"].i.ToString() == _loadPanelBoxIndex.ToString());
					GameManager.instance.helpsToMe.RemoveAll(helpRequest => helpRequest["help_type"].str == "boat" && helpRequest["help_id"].i.ToString() == _loadPanelUserBoat.id.ToString() && helpRequest["help_sub_id"].i.ToString() == _loadPanelBoxIndex.ToString());
				}
			}

			_ships[_loadPanelUserBoat.index].transform.Find("ShipBack/Mask/BoxesGroup/Boxes/BoxesX" + _loadPanelUserBoat.cost.Count + "/ShipBox" + (_loadPanelBoxIndex + 1) + "/BoxClosed").gameObject.SetActive(true);
			_ships[_loadPanelUserBoat.index].transform.Find("ShipBack/Mask/BoxesGroup/Boxes/BoxesX" + _loadPanelUserBoat.cost.Count + "/ShipBox" + (_loadPanelBoxIndex + 1)).GetComponent<Button>().onClick.RemoveAllListeners();

			// The box is marked full; CheckBoatForDispatch requires item_count == need_item_count
			// for every cost.
			cost.item_count = cost.need_item_count;

			List<UserItem> items;
			// Each filled box grants experience equal to the item's boats_exp.
			items = new List<UserItem>() {
				new UserItem(ItemConfiguration.ITEM_EXP, GameConfiguration.GetItem(cost.item_id).boats_exp)
			};
			GameState.Instance.AddItems(items, "Boat", 0, GameManager.instance.atFriendsFarm);
			FlyingIcon.AnimateIcons(items, _ships[_loadPanelUserBoat.index].transform.Find("ShipBack/Mask/BoxesGroup/Boxes/BoxesX" + _loadPanelUserBoat.cost.Count + "/ShipBox" + (_loadPanelBoxIndex + 1)));
			// Dispatch checks happen only on the player's own farm. All boats are redrawn because
			// the spent items change their Have counters.
			if (!GameManager.instance.atFriendsFarm) {
				CheckBoatForDispatch(_loadPanelUserBoat);
				foreach (UserBoat userBoat in GameState.Instance.boatsHolder.list)
					FillOrderBoxes(_ships[userBoat.index], userBoat);
			
				_loadPanel.SetActive(false);
			}
			
		}, true, GameManager.instance.atFriendsFarm);
	}

	/// <summary>
	/// Sends the boat only when every cost is full. A boat with no costs would be sent immediately.
	/// </summary>
	private void CheckBoatForDispatch(UserBoat userBoat) {
		bool canDispatch = true;
		foreach (UserBoatCost cost in userBoat.cost) {
			if (cost.item_count != cost.need_item_count) {
				canDispatch = false;
				break;
			}
		}
		
		if (canDispatch) {
			int time = Helpers.GetCurrentTime();
			
			userBoat.start_time = time;
			int delta = LevelConfiguration.getCurrentLevelConfiguration().boat_send_time;
			// Adds up to ±20% random variation. For example, 3600 gives Range(-720, 720), so the
			// trip lasts between 2880 and 4320 seconds after rounding.
			delta += Mathf.RoundToInt(UnityEngine.Random.Range(-(delta * 0.2f), delta * 0.2f));
			userBoat.finish_time = time + delta;
			
			_ships[userBoat.index].GetComponent<Animator>().Play("Ship" + (userBoat.index + 1) + "_load");
			// From here Update keeps the countdown going and later switches the state to ARRIVING.
			_shipStates[userBoat.index] = SHIP_STATE_DISPATCHING;
			GameManager.instance.location.PlacedBuildings[GameState.Instance.GetBuildingsByType(BuildingConfiguration.BUILDING_TYPE_BERTH)[0]].GetComponent<DockBuilding>().ChangeBoatState(userBoat.index);
			GameManager.instance.GUI.UpdateIndicators();
			
			GameState.Instance.BoatsSendCount += 1;
			AnalyticsProcessor.TrackBoatSend(userBoat.was_help);
			GameManager.instance.TutorialEngine.Process();
		}
	}

	/// <summary>
	/// Creates rewards for boats that are already due without touching animations or states. The
	/// result.Count == 0 guard makes repeat calls do nothing.
	/// </summary>
	public void CheckBoatsForDelivery() {
		int time = Helpers.GetCurrentTime();

		foreach (UserBoat userBoat in GameState.Instance.boatsHolder.list) {
			if (userBoat.start_time > 0 && time >= userBoat.finish_time && userBoat.result.Count == 0) {
				BoatsGenerator.GenerateBoatReward(userBoat);
				GameManager.instance.location.PlacedBuildings[GameState.Instance.GetBuildingsByType(BuildingConfiguration.BUILDING_TYPE_BERTH)[0]].GetComponent<DockBuilding>().ChangeBoatState(userBoat.index);
				GameManager.instance.GUI.UpdateIndicators();
				GameManager.instance.TutorialEngine.Process();
			}
		}
	}

	/// <summary>
	/// Nothing happens while visiting a friend's farm.
	/// </summary>
	public void SpeedUpShip(int shipIndex) {
		if (GameManager.instance.atFriendsFarm)
			return;

		int time = Helpers.GetCurrentTime();
		// Indexing [0] throws if no boat has this index.
		UserBoat userBoat = GameState.Instance.boatsHolder.list.Where(boat => boat.index == shipIndex).ToList()[0];

		// The diamond price is computed from the remaining seconds at tap time.
		GameState.Instance.TryToBuy(new List<ItemWithCount>() {
			new ItemWithCount { item_id = ItemConfiguration.ITEM_DIAMONDS, item_count = Helpers.GetSpeedUpCost(userBoat.finish_time - time)}
		}, "SpeedUp", "Boat", () => {
			// Setting finish_time to now lets the finish_time check in CollectBoxes pass straight
			// away.
			userBoat.finish_time = Helpers.GetCurrentTime();
			if (userBoat.result.Count == 0) {
				BoatsGenerator.GenerateBoatReward(userBoat);
			}
			_speedUpShipButtons[shipIndex].SetActive(false);
			_ships[userBoat.index].GetComponent<Animator>().Play("Ship" + (userBoat.index + 1) + "_arrive");
			_shipStates[userBoat.index] = SHIP_STATE_ARRIVING;
			GameManager.instance.location.PlacedBuildings[GameState.Instance.GetBuildingsByType(BuildingConfiguration.BUILDING_TYPE_BERTH)[0]].GetComponent<DockBuilding>().ChangeBoatState(userBoat.index);
			FillResultBoxes(_ships[userBoat.index], userBoat);
			GameManager.instance.GUI.UpdateIndicators();
			GameManager.instance.TutorialEngine.Process();
		}, true);
	}

	public void CollectBoxes(int shipIndex) {
		if (GameManager.instance.atFriendsFarm)
			return;

		UserBoat userBoat = GameState.Instance.boatsHolder.list.Where(boat => boat.index == shipIndex).ToList()[0];
		// Collection needs the ARRIVING state and a passed finish_time. Before Tutorial_19 is
		// completed, the TryToCollect step is skipped.
		if (_shipStates[shipIndex] == SHIP_STATE_ARRIVING && userBoat.finish_time <= Helpers.GetCurrentTime()) {
			if (!GameManager.instance.TutorialEngine.IsQuestCompleted("Tutorial_19")) {
				doCollectBoxesJob(shipIndex, userBoat);
			} else {
				GameState.Instance.TryToCollect(userBoat.result, "Boat", userBoat.id, () => {
					doCollectBoxesJob(shipIndex, userBoat);
				}, false);
			}
		}
	}

	/// <summary>
	/// Adds the result items, animates them from the result container and deletes the boat.
	/// </summary>
	private void doCollectBoxesJob(int shipIndex, UserBoat userBoat) {
		GameState.Instance.AddItems(userBoat.result, "Boat", userBoat.id);
		FlyingIcon.AnimateIcons(userBoat.result, _ships[shipIndex].transform.Find("ShipFront/Mask/BoxesGroup/Container"));
		
		GameState.Instance.boatsHolder.delete(userBoat);

		// After CheckBoats, a boat with the same index must exist, because the lookup at the end
		// of this method indexes [0].
		BoatsGenerator.CheckBoats();

		_ships[shipIndex].GetComponent<Animator>().Play("Ship" + (shipIndex + 1) + "_unload");
		// The unload clip plays and the ship goes back to waiting for cargo.
		_shipStates[shipIndex] = SHIP_STATE_LOAD;

		FillOrderBoxes(_ships[shipIndex], GameState.Instance.boatsHolder.list.Where(boat => boat.index == shipIndex).ToList()[0]);
		GameManager.instance.location.PlacedBuildings[GameState.Instance.GetBuildingsByType(BuildingConfiguration.BUILDING_TYPE_BERTH)[0]].GetComponent<DockBuilding>().ChangeBoatState(userBoat.index);
		GameManager.instance.GUI.UpdateIndicators();
		GameManager.instance.TutorialEngine.Process();
	}

	public void BuyNewBoat() {
		// The price comes from the entry for the next boat number. If there is no entry, nothing
		// happens.
		if (GameConfiguration.newBoatCostConfiguration.dict.ContainsKey(GameState.Instance.BoughtBoats + 1)) {
			NewBoatCostConfiguration newBoatCost = GameConfiguration.newBoatCostConfiguration.dict[GameState.Instance.BoughtBoats + 1];
			GameState.Instance.TryToBuy(new List<ItemWithCount>() {
				new ItemWithCount { item_id = newBoatCost.item_id, item_count = newBoatCost.item_count }
			}, "Boat", "-1", () => {
				GameState.Instance.BoughtBoats += 1;
				DrawBuyBoatControls();
				BoatsGenerator.CheckBoats();
				// For example, BoughtBoats 1 becomes 2, so _ships[1] is shown and plays
				// "Ship2_order" from the start. Its boxes are filled from the last boat in the
				// list.
				_ships[GameState.Instance.BoughtBoats - 1].SetActive(true);
				_ships[GameState.Instance.BoughtBoats - 1].GetComponent<Animator>().Play("Ship" + GameState.Instance.BoughtBoats + "_order");
				_shipStates[GameState.Instance.BoughtBoats - 1] = SHIP_STATE_LOAD;
				FillOrderBoxes(_ships[GameState.Instance.BoughtBoats - 1], GameState.Instance.boatsHolder.list.Last());
				// RedrawBoats is called instead of ChangeBoatState because a new boat has appeared
				// at the berth.
				GameManager.instance.location.PlacedBuildings[GameState.Instance.GetBuildingsByType(BuildingConfiguration.BUILDING_TYPE_BERTH)[0]].GetComponent<DockBuilding>().RedrawBoats();
				GameManager.instance.GUI.UpdateIndicators();
				GameManager.instance.TutorialEngine.Process();
			}, true);
		}
	}

	/// <summary>
	/// Hides every restriction and buy control, then shows one Pear per bought boat. Only the next
	/// slot gets either a level restriction or a buy button.
	/// </summary>
	private void DrawBuyBoatControls() {
		transform.Find("Restriction2").gameObject.SetActive(false);
		transform.Find("Restriction3").gameObject.SetActive(false);
		transform.Find("BuyBoat2").gameObject.SetActive(false);
		transform.Find("BuyBoat3").gameObject.SetActive(false);
		transform.Find("Pear1").gameObject.SetActive(GameState.Instance.BoughtBoats >= 1);
		transform.Find("Pear2").gameObject.SetActive(GameState.Instance.BoughtBoats >= 2);
		transform.Find("Pear3").gameObject.SetActive(GameState.Instance.BoughtBoats >= 3);

		int level = GameState.Instance.getUserLevel(-1, false);
		if (GameState.Instance.BoughtBoats < 3) {
			// Picks the lowest level id whose boat_count equals the next boat number. For example,
			// ids 8, 9 and 10 give 8. LINQ Min throws when no level matches.
			int level_to_show = GameConfiguration.levels.list.Where(configuration => configuration.boat_count == GameState.Instance.BoughtBoats + 1).Min(configuration => configuration.id);
			// For example, a player at level 6 with level_to_show 8 sees Restriction2 with the
			// text formatted with 8.
			if (level < level_to_show) {
				transform.Find("Restriction" + (GameState.Instance.BoughtBoats + 1)).gameObject.SetActive(true);
				transform.Find("Restriction" + (GameState.Instance.BoughtBoats + 1) + "/Text").GetComponent<Text>().text = string.Format(LanguageManager.Instance.GetTextValue("dock_window_available_at"), level_to_show);
			} else {
				// This requires a cost entry for BoughtBoats + 1; the dictionary indexer throws
				// when the key is missing.
				NewBoatCostConfiguration newBoatCost = GameConfiguration.newBoatCostConfiguration.dict[GameState.Instance.BoughtBoats + 1];
				
				transform.Find("Pear" + (GameState.Instance.BoughtBoats + 1)).gameObject.SetActive(true);
				// The buy button is hidden while visiting a friend's farm, but the slot's Pear is
				// still shown.
				transform.Find("BuyBoat" + (GameState.Instance.BoughtBoats + 1)).gameObject.SetActive(!GameManager.instance.atFriendsFarm);
				
				transform.Find("BuyBoat" + (GameState.Instance.BoughtBoats + 1) + "/AddBoat" + (GameState.Instance.BoughtBoats + 1) + "/Count").GetComponent<Text>().text = newBoatCost.item_count.ToString();
				// Count is rebuilt before AddBoat so the button resizes to the new price text.
				LayoutRebuilder.ForceRebuildLayoutImmediate(transform.Find("BuyBoat" + (GameState.Instance.BoughtBoats + 1) + "/AddBoat" + (GameState.Instance.BoughtBoats + 1) + "/Count") as RectTransform);
				LayoutRebuilder.ForceRebuildLayoutImmediate(transform.Find("BuyBoat" + (GameState.Instance.BoughtBoats + 1) + "/AddBoat" + (GameState.Instance.BoughtBoats + 1)) as RectTransform);
			}
		}
	}

}
