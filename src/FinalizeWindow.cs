/*
 * A dialog that shows what finishing a production building, upgrading the storehouse, buying a
 * land extension or clearing a full storehouse needs, and carries out the chosen action. Awake
 * looks up the child widgets and hides the two row templates. Init then picks a layout by the
 * payload's runtime type, fills the title, progress bar and item rows, and stores the payload,
 * callback and cost list in fields. DoAction reads those fields later, so Init must run before the
 * button is used, and each Init clears the stored cost first. Each cost entry becomes one row
 * cloned from a template.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Linq;
using System.Collections.Generic;
using SmartLocalization;

public class FinalizeWindow : Window {	
	private GameObject _titleImage;	
	private GameObject _titleLabel;
	private GameObject _warehouseProgress;
	private GameObject _warehouseLabel;
	private GameObject _finalizeHeader;
	private GameObject _timer;
	private GameObject _timerLabel;
	private GameObject _itemsContainer;
	/// <summary>
	/// Hidden templates cloned for each cost row: the Yes one when the player holds enough of the
	/// item, the No one otherwise.
	/// </summary>
	private GameObject _exampleItemYes;
	private GameObject _exampleItemNo;
	private GameObject _everythingIsReadyLabel;
	private GameObject _buttonLabel;
	private object _payload;
	/// <summary>
	/// Holds the cost list built by Init, typed as one of three list types that DoAction tells
	/// apart; null means no purchase is needed.
	/// </summary>
	private object _callbackCost;
	private Action _callback;
	
	private void Awake () {
		_titleImage = transform.Find("Image").gameObject;
		_titleLabel = transform.Find("Header").gameObject;
		_warehouseProgress = transform.Find("StorageProgressBlock").gameObject;
		_warehouseLabel = transform.Find("StorageUpgradeBlock").gameObject;
		_finalizeHeader = transform.Find ("Subheader").gameObject;
		_timer = transform.Find ("Timer").gameObject;
		_timerLabel = transform.Find ("Timer/Text").gameObject;
		_itemsContainer = transform.Find("ItemsBlock").gameObject;
		_exampleItemYes = transform.Find("ItemsBlock/ItemYes").gameObject;
		_exampleItemYes.SetActive(false);
		_exampleItemNo = transform.Find("ItemsBlock/ItemNo").gameObject;
		_exampleItemNo.SetActive(false);
		_everythingIsReadyLabel = transform.Find("TextBlock").gameObject;
		_buttonLabel = transform.Find ("GreenButtonBig/Text").gameObject;
	}
	
	/// <summary>
	/// Chooses one of four layouts: a finishable production building, a storehouse, an extension,
	/// or any other payload, null included, which gets the full-storehouse view. A UserBuilding of
	/// any other type only updates the stored payload and callback and clears the cost, so the
	/// widgets keep whatever the last Init left.
	/// </summary>
	public override void Init (object payload, Action callback) {
		base.Init (payload, callback);
		_payload = payload;
		_callback = callback;
		_callbackCost = null;
		if (payload is UserBuilding) {
			UserBuilding userBuilding = (UserBuilding)payload;
			if (userBuilding.configuration.type == BuildingConfiguration.BUILDING_TYPE_FACTORY || userBuilding.configuration.type == BuildingConfiguration.BUILDING_TYPE_MINE || userBuilding.configuration.type == BuildingConfiguration.BUILDING_TYPE_ANIMALS || userBuilding.configuration.type == BuildingConfiguration.BUILDING_TYPE_LOTTERY) {
				// Icons are keyed by the configuration's image name with an "_i" suffix; indexing
				// the dictionary with a missing key throws.
				_titleImage.GetComponent<Image>().sprite = GameManager.instance.icons[userBuilding.configuration.image + "_i"];
				_titleLabel.GetComponent<Text>().text = GameConfiguration.GetTranslation(userBuilding.configuration.name);
				_warehouseProgress.SetActive (false);
				_warehouseLabel.SetActive (false);
				_finalizeHeader.SetActive(false);
				_timer.SetActive (false);
				// Finish costs are the rows of buildingsFinalizeCost whose building_id equals this
				// building's configuration id.
				List<BuildingFinalizeCostConfiguration> itemsToFinalize = Helpers.GetAllItemsWithFieldValueFromList <BuildingFinalizeCostConfiguration>(GameConfiguration.buildingsFinalizeCost.list, "building_id", userBuilding.configuration.id);
				// The cost is stored only when rows exist, so a building with no finish cost
				// reaches DoAction's no-cost path.
				if (itemsToFinalize.Count > 0) {
					_callbackCost = itemsToFinalize;
					_finalizeHeader.SetActive(true);
					_finalizeHeader.transform.Find("Text").GetComponent<Text>().text = LanguageManager.Instance.GetTextValue("finalize_window_resources_needs");
					_itemsContainer.SetActive (true);
					Helpers.RemoveAllInactiveChildren(_itemsContainer);
					foreach (BuildingFinalizeCostConfiguration item in itemsToFinalize) {
						GameObject created;
						// Example: need 5 and have 5 picks the Yes template; have 4 picks the No
						// one.
						if (GameState.Instance.getItemCount(item.item_id) >= item.item_count) {
							created = GameObject.Instantiate(_exampleItemYes, _itemsContainer.transform);
						} else {
							created = GameObject.Instantiate(_exampleItemNo, _itemsContainer.transform);
						}
						created.SetActive(true);
						created.transform.Find("Image").GetComponent<Image>().sprite = GameManager.instance.icons[GameConfiguration.GetItem(item.item_id).iconName];
						created.transform.Find("ItemCounter/Need").GetComponent<Text>().text = item.item_count.ToString();
						created.transform.Find("ItemCounter/Have").GetComponent<Text>().text = GameState.Instance.getItemCount(item.item_id).ToString();
						created.GetComponent<ItemWithHint>().Init (GameConfiguration.GetItem (item.item_id), created.GetComponent<RectTransform>());
					}
					_everythingIsReadyLabel.SetActive(false);
				} else {
					_itemsContainer.SetActive(false);
					_everythingIsReadyLabel.SetActive(true);
				}
				_buttonLabel.GetComponent<Text>().text = LanguageManager.Instance.GetTextValue("finalize_window_complete");
			} else if (userBuilding.configuration.type == BuildingConfiguration.BUILDING_TYPE_WAREHOUSE) {
				_titleImage.GetComponent<Image>().sprite = GameManager.instance.icons[userBuilding.configuration.image + "_i"];
				_titleLabel.GetComponent<Text>().text = LanguageManager.Instance.GetTextValue("finalize_window_warehouse_extension");
				_warehouseProgress.SetActive (true);
				_warehouseLabel.SetActive (true);
				_finalizeHeader.SetActive(true);
				_timer.SetActive (false);
				// Current capacity comes from specific_1 of the first storehouse the player owns,
				// not from the payload.
				float maxCount = GameConfiguration.GetBuilding(GameState.Instance.GetBuildingsByType(BuildingConfiguration.BUILDING_TYPE_WAREHOUSE)[0].building_id).specific_1;
				// At the last level there is no next building, and the capacity stays as it is.
				BuildingConfiguration nextLevel = GameConfiguration.GetBuilding(GameState.Instance.GetBuildingsByType(BuildingConfiguration.BUILDING_TYPE_WAREHOUSE)[0].building_id + 1);
				float upgradeMaxCount = nextLevel != null ? nextLevel.specific_1 : maxCount;
				float itemsCount = GameState.Instance.GetValuableItemsCount ();
				// The mask width is the bar width times the fill ratio: 50 items with a capacity
				// of 200 on a 400-pixel bar gives 100 pixels, and the label reads 50/200.
				_warehouseProgress.transform.Find("StorageProgress/Mask").GetComponent<RectTransform>().SetInsetAndSizeFromParentEdge(RectTransform.Edge.Left, 0, _warehouseProgress.transform.Find("StorageProgress").transform.GetComponent<RectTransform>().rect.width * (itemsCount / maxCount));
				_warehouseProgress.transform.Find("StorageProgress/Label").GetComponent<Text>().text = itemsCount + "/" + maxCount;
				// Shows the current and the next capacity; at the last level both numbers are the
				// same.
				_warehouseLabel.transform.Find("Text").GetComponent<Text>().text = string.Format(LanguageManager.Instance.GetTextValue("finalize_window_kg_to_kg"), maxCount, upgradeMaxCount);
				_itemsContainer.SetActive (true);
				Helpers.RemoveAllInactiveChildren(_itemsContainer);
				// Unlike the finish branch an empty list still becomes the cost: at the last level
				// there are no rows, and DoAction then does nothing.
				List <BuildingCostConfiguration> allNextLevelItems = Helpers.GetAllItemsWithFieldValueFromList <BuildingCostConfiguration>(GameConfiguration.buildingsCost.list, "building_id", userBuilding.configuration.id + 1);
				_callbackCost = allNextLevelItems;
				foreach (BuildingCostConfiguration item in allNextLevelItems) {
					GameObject created;
					if (GameState.Instance.getItemCount(item.item_id) >= item.item_count) {
						created = GameObject.Instantiate(_exampleItemYes, _itemsContainer.transform);
					} else {
						created = GameObject.Instantiate(_exampleItemNo, _itemsContainer.transform);
					}
					created.SetActive(true);
					created.transform.Find("Image").GetComponent<Image>().sprite = GameManager.instance.icons[GameConfiguration.GetItem(item.item_id).iconName];
					created.transform.Find("ItemCounter/Need").GetComponent<Text>().text = item.item_count.ToString();
					created.transform.Find("ItemCounter/Have").GetComponent<Text>().text = GameState.Instance.getItemCount(item.item_id).ToString();
					created.GetComponent<ItemWithHint>().Init (GameConfiguration.GetItem (item.item_id), created.GetComponent<RectTransform>());
				}
				_everythingIsReadyLabel.SetActive(false);
				// The button shows the capacity gain, for example 300 - 200 = 100; at the last
				// level it shows 0.
				_buttonLabel.GetComponent<Text>().text = string.Format(LanguageManager.Instance.GetTextValue("finalize_window_extend_by"), upgradeMaxCount - maxCount);
			}
		} else if (payload is ExtensionConfiguration) {
			_warehouseProgress.SetActive (false);
			_warehouseLabel.SetActive (false);
			_everythingIsReadyLabel.SetActive (false);
			_finalizeHeader.SetActive(false);
			_timer.SetActive (true);
			ExtensionConfiguration extensionConfiguration = (ExtensionConfiguration)payload;
			// Extension costs are looked up by the extension's name.
			List <ExtensionCostConfiguration> itemsToFinalize = GameConfiguration.GetExtensionCost(extensionConfiguration.name);
			// As with finishing, an empty list leaves the cost null.
			if (itemsToFinalize.Count > 0) {
				_callbackCost = itemsToFinalize;
				_itemsContainer.SetActive (true);
				Helpers.RemoveAllInactiveChildren(_itemsContainer);
				foreach (ExtensionCostConfiguration item in itemsToFinalize) {
					GameObject created;
					if (GameState.Instance.getItemCount(item.item_id) >= item.item_count) {
						created = GameObject.Instantiate(_exampleItemYes, _itemsContainer.transform);
					} else {
						created = GameObject.Instantiate(_exampleItemNo, _itemsContainer.transform);
					}
					created.SetActive(true);
					created.transform.Find("Image").GetComponent<Image>().sprite = GameManager.instance.icons[GameConfiguration.GetItem(item.item_id).iconName];
					created.transform.Find("ItemCounter/Need").GetComponent<Text>().text = item.item_count.ToString();
					created.transform.Find("ItemCounter/Have").GetComponent<Text>().text = GameState.Instance.getItemCount(item.item_id).ToString();
					created.GetComponent<ItemWithHint>().Init (GameConfiguration.GetItem (item.item_id), created.GetComponent<RectTransform>());
				}
			} else {
				_itemsContainer.SetActive (false);
			}
			// Every extension uses the same fixed icon key.
			_titleImage.GetComponent<Image>().sprite = GameManager.instance.icons["9x9_i"];
			_titleLabel.GetComponent<Text>().text = LanguageManager.Instance.GetTextValue("finalize_window_extension_buy");
			_timerLabel.GetComponent<Text>().text = Helpers.SecondsToHHMMSS(extensionConfiguration.time);
			_buttonLabel.GetComponent<Text>().text = LanguageManager.Instance.GetTextValue ("finalize_window_open");
		} else {
			// Reached for any payload that is neither a UserBuilding nor an
			// ExtensionConfiguration, null included. It shows the first storehouse's fill with no
			// item rows and no stored cost.
			_titleImage.GetComponent<Image>().sprite = GameManager.instance.icons[GameConfiguration.GetBuilding(GameState.Instance.GetBuildingsByType(BuildingConfiguration.BUILDING_TYPE_WAREHOUSE)[0].building_id).image  + "_i"];
			_titleLabel.GetComponent<Text>().text = LanguageManager.Instance.GetTextValue("finalize_window_warehouse_is_full");
			_warehouseProgress.SetActive (true);
			_warehouseLabel.SetActive (false);
			_finalizeHeader.SetActive(false);
			_timer.SetActive (false);
			float maxCount = GameConfiguration.GetBuilding(GameState.Instance.GetBuildingsByType(BuildingConfiguration.BUILDING_TYPE_WAREHOUSE)[0].building_id).specific_1;
			float itemsCount = GameState.Instance.GetValuableItemsCount ();
			_warehouseProgress.transform.Find("StorageProgress/Mask").GetComponent<RectTransform>().SetInsetAndSizeFromParentEdge(RectTransform.Edge.Left, 0, _warehouseProgress.transform.Find("StorageProgress").transform.GetComponent<RectTransform>().rect.width * (itemsCount / maxCount));
			_warehouseProgress.transform.Find("StorageProgress/Label").GetComponent<Text>().text = itemsCount + "/" + maxCount;
			_itemsContainer.SetActive (false);
			_everythingIsReadyLabel.SetActive (false);
			_buttonLabel.GetComponent<Text>().text = LanguageManager.Instance.GetTextValue("finalize_window_extend");
		}
	}
	
	/// <summary>
	/// A cost list goes through TryToBuy, and the window closes and runs the callback only in its
	/// success handler. Without a cost, the window closes only when a payload was given; otherwise
	/// the callback runs and the window stays open. The storehouse's empty list at its last level
	/// does nothing.
	/// </summary>
	public void DoAction () {
		// Without a callback the button does nothing.
		if (_callback != null) {
			if (_callbackCost != null) {
				if (_callbackCost is List<BuildingFinalizeCostConfiguration>) {
					// TryToBuy gets the cost list, a category name and the id taken from the first
					// row. That row exists because Init stores only non-empty finish and extension
					// lists. Of the purchase paths, only a finished building goes on to check hero
					// quests.
					GameState.Instance.TryToBuy((_callbackCost as List<BuildingFinalizeCostConfiguration>), "Building", (_callbackCost as List<BuildingFinalizeCostConfiguration>)[0].building_id.ToString(), () => {
						closeWindow(true);
						_callback();
						CheckUserQuests();
					}, true);
				} else if (_callbackCost is List<BuildingCostConfiguration> && (_callbackCost as List<BuildingCostConfiguration>).Count > 0) {
					GameState.Instance.TryToBuy((_callbackCost as List<BuildingCostConfiguration>), "Building", (_callbackCost as List<BuildingCostConfiguration>)[0].building_id.ToString(), () => {
						closeWindow(true);
						_callback();
					}, true);
				} else if (_callbackCost is List<ExtensionCostConfiguration>) {
					GameState.Instance.TryToBuy((_callbackCost as List<ExtensionCostConfiguration>), "Extension", (_callbackCost as List<ExtensionCostConfiguration>)[0].extension_id.ToString(), () => {
						closeWindow(true);
						_callback();
					}, true);
				}
			} else if (_payload != null) {
				// Reached when no purchase is needed, as for a building with no finish cost or the
				// full-storehouse view opened with a payload.
				closeWindow(true);
				_callback();
				CheckUserQuests();
			} else {
				_callback();
			}
		}
	}
	
	/// <summary>
	/// After a factory is finished at user level 3 or above, queues the HeroShare window with the
	/// quest tied to that factory's configuration id, marked as shown.
	/// </summary>
	private void CheckUserQuests () {
		int userLevel = GameState.Instance.getUserLevel();
		if (userLevel >= 3) {
			if (_payload is UserBuilding && (_payload as UserBuilding).configuration.type == BuildingConfiguration.BUILDING_TYPE_FACTORY) {
				List<UserHeroQuest> quests = GameState.Instance.heroQuests.list.Where(existing => existing.building_id == (_payload as UserBuilding).configuration.id).ToList();
				UserHeroQuest quest;
				if (quests.Count == 0) {
					quest = new UserHeroQuest();
					// Turns the random hero item id into a 1-based hero number: an item id equal
					// to ITEM_MIN_HERO_ID gives 1, and the next id gives 2.
					quest.hero_id = OrdersGenerator.GetRandomHeroItemId() - ItemConfiguration.ITEM_MIN_HERO_ID + 1;
					quest.building_id = (_payload as UserBuilding).configuration.id;
					quest.is_shown = 1;
				} else {
					quest = quests[0];
				}
				quest.is_shown = 1;
				GameManager.instance.GUI.QueueWindow("HeroShare", quest, () => {});
			}
		}
	}
}
