/*
 * Builds a tabbed shop panel that shows one card per building sub-type for the selected tab. Each
 * card is cloned from one of four hidden template cards and filled from the game configuration and
 * the player's state. Awake caches scene objects, wires the five tab buttons and hooks scroll
 * changes; Init or SwitchTab then rebuilds the cards through RedrawBuildings, which asks
 * GetBuildingsSubTypeList which sub-types belong to the tab. Cards carrying a "new" label are
 * tracked until CheckItemsPositions sees them fully inside the viewport, and RedrawTabIndicators
 * then recounts the tab badges. Each tab's scroll position is saved on tab switch or close and
 * restored on open.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class ShopWindow : Window {

	/// <summary>
	/// Tab numbers are 1-based, while _tabs and _rememberedScrollPositions are 0-based, so every
	/// lookup uses tab - 1. The loops in Awake and RedrawTabIndicators hard-code 5 and 6 to match
	/// the last constant.
	/// </summary>
	public const int TabIndexYard = 1;
	public const int TabIndexFactories = 2;
	public const int TabIndexTrees = 3;
	public const int TabIndexSpecial = 4;
	public const int TabIndexDecorations = 5;

	/// <summary>
	/// Both sprites are read from the scene in Awake, from ShopTab1 and ShopTab2, so the scene has
	/// to start with tab 1 drawn as selected and tab 2 as deselected.
	/// </summary>
	private Sprite _selectedTabSprite;
	private Sprite _deselectedTabSprite;

	private GameObject _coinsCounter;
	private GameObject _crystalsCounter;

	private GameObject _scrollView;
	private GameObject _itemsContainer;
	private GameObject _itemsContainerScrollBar;

	/// <summary>
	/// These four inactive templates live inside Content and are cloned by RedrawBuildings, which
	/// chooses between them by affordability and availability.
	/// </summary>
	private GameObject _exampleItemYes;
	private GameObject _exampleItemNo;
	private GameObject _exampleItemLevelLocked;
	private GameObject _exampleItemGlobalLocked;

	private List<Button> _tabs = new List<Button>();
	/// <summary>
	/// Stays -1 until Init sets it to 1 or SetActiveTabNumber sets it. Update, WindowOpened and
	/// closeWindow index with it minus one, so they rely on one of those having run first.
	/// </summary>
	private int _currentlySelectedTab = -1;

	/// <summary>
	/// Holds one horizontalNormalizedPosition per tab. Awake adds five zeros, so every tab starts
	/// scrolled to its left end.
	/// </summary>
	private List<float> _rememberedScrollPositions = new List<float>();

	/// <summary>
	/// These two lists are parallel: entry i of each describes the same card, so they are always
	/// added to and removed from together.
	/// </summary>
	private List<GameObject> _newItemsToCheck = new List<GameObject>();
	private List<int> _newItemsGroupTypes = new List<int>();

	private void Awake() {

		this._coinsCounter = GameObject.Find("MoneyCounters/CoinsCounter/Text");
		this._crystalsCounter = GameObject.Find ("MoneyCounters/CrystalsCounter/Text");

		this._scrollView = GameObject.Find ("ScrollView");
		this._itemsContainer = GameObject.Find ("ScrollView/Viewport/Content");
		this._itemsContainerScrollBar = GameObject.Find ("ScrollView/ScrollbarHorizontal");

		// Dragging is off until WindowOpened turns it on, and closeWindow turns it off again.
		this._scrollView.GetComponent<ScrollRect> ().horizontal = false;
		this._scrollView.GetComponent<ScrollRect> ().inertia = false;

		this._exampleItemYes = GameObject.Find ("ScrollView/Viewport/Content/ItemPanelNormal");
		this._exampleItemYes.SetActive (false);

		this._exampleItemNo = GameObject.Find ("ScrollView/Viewport/Content/ItemPanelNormalNoMoney");
		this._exampleItemNo.SetActive (false);

		this._exampleItemLevelLocked = GameObject.Find ("ScrollView/Viewport/Content/ItemPanelRestricted");
		this._exampleItemLevelLocked.SetActive (false);

		this._exampleItemGlobalLocked = GameObject.Find ("ScrollView/Viewport/Content/ItemPanelLocked");
		this._exampleItemGlobalLocked.SetActive (false);

		// The listener also fires when code sets the position, as RestoreScrollPosition and Update
		// do, so "new" cards get rechecked after those moves as well.
		this._scrollView.GetComponent<ScrollRect>().onValueChanged.AddListener(this.CheckItemsPositions);

		// Tab i maps to the scene object "ShopTab" + i, and _tabs is filled in that order, which
		// makes _tabs[i - 1] the button for tab i.
		for (var i = 1; i <= 5; i++) {

			var tempTab = GameObject.Find ("ShopTab" + i).GetComponent<Button>();
			this._tabs.Add(tempTab);

			if (i == 1) {
				this._selectedTabSprite = tempTab.image.sprite;
			} else if (i == 2) {
				this._deselectedTabSprite = tempTab.image.sprite;
			}

			// A C# for-loop shares one variable across iterations, so the lambda captures this
			// copy instead. Without it, every button would call SwitchTab(6) once the loop has
			// finished.
			var index = i;

			tempTab.onClick.AddListener(() => { this.SwitchTab(index); GameManager.instance.TutorialEngine.Process(); });

			this._rememberedScrollPositions.Add(0);
		}
	}

	void Update() {
		// During the opening animation the saved position is reapplied every frame, so layout
		// changes made while the window appears can't leave it scrolled elsewhere.
		if (this.IsOpening) {
			this._scrollView.GetComponent<ScrollRect>().horizontalNormalizedPosition = this._rememberedScrollPositions[this._currentlySelectedTab - 1];
		}
	}

	override public void Init(object payload, Action callback)
	{
		base.Init(payload, callback);

        GameManager.instance.AdviceManager.TakeAdvice(Adviser.AdviceType.BuildBed, 0);

		if (_currentlySelectedTab == -1) {
			_currentlySelectedTab = 1;
		}

		// SwitchTab returns early when asked for the current tab and would then redraw nothing, so
		// that case takes the else branch. For example, payload 3 while on tab 3 just redraws,
		// payload 2 while on tab 3 switches and redraws, and a payload that isn't an int redraws
		// the current tab.
		if (payload is int && (int)payload != _currentlySelectedTab) {
			SwitchTab((int)payload);
		} else {
			RedrawBuildings();
		}
			

		// Badges are recounted after the redraw and on every Init, because
		// UnwatchedBuildingGroupTypes may have changed while the window was closed.
		RedrawTabIndicators();
			
		this._coinsCounter.GetComponent<Text> ().text = GameState.Instance.getItemCount (ItemConfiguration.ITEM_MONEY).ToString ();
		this._crystalsCounter.GetComponent<Text> ().text = GameState.Instance.getItemCount (ItemConfiguration.ITEM_DIAMONDS).ToString ();

		// The layouts are rebuilt from the text outward to the shared parent, so each parent
		// measures children that already have their new width.
		LayoutRebuilder.ForceRebuildLayoutImmediate(this._coinsCounter.transform as RectTransform);
		LayoutRebuilder.ForceRebuildLayoutImmediate(this._crystalsCounter.transform as RectTransform);
		LayoutRebuilder.ForceRebuildLayoutImmediate(this._coinsCounter.transform.parent as RectTransform);
		LayoutRebuilder.ForceRebuildLayoutImmediate(this._crystalsCounter.transform.parent as RectTransform);
		LayoutRebuilder.ForceRebuildLayoutImmediate(this._crystalsCounter.transform.parent.parent as RectTransform);
	}

	void CheckItemsPositions(Vector2 newPosition) {

		var viewportCorners = new Vector3[4];
		this._scrollView.GetComponent<RectTransform>().GetWorldCorners (viewportCorners);

		// GetWorldCorners returns bottom-left, top-left, top-right and bottom-right in that order.
		// The rectangle therefore starts at corner 0, takes its width from corner 1 to corner 2
		// and its height from corner 0 to corner 1, all in screen pixels.
		var screenBounds = new Rect(Camera.main.WorldToScreenPoint(viewportCorners[0]).x, Camera.main.WorldToScreenPoint(viewportCorners [0]).y, Vector2.Distance((Vector2)Camera.main.WorldToScreenPoint (viewportCorners [1]), (Vector2)Camera.main.WorldToScreenPoint (viewportCorners [2])), Vector2.Distance((Vector2)Camera.main.WorldToScreenPoint (viewportCorners [0]), (Vector2)Camera.main.WorldToScreenPoint (viewportCorners [1])));
		var scrollDirty = false;

		for (var i = 0; i < this._newItemsToCheck.Count; i++) {

			var tempGameObject = this._newItemsToCheck [i];

			var itemCorners = new Vector3[4];
			tempGameObject.GetComponent<RectTransform>().GetWorldCorners (itemCorners);

			// A card counts as seen only when all four of its corners fall inside the viewport, so
			// a half-visible card stays marked as new. Bed groups never leave the tracking lists
			// here.
			if ((from t in itemCorners select Camera.main.WorldToScreenPoint (t) into tempScreenSpaceCorner where screenBounds.Contains (tempScreenSpaceCorner) select tempScreenSpaceCorner).Count () == 4) {
				if (this._newItemsGroupTypes [i] != BuildingConfiguration.BUILDING_GROUP_TYPE_BED) {

					GameState.Instance.UnwatchedBuildingGroupTypes.Remove (this._newItemsGroupTypes [i]);

					// After RemoveAt(i) the following card shifts into slot i, and i-- keeps the
					// loop from skipping it. With cards [A, B], if A is seen it is removed, i goes
					// to -1 and then to 0, and B is checked next.
					this._newItemsToCheck.RemoveAt (i);
					this._newItemsGroupTypes.RemoveAt (i);

					i--;
					scrollDirty = true;
				}

			}

		}

		// Badges are recounted only when at least one group was removed during this scroll event.
		if (scrollDirty) {
			this.RedrawTabIndicators ();
		}
	}

	void RedrawTabIndicators() {
		for (var i = ShopWindow.TabIndexYard; i < 6; i++) {

			var selectedSubTypes = this.GetBuildingsSubTypeList (i);

			// The badge number is how many entries of UnwatchedBuildingGroupTypes also appear in
			// the tab's sub-type list. For example, the set {7, 12} against tab sub-types {7, 9}
			// gives a badge of 1, and a count of 0 hides the indicator.
			var tabUnwatchedBuildings = GameState.Instance.UnwatchedBuildingGroupTypes.Count (
				new Func<int, bool>(subType => selectedSubTypes.Contains(subType))
			);

			if (tabUnwatchedBuildings > 0) {

				this._tabs [i - 1].transform.Find ("Indicator").GetComponent<ButtonIndicator> ().setState (ButtonIndicator.STATE_RED, ButtonIndicator.CONTENT_STATE_NUMBER, tabUnwatchedBuildings);

				this._tabs [i - 1].transform.Find ("Indicator").gameObject.SetActive (true);
			} else {

				this._tabs [i - 1].transform.Find ("Indicator").gameObject.SetActive (false);

			}

		}
	}

	void RedrawBuildings() {

		// Fresh lists replace the old ones, because the cards they pointed at are about to be
		// rebuilt.
		this._newItemsToCheck = new List<GameObject>();
		this._newItemsGroupTypes = new List<int> ();

		Helpers.RemoveAllInactiveChildren (this._itemsContainer);

		var selectedBuildingSubTypes = this.GetBuildingsSubTypeList ();

		foreach (var buildingSubType in selectedBuildingSubTypes) {

			var currentSubTypeBuildings = GameState.Instance.GetBuildingsBySubType (buildingSubType);

			// These are the group types the player has already built within this sub-type. They
			// are passed as exclusions so that the card offers a group not yet owned.
			var builtGroupTypes = new List<int>();
			currentSubTypeBuildings.ForEach (delegate(UserBuilding userBuilding) {
				builtGroupTypes.Add(GameConfiguration.GetBuilding (userBuilding.building_id).group_type);
			});

			// If every group of the sub-type is already built, the exclusion lookup returns null
			// and the same lookup runs again with no exclusions.
			var building = BuildingConfiguration.GetFirstAvailableBuildingBySubTypeExcludingList (buildingSubType, builtGroupTypes) ?? BuildingConfiguration.GetFirstAvailableBuildingBySubTypeExcludingList (buildingSubType, new List<int> ());

			int builtBuildingsCount = currentSubTypeBuildings.Count;
			int buildingCountByLevel = building.MaxBuildingCountByLevel;
			int buildingCountTotal = building.MaxBuildingCountTotal;
			bool isAvailable = building.IsAvaliable;
			bool isDecoration = BuildingConfiguration.IsDecoration (building.type);

			// A card is purchasable when the building is available, or at any time in start-map
			// edit mode. Otherwise it gets the restricted template.
			if (isAvailable || GameManager.instance.GUI.currentGameMode == MainGUI.MODE_STARTMAP_EDIT) {

				var buildingCost = GameConfiguration.GetBuildingCost (building.id);

				GameObject newItem;

				// Both templates get the same click handler below; HasItems only decides which
				// look the card has.
				if (GameState.Instance.HasItems (buildingCost, false)) {
					newItem = Instantiate (this._exampleItemYes, this._itemsContainer.transform);
				} else {
					newItem = Instantiate (this._exampleItemNo, this._itemsContainer.transform);
				}

				newItem.name = building.image;
				newItem.SetActive (true);

				newItem.transform.Find ("BuildingName").GetComponent<Text> ().text = GameConfiguration.GetTranslation (building.name);

				newItem.transform.Find ("Image").GetComponent<Image> ().sprite = GameManager.instance.icons [building.iconName];

				// A card with the "new" label is registered in the parallel lists, so
				// CheckItemsPositions can later clear its group once it has been seen.
				if (GameState.Instance.UnwatchedBuildingGroupTypes.Contains (building.group_type)) {
					newItem.transform.Find ("Image/LableNew").gameObject.SetActive (true);

					LayoutRebuilder.ForceRebuildLayoutImmediate (newItem.transform.Find ("Image/LableNew/Text") as RectTransform);
					LayoutRebuilder.ForceRebuildLayoutImmediate (newItem.transform.Find ("Image/LableNew") as RectTransform);


					this._newItemsToCheck.Add (newItem);
					this._newItemsGroupTypes.Add (building.group_type);
				}

				// Only the first cost entry is shown. An empty cost list or a zero amount shows
				// the "free" text instead.
				if (buildingCost.Count > 0 && buildingCost[0].item_count != 0) {
					newItem.transform.Find ("PricePanel/Price").GetComponent<Text> ().text = buildingCost[0].item_count.ToString ();
					newItem.transform.Find ("PricePanel/Icon").GetComponent<Image> ().sprite = GameManager.instance.icons [GameConfiguration.GetItem (buildingCost[0].item_id).iconName];
				} else {
					newItem.transform.Find ("PricePanel/Price").gameObject.SetActive (false);
					newItem.transform.Find ("PricePanel/Icon").gameObject.SetActive (false);
					newItem.transform.Find ("PricePanel/TextFree").gameObject.SetActive (true);
				}

				// The "built/limit" counter appears only for non-decorations whose per-level limit
				// is above 1. For example, 2 built with a limit of 4 shows "2/4", and a limit of 1
				// shows no counter.
				if (!isDecoration && buildingCountByLevel > 1) {
					newItem.transform.Find ("Image/BuildingCount").gameObject.SetActive (true);
					newItem.transform.Find ("Image/BuildingCount").GetComponent<Text>().text = builtBuildingsCount + "/" + buildingCountByLevel;
				} else {
					newItem.transform.Find ("Image/BuildingCount").gameObject.SetActive (false);
				}

				LayoutRebuilder.ForceRebuildLayoutImmediate (newItem.transform.Find ("PricePanel/Price") as RectTransform);
				LayoutRebuilder.ForceRebuildLayoutImmediate (newItem.transform.Find ("PricePanel") as RectTransform);

				// The purchase callback closes the window immediately, so it is not blocked by
				// CanBeClosed, then switches the GUI to mode 2 and places the building on the map.
				// The price is only checked here; ApplyBuilding takes it once the building is placed.
				newItem.GetComponent<Button> ().onClick.AddListener (() => GameState.Instance.TryToBuy (buildingCost, "Building", building.id.ToString (), () => {

						this.closeWindow (true);
						GameManager.instance.GUI.HideAllPanels();

						GameManager.instance.GUI.setMode (MainGUI.MODE_EDIT, true);

						GameManager.instance.CreateNewBuilding (building);
						GameManager.instance.TutorialEngine.Process();
				}, false));
			} else {

				// A restricted card gets no click handler, so it can't start a purchase.
				var newItem = Instantiate (this._exampleItemLevelLocked, this._itemsContainer.transform);

				newItem.name = building.image;
				newItem.SetActive (true);

				newItem.transform.Find ("BuildingName").GetComponent<Text> ().text = GameConfiguration.GetTranslation (building.name);

				newItem.transform.Find ("Image").GetComponent<Image> ().sprite = GameManager.instance.icons [building.iconName];

				if (GameState.Instance.UnwatchedBuildingGroupTypes.Contains (building.group_type)) {
					newItem.transform.Find ("Image/LableNew").gameObject.SetActive (true);

					LayoutRebuilder.ForceRebuildLayoutImmediate (newItem.transform.Find ("Image/LableNew/Text") as RectTransform);
					LayoutRebuilder.ForceRebuildLayoutImmediate (newItem.transform.Find ("Image/LableNew") as RectTransform);

					this._newItemsToCheck.Add (newItem);
					this._newItemsGroupTypes.Add (building.group_type);
				}

				// && binds tighter than ||, so this reads builtCount == 0 || (built < total &&
				// total != byLevel). With total 5, byLevel 2 and 2 built, a level hint is shown.
				// With total 3, byLevel 3 and 1 built, the card says it is already built.
				if (builtBuildingsCount == 0 || builtBuildingsCount < buildingCountTotal && buildingCountTotal != buildingCountByLevel) {

					// Plants show the first level, in id order above the current level, that
					// raises max_beds. If no such level exists, the template's restriction text is
					// left unchanged.
					if (building.type != BuildingConfiguration.BUILDING_TYPE_PLANT) {
						newItem.transform.Find ("Restriction").GetComponent<Text> ().text = string.Format(SmartLocalization.LanguageManager.Instance.GetTextValue("shop_available_at"), building.user_level);
					} else {
						var sortedLevels = GameConfiguration.levels.list.OrderBy (
							new Func<LevelConfiguration, int>(level => level.id)
						).ToList();

						var currentLevel = LevelConfiguration.getCurrentLevelConfiguration ();

						foreach (LevelConfiguration level in sortedLevels) {
							if (level.id > currentLevel.id && level.max_beds > currentLevel.max_beds) {
								newItem.transform.Find ("Restriction").GetComponent<Text>().text = string.Format(SmartLocalization.LanguageManager.Instance.GetTextValue("shop_available_at"), level.id);

								break;
							}
						}
					}

					if (builtBuildingsCount > 0) {
						newItem.transform.Find ("Image/BuildingCount").gameObject.SetActive (true);
						newItem.transform.Find ("Image/BuildingCount").GetComponent<Text>().text = builtBuildingsCount + "/" + buildingCountByLevel;
					}

				} else {
					newItem.transform.Find ("Restriction").GetComponent<Text>().text = SmartLocalization.LanguageManager.Instance.GetTextValue("shop_already_built");
				}

			}

		}

	}

	public override void WindowOpened() {
		base.WindowOpened ();

		// The scrollbar is attached only while the window is open; closeWindow sets it back to
		// null.
		this._scrollView.GetComponent<ScrollRect> ().horizontalScrollbar = this._itemsContainerScrollBar.GetComponent<Scrollbar>();
		this._scrollView.GetComponent<ScrollRect> ().horizontal = true;
		this._scrollView.GetComponent<ScrollRect> ().inertia = true;

		this._scrollView.GetComponent<ScrollRect>().horizontalNormalizedPosition = this._rememberedScrollPositions [this._currentlySelectedTab - 1];
	}

	override public void closeWindow(bool immediately = false)
	{
		if (!immediately && !CanBeClosed) {
			return;
		}

		// The position is saved before scrolling is disabled. StopMovement then halts inertia, so
		// the saved value matches where the view stops.
		this._rememberedScrollPositions [this._currentlySelectedTab - 1] = this._scrollView.GetComponent<ScrollRect>().horizontalNormalizedPosition;

		this._scrollView.GetComponent<ScrollRect> ().horizontalScrollbar = null;
		this._scrollView.GetComponent<ScrollRect> ().horizontal = false;
		this._scrollView.GetComponent<ScrollRect> ().inertia = false;
		this._scrollView.GetComponent<ScrollRect> ().StopMovement ();

		base.closeWindow(immediately);
	}

	void SwitchTab(int tabIndex) {

		if (this._currentlySelectedTab == tabIndex) {
			return;
		}

		// The outgoing tab's position has to be saved before _currentlySelectedTab changes, or it
		// would be stored under the new tab's slot.
		this._rememberedScrollPositions [this._currentlySelectedTab - 1] = this._scrollView.GetComponent<ScrollRect>().horizontalNormalizedPosition;

		int i = 1;
		// Only the new tab and the previously selected tab are restyled, and the others keep their
		// current look. The counter i runs from 1 to match the tab numbers.
		foreach (var tab in this._tabs) {

			if (i == tabIndex) {

				var spriteState = tab.spriteState;
				tab.image.sprite = this._selectedTabSprite;
				// spriteState is a struct copy, so it is assigned back for the pressedSprite change
				// to reach the button.
				spriteState.pressedSprite = this._deselectedTabSprite;
				tab.spriteState = spriteState;

				tab.transform.Find ("Image").GetComponent<Image> ().color = new Color (1, 1, 1, 1);
				tab.transform.Find ("Text").gameObject.SetActive (true);

			} else if (this._currentlySelectedTab == i) {

				var spriteState = tab.spriteState;
				tab.image.sprite = this._deselectedTabSprite;
				spriteState.pressedSprite = this._selectedTabSprite;
				tab.spriteState = spriteState;

				tab.transform.Find ("Image").GetComponent<Image> ().color = new Color (1, 1, 1, 0.68f);
				tab.transform.Find ("Text").gameObject.SetActive (false);
			}

			i++;

		}

		// The tab number is updated before RedrawBuildings, because GetBuildingsSubTypeList reads
		// it when no tab is passed.
		this._currentlySelectedTab = tabIndex;
		this.RedrawBuildings ();

		// Content is rebuilt first, then the viewport and the scroll view, so the new content
		// width is known before the normalized position is restored.
		LayoutRebuilder.ForceRebuildLayoutImmediate(this._scrollView.transform.Find ("Viewport/Content") as RectTransform);
		LayoutRebuilder.ForceRebuildLayoutImmediate(this._scrollView.transform.Find ("Viewport") as RectTransform);
		LayoutRebuilder.ForceRebuildLayoutImmediate(this._scrollView.transform as RectTransform);

		StartCoroutine (this.RestoreScrollPosition());

	}

	IEnumerator RestoreScrollPosition() {
		// The normalized position depends on content width. It is set now and again after the
		// frame ends, so a layout update later in this frame can't leave a different position.
		this._scrollView.GetComponent<ScrollRect>().horizontalNormalizedPosition = this._rememberedScrollPositions [this._currentlySelectedTab - 1];

		yield return new WaitForEndOfFrame();

		this._scrollView.GetComponent<ScrollRect>().horizontalNormalizedPosition = this._rememberedScrollPositions [this._currentlySelectedTab - 1];

	}

	public int GetActiveTabNumber() {
		return this._currentlySelectedTab;
	}

	/// <summary>
	/// This sets the tab number only, with no restyling or redraw. A later Init then skips its
	/// default of 1 for this tab.
	/// </summary>
	public void SetActiveTabNumber(int tabNumber) {
		this._currentlySelectedTab = tabNumber;
	}

	/// <summary>
	/// Passing -1, the default, means the current tab. A number outside 1 to 5 returns an empty
	/// list.
	/// </summary>
	List<int> GetBuildingsSubTypeList(int selectedTab = -1) {

		var tab = selectedTab != -1 ? selectedTab : this._currentlySelectedTab;

		var selectedBuildingSubTypes = new List<int> ();

		foreach (var buildingConfig in GameConfiguration.buildings.list) {
			// Only configurations at level 1 or below with a nonzero in_shop count. Each sub-type
			// is added once, in the order it first appears in the configuration list.
			if (buildingConfig.level <= 1) {
				if (selectedBuildingSubTypes.Contains (buildingConfig.sub_type)) {
					continue;
				}

				if (buildingConfig.in_shop == 0) {
					continue;
				}

				if (tab == TabIndexYard) {
					if (buildingConfig.type == BuildingConfiguration.BUILDING_TYPE_PLANT || buildingConfig.type == BuildingConfiguration.BUILDING_TYPE_ANIMALS) {
						selectedBuildingSubTypes.Add (buildingConfig.sub_type);
					}
				} else if (tab == TabIndexFactories && buildingConfig.type == BuildingConfiguration.BUILDING_TYPE_FACTORY) {
					selectedBuildingSubTypes.Add (buildingConfig.sub_type);
				} else if (tab == TabIndexTrees && buildingConfig.type == BuildingConfiguration.BUILDING_TYPE_TREE) {
					selectedBuildingSubTypes.Add (buildingConfig.sub_type);
				} else if (tab == TabIndexSpecial && buildingConfig.type == BuildingConfiguration.BUILDING_TYPE_LOTTERY) {
					selectedBuildingSubTypes.Add (buildingConfig.sub_type);
				} else if (tab == TabIndexDecorations) {
					if (buildingConfig.type == BuildingConfiguration.BUILDING_TYPE_FENCE || buildingConfig.type == BuildingConfiguration.BUILDING_TYPE_ROAD || buildingConfig.type == BuildingConfiguration.BUILDING_TYPE_ROAD_CUSTOM || buildingConfig.type == BuildingConfiguration.BUILDING_TYPE_DECOR) {
						selectedBuildingSubTypes.Add (buildingConfig.sub_type);
					}
				}
			}
		}

		return selectedBuildingSubTypes;

	}

}
