/*
 * Drives a shop window with a gold tab and a crystals tab that share six purchase slots. Awake
 * caches the tab graphics and slots, and Init may pick a starting tab from its payload. SwitchTab
 * flips the tab visuals and then calls RedrawSlots. RedrawSlots fills each slot with the pack
 * amount, a localized store price or a configured fallback price, and a purchase click handler.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using DG.Tweening;
using SmartLocalization;
using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.UI;

public class BankWindow : Window
{
	public const int TAB_GOLD     = 0;
	public const int TAB_CRYSTALS = 1;
	
	private GameObject _tabGoldInactive;
	private GameObject _tabGoldActive;
	private GameObject _tabCrystalsInactive;
	private GameObject _tabCrystalsActive;
	
	private int _currentTab;
	private Action _callback;

	/// <summary>
	/// Filled in scene order Slot1 to Slot6, so list index i maps to the i-th pack of the current
	/// tab.
	/// </summary>
	private List<GameObject> _slots = new List<GameObject>();

	void Awake()
	{
		_tabGoldInactive    = transform.Find("TabGoldPassive").gameObject;
		_tabGoldActive      = transform.Find("TabGoldActive")  .gameObject;
		_tabCrystalsInactive = transform.Find("TabCrystalsPassive").gameObject;
		_tabCrystalsActive   = transform.Find("TabCrystalsActive")  .gameObject;
		
		_slots.Add(transform.Find("Content1/Slot1").gameObject);
		_slots.Add(transform.Find("Content1/Slot2").gameObject);
		_slots.Add(transform.Find("Content1/Slot3").gameObject);
		_slots.Add(transform.Find("Content2/Slot4").gameObject);
		_slots.Add(transform.Find("Content2/Slot5").gameObject);
		_slots.Add(transform.Find("Content2/Slot6").gameObject);
	}

	/// <summary>
	/// Only an int payload selects a tab, so any other payload leaves the tab visuals and slots as
	/// they were.
	/// </summary>
	override public void Init(object payload, Action callback)
	{
		base.Init(payload, callback);
		_callback = callback;

		if (payload is int)
		{
			SwitchTab((int)payload);
		}
	}

	/// <summary>
	/// Any id other than TAB_GOLD takes the crystals visual branch.
	/// </summary>
	public void SwitchTab(int tabId)
	{
		_currentTab = tabId;

		if (tabId == TAB_GOLD)
		{
			_tabGoldInactive.SetActive(false);
			_tabGoldActive.SetActive(true);
			_tabCrystalsInactive.SetActive(true);
			_tabCrystalsActive.SetActive(false);
		}
		else
		{
			_tabGoldInactive.SetActive(true);
			_tabGoldActive.SetActive(false);
			_tabCrystalsInactive.SetActive(false);
			_tabCrystalsActive.SetActive(true);
		}
		
		RedrawSlots();
	}

	private void RedrawSlots()
	{
		// Only used to choose which result rows apply to the player's level.
		int userLevel = GameState.Instance.getUserLevel (-1, false);
		
		// Gold shows pack ids up to 6 and crystals shows ids 7 to 12, each kept in configuration
		// order.
		var itemPacks = GameConfiguration.itemPackConfiguration.list
			.Where(itemPack => (_currentTab == TAB_GOLD && itemPack.id <= 6) || (_currentTab == TAB_CRYSTALS && itemPack.id >= 7 && itemPack.id <= 12))
			.ToList();
		var itemPacksIds = itemPacks.Select(itemPack => itemPack.id).ToList();
		var itemPackCosts = GameConfiguration.itemPackCostConfiguration.list.Where(itemPackCost => itemPacksIds.Contains(itemPackCost.item_pack_id)).ToList();
		// Level bounds are inclusive, so at user level 5 a row with min 1 and max 5 is kept. Cost
		// and result rows are matched to packs by list position, not by id.
		var itemPacksResult = GameConfiguration.itemPackResultConfiguration.list.Where(itemPackResult => itemPacksIds.Contains(itemPackResult.item_pack_id) && userLevel >= itemPackResult.min_user_level && userLevel <= itemPackResult.max_user_level).ToList();
		
		for (int i = 0; i < _slots.Count; i++)
		{
			// With no store controller the product is null and the configured cost is shown
			// instead.
			Product product = GameManager.instance.StoreController == null ? null : GameManager.instance.StoreController.products.WithID(itemPacks[i].id.ToString());
			
			_slots[i].transform.Find("ImageGold" + (i + 1)).gameObject.SetActive(_currentTab == TAB_GOLD);
			_slots[i].transform.Find("ImageCrystal" + (i + 1)).gameObject.SetActive(_currentTab == TAB_CRYSTALS);
			_slots[i].transform.Find("TextProduct/TextCount").GetComponent<Text>().text = itemPacksResult[i].item_count.ToString();
			// An item_id of 2 gets the coins label, and any other value gets the crystals label.
			_slots[i].transform.Find("TextProduct/TextCurrency").GetComponent<Text>().text = itemPacksResult[i].item_id != 2 ? LanguageManager.Instance.GetTextValue("bank_count_crystal") : LanguageManager.Instance.GetTextValue("bank_count_coins");

			if (product != null)
			{
				_slots[i].transform.Find("Price/TextCount").GetComponent<Text>().text = product.metadata.localizedPriceString;
				_slots[i].transform.Find("Price/TextCurrency").gameObject.SetActive(false);
			}
			else
			{
				_slots[i].transform.Find("Price/TextCount").GetComponent<Text>().text = itemPackCosts[i].item_count.ToString();
				_slots[i].transform.Find("Price/TextCurrency").GetComponent<Text>().text = "$";
			}

			// Child texts are rebuilt before their parent containers so the parents lay out using
			// the new text sizes.
			LayoutRebuilder.ForceRebuildLayoutImmediate(_slots[i].transform.Find("TextProduct/TextCount")       as RectTransform);
			LayoutRebuilder.ForceRebuildLayoutImmediate(_slots[i].transform.Find("TextProduct/TextCurrency")    as RectTransform);
			LayoutRebuilder.ForceRebuildLayoutImmediate(_slots[i].transform.Find("TextProduct")                 as RectTransform);
			LayoutRebuilder.ForceRebuildLayoutImmediate(_slots[i].transform.Find("Price/TextCount")             as RectTransform);
			LayoutRebuilder.ForceRebuildLayoutImmediate(_slots[i].transform.Find("Price/TextCurrency")          as RectTransform);
			LayoutRebuilder.ForceRebuildLayoutImmediate(_slots[i].transform.Find("Price")                       as RectTransform);
			
			// A C# for loop shares one variable across iterations, so without this copy every
			// handler would read the final value of i.
			int cachedIndex = i;
			// Clearing first keeps repeated redraws from stacking several purchase handlers on one
			// button.
			_slots[i].GetComponent<Button>().onClick.RemoveAllListeners();
			_slots[i].GetComponent<Button>().onClick.AddListener(() =>
			{
				// Checked at click time, so a click does nothing while there is no store
				// controller.
				if (GameManager.instance.StoreController != null)
				{
					GameManager.instance.StoreController.InitiatePurchase(itemPacks[cachedIndex].id.ToString());
				}
			});
		}
	}
}
