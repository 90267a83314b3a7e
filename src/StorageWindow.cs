using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The storehouse window: an icon for each kind of goods held, a sell panel that sells the chosen
/// goods one at a time for their sell price in coins, and a button that offers the next storehouse
/// level in FinalizeWindow.
/// </summary>
public class StorageWindow : Window {
	private GameObject _iconsGrid;
	private GameObject _exampleIcon;
	private GameObject _sellPanel;
	private ItemConfiguration _selectedItem;

	/// <summary>
	/// The icon template is the grid's first child and stays hidden, so the first goods are child 1.
	/// </summary>
	private void Awake () {
		_iconsGrid = transform.Find("ScrollView/Viewport/Content/IconsGrid").gameObject;
		_exampleIcon = transform.Find("ScrollView/Viewport/Content/IconsGrid/Icon").gameObject;
		_exampleIcon.SetActive(false);
		_sellPanel = transform.Find("SellPanel").gameObject;
		_sellPanel.transform.Find("SellButton").GetComponent<Button>().onClick.AddListener(Sell);
		transform.Find("GreenButtonBig").GetComponent<Button>().onClick.AddListener(Upgrade);
	}

	public override void Init (object payload, Action callback) {
		base.Init (payload, callback);
		_sellPanel.SetActive(false);
		RedrawItems();
	}

	/// <summary>
	/// Goods are the items that take room in the storehouse, ids from MINIMUM_VALUABLE_ITEM up.
	/// </summary>
	void RedrawItems () {
		Helpers.RemoveAllInactiveChildren(_iconsGrid);
		foreach (UserItem userItem in GameState.Instance.itemsHolder.list.Where(held => ItemConfiguration.isValuable(held.item_id) && held.item_count > 0)) {
			ItemConfiguration item = GameConfiguration.GetItem(userItem.item_id);
			GameObject icon = Instantiate(_exampleIcon, _iconsGrid.transform);
			icon.name = item.image;
			icon.SetActive(true);
			icon.GetComponent<Image>().sprite = GameManager.instance.icons[item.iconName];
			icon.transform.Find("Count").GetComponent<Text>().text = userItem.item_count.ToString();
			icon.GetComponent<Button>().onClick.AddListener(() => SelectItem(item));
		}
	}

	void SelectItem (ItemConfiguration item) {
		_selectedItem = item;
		_sellPanel.SetActive(true);
		_sellPanel.transform.Find("Price").GetComponent<Text>().text = item.sell_price.ToString();
	}

	/// <summary>
	/// The panel closes when the last of the chosen goods is sold.
	/// </summary>
	void Sell () {
		GameState.Instance.DecreaseItems(new List<UserItem> { new UserItem(_selectedItem.id, 1) }, "Storage", _selectedItem.id.ToString());
		GameState.Instance.AddItems(new List<UserItem> { new UserItem(ItemConfiguration.ITEM_MONEY, _selectedItem.sell_price) }, "Storage", _selectedItem.id);
		_sellPanel.SetActive(GameState.Instance.getItemCount(_selectedItem.id) > 0);
		RedrawItems();
	}

	/// <summary>
	/// This window stays open behind FinalizeWindow; paying there raises the storehouse by one level.
	/// </summary>
	void Upgrade () {
		UserBuilding storehouse = GameState.Instance.GetBuildingsByType(BuildingConfiguration.BUILDING_TYPE_WAREHOUSE)[0];
		GameManager.instance.GUI.showWindow("FinalizeWindow", storehouse, delegate {
			storehouse.building_id += 1;
			GameManager.instance.location.PlacedBuildings[storehouse].UpdateState();
		});
	}
}
