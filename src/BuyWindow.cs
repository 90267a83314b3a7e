/*
 * Window that lists the UserItem entries passed as its payload and shows their total cost on the
 * green button. On confirmation it closes, charges that cost and adds the items, then runs the
 * callback handed to Init. Closing normally switches the GUI back to edit mode when the background
 * is in edit mode. onAction suppresses that switch for the close it performs itself.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using UnityEngine.UI;

public class BuyWindow : Window
{
	private GameObject 				_itemsContainer;
	private GameObject				_exampleItem;
	private GameObject				_buyButton;
	private List<UserItem>			_items;
	private Action					_onBuy;
	private bool					setNormalMode = true;

	/// <summary>
	/// The template item is found once and kept inactive, because Init clones it and the cleanup
	/// loop tells clones apart from the template by their active flag.
	/// </summary>
	private void Awake()
	{
		_itemsContainer = GameObject.Find("ItemContainer");
		_exampleItem = GameObject.Find("ItemContainer/Item");
		_exampleItem.SetActive(false);
	}

	public override void Init(object payload, Action callback)
	{
		base.Init (payload, callback);

		_items = (List<UserItem>)payload;

		// Only active children are destroyed. This removes clones left by an earlier Init while
		// keeping the inactive template for cloning.
		foreach (Transform child in _itemsContainer.transform)
		{
			if (child.gameObject.activeSelf)
			{
				Destroy(child.gameObject);
			}
		}

		for (int i = 0; i < _items.Count; i++)
		{
			GameObject item =  Instantiate(_exampleItem, _itemsContainer.transform);
			item.SetActive(true);
			// The icon sprite is looked up by the iconName of the item's configuration.
			item.GetComponent<Image>().sprite = GameManager.instance.icons [GameConfiguration.GetItem (_items[i].item_id).iconName];
			item.transform.Find("Text").GetComponent<Text>().text = _items[i].item_count.ToString();
			item.GetComponent<ItemWithHint> ().Init(GameConfiguration.GetItem (_items [i].item_id), item.GetComponent<RectTransform>());
		}

		GameObject.Find("GreenButton/Count").GetComponent<Text>().text = Helpers.GetItemsCost(_items).ToString();
		// The count text is rebuilt before its button, so the button's layout is computed from the
		// new cost text.
		LayoutRebuilder.ForceRebuildLayoutImmediate(GameObject.Find("GreenButton/Count").transform as RectTransform);
		LayoutRebuilder.ForceRebuildLayoutImmediate(GameObject.Find("GreenButton").transform as RectTransform);

		// _onBuy runs only inside the purchase success callback, never on a plain close.
		_onBuy = callback;
	}
	
	public void onAction(bool bought)
	{
		// Closing from a button skips the switch back to edit mode; the flag is restored right after.
		setNormalMode = false;
		closeWindow (true);
		setNormalMode = true;

		if (bought)
		{
			GameState.Instance.TryToBuy<UserItem>(Helpers.CrystalsToCost(Helpers.GetItemsCost(_items)), "BuyWindow", "0", delegate {				
				GameState.Instance.AddItems<UserItem>(_items, "BuyWindow", 0, GameManager.instance.atFriendsFarm);
				if(_onBuy != null)
					_onBuy();
			}, true, GameManager.instance.atFriendsFarm);
		}
	}

	public override void closeWindow (bool immediately = false)
	{
		// Passing immediately = true bypasses the CanBeClosed check.
		if (!immediately && !CanBeClosed)
			return;

		base.closeWindow (immediately);

		if (setNormalMode && GameManager.instance.background.isEditMode)
			GameManager.instance.GUI.setMode (MainGUI.MODE_EDIT);
	}
}
