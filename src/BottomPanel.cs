/*
 * Fills a bottom bar of draggable item buttons for the selected building, and runs a looping
 * tutorial hand that shows where to drag the first button. One of the two Init overloads, or
 * DrawAnimalsItems for animal buildings, clears the active buttons under Content and clones a
 * hidden enabled or disabled template for each entry. The Init overloads also store the callback
 * that InvokeCallback runs later. Each of these methods can pick one button as the tutorial target
 * and then restarts the startDraggingAmination coroutine; its tweens restart it when they finish,
 * so the hand loops until a touch, a new Init or a finished quest stops it. Update pauses the loop
 * while a finger is down, and CheckAnimalsButtons swaps the feed and crop buttons as the animals'
 * state changes.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

public class BottomPanel : Panel
{
	GameObject _leftArrow;
	GameObject _leftSpacer;
	GameObject _rightArrow;
	GameObject _rightSpacer;
	GameObject _scrollView;
	GameObject _itemsContainer;
	/// <summary>
	/// Template for an enabled button. It stays inactive, so it is never shown itself and survives
	/// the container clears; every visible button is cloned from it or from the disabled template
	/// below.
	/// </summary>
	GameObject _exampleItem;
	GameObject _exampleItemDisabled;
	/// <summary>
	/// Feed and crop buttons from the last DrawAnimalsItems or CheckAnimalsButtons call. They are
	/// held here so CheckAnimalsButtons can update their count text or replace them.
	/// </summary>
	GameObject _animalFeedItem;
	GameObject _animalCropItem;

	/// <summary>
	/// Only one of the two callbacks is set at a time: Init with a list sets _callback and clears
	/// the other, while Init with a tool name does the reverse.
	/// </summary>
	Action<object> _callback;
	Action _callbackSimple;
	GameObject _cursorHand;
	/// <summary>
	/// Button the tutorial hand starts from. When it is null no hand loop is started, and each Init
	/// and DrawAnimalsItems resets it before choosing again.
	/// </summary>
	GameObject _tutorialHandItem;

	void Awake()
	{
		_animatorPrefix = "BottomPanel";
		
		_leftArrow = transform.Find("LeftArrowButton").gameObject;
		_leftSpacer = transform.Find("LeftSpacer").gameObject;
		_rightArrow = transform.Find("RightArrowButton").gameObject;
		_rightSpacer = transform.Find("RightSpacer").gameObject;
		_scrollView = transform.Find("ScrollView").gameObject;
		_itemsContainer = transform.Find("ScrollView/Viewport/Content").gameObject;
		_exampleItem = transform.Find("ScrollView/Viewport/Content/Button").gameObject;
		// The template is disabled at once, so it never appears as a button of its own before the
		// first Init.
		_exampleItem.SetActive(false);
		_exampleItemDisabled = transform.Find("ScrollView/Viewport/Content/ButtonDisabled").gameObject;
		_exampleItemDisabled.SetActive(false);
		transform.Find("RecipePanel").gameObject.SetActive(false);
		_cursorHand = transform.Find("CursorHand").gameObject;
	}

	/// <summary>
	/// Pauses the tutorial hand while a finger is on the screen and restarts the loop, with its
	/// one-second delay, when the finger lifts. Only the first touch is read, so mouse input does
	/// not affect the loop.
	/// </summary>
	void Update()
	{
		var tapOnTutorialItem = false;
		var stopTap = false;

		if (Input.touchCount > 0)
		{
			Touch touch = Input.GetTouch(0);
			tapOnTutorialItem = touch.phase == TouchPhase.Began;
			stopTap = touch.phase == TouchPhase.Ended;
		}

		if (tapOnTutorialItem)
		{
			// StopCoroutine with a string only stops coroutines started with the same string,
			// which is why every start in this class uses the name rather than the IEnumerator.
			StopCoroutine("startDraggingAmination");
			_cursorHand.SetActive(false);
			// Passing false kills the hand's tweens without completing them, so their OnComplete
			// callbacks do not run and cannot restart the loop behind this pause.
			DOTween.Kill(_cursorHand.transform, false);
		}

		if (stopTap)
		{
			_cursorHand.SetActive(false);
			// The loop resumes only if the last Init or DrawAnimalsItems chose a target, so
			// touches on panels without a tutorial button just keep the hand hidden.
			if (_tutorialHandItem != null)
			{
				StopCoroutine("startDraggingAmination");
				StartCoroutine("startDraggingAmination");
			}
		}
	}

	/// <summary>
	/// Shows either a single tool button or the animal buttons. It uses no scroll arrows, and it
	/// stores a parameterless callback that InvokeCallback runs on selection.
	/// </summary>
	public void Init (Building building, string toolName, Action callback)
	{
		base.Init (building);
		
		_tutorialHandItem = null;
		
		_callback = null;
		_callbackSimple = callback;

		_leftArrow.SetActive (false);
		_leftSpacer.SetActive (true);
		_rightArrow.SetActive (false);
		_rightSpacer.SetActive (true);

		_scrollView.transform.Find ("Viewport").GetComponent<HorizontalLayoutGroup> ().enabled = true;
		(_scrollView.transform as RectTransform).sizeDelta = new Vector2 ((toolName == "pl_c_i" || toolName == null) ? 128F * 2 : 128F * 3, (_scrollView.transform as RectTransform).sizeDelta.y);
		// 0 puts the scroll at its left edge, so a bar reused from an earlier Init does not open
		// part-way scrolled.
		_scrollView.GetComponent<ScrollRect> ().horizontalNormalizedPosition = 0f;

		if (toolName == "pl_c_i") {
			// Only active children are removed, so the hidden template buttons are kept for
			// Instantiate and the active items from the previous Init are cleared.
			Helpers.RemoveAllInactiveChildren (_itemsContainer);
			
			GameObject placeItem = Instantiate (_exampleItem, _itemsContainer.transform);
			placeItem.SetActive (true);
			
			placeItem.GetComponent<Image> ().sprite = GameManager.instance.icons [toolName];
			
			placeItem.name = toolName;
			
			placeItem.GetComponent<Draggable> ().SetSwypeBeds (true, toolName);
			placeItem.GetComponent<Draggable> ().DisableHintPanelMovement ();
			
			// This button is the hand's target only until quest Tutorial_10 is completed; after
			// that the loop is not started for this tool.
			if (!GameManager.instance.TutorialEngine.IsQuestCompleted("Tutorial_10"))
			{
				_tutorialHandItem = placeItem;
			}
		} else if (building is AnimalBuilding) {
			DrawAnimalsItems ();
		} else if (toolName != null) {
			Helpers.RemoveAllInactiveChildren (_itemsContainer);

			// toolName is read as a numeric item id here, so it must be a string of digits;
			// Convert.ToInt32 throws a FormatException on any other text.
			ItemConfiguration itemConf = GameConfiguration.GetItem (Convert.ToInt32(toolName));
			GameObject item = Instantiate (_exampleItem, _itemsContainer.transform);
			item.SetActive (true);
			
			item.GetComponent<Image> ().sprite = GameManager.instance.icons [itemConf.iconName];
			
			item.name = itemConf.image;
			
			item.GetComponent<Draggable> ().itemConfiguration = itemConf;
			item.GetComponent<Draggable> ().building = building;
			item.GetComponent<Draggable> ().DisableHintPanelMovement ();

			item.transform.Find ("Text").gameObject.SetActive (true);
			// The count is read once when the panel opens; it is not refreshed here as items are
			// used.
			item.transform.Find ("Text").GetComponent<Text> ().text = "×" + GameState.Instance.getItemCount (itemConf.id);
		}

		_cursorHand.SetActive(false);
		// The old loop's tweens go too, so their OnComplete starts no second loop.
		DOTween.Kill(_cursorHand.transform, false);
		if (_tutorialHandItem != null)
		{
			StopCoroutine("startDraggingAmination");
			StartCoroutine("startDraggingAmination");
		}
	}
	
	/// <summary>
	/// Builds one button per list entry for seeds, recipes or items, adds scroll arrows when there
	/// are more than four entries, and stores a callback that receives the selected entry.
	/// </summary>
	public void Init<T> (Building building, List<T> items, Action<object> callback)
	{
		base.Init (building);
		_tutorialHandItem = null;
		_callback = callback;
		_callbackSimple = null;

		// Five or more entries switch to a scrolling view four slots wide (4 × 128 = 512) with
		// arrows. The layout group is turned off so the content can be wider than the view.
		if (items.Count > 4) {
			_leftArrow.SetActive (true);
			_leftSpacer.SetActive (false);
			_rightArrow.SetActive (true);
			_rightSpacer.SetActive (false);
			_scrollView.transform.Find ("Viewport").GetComponent<HorizontalLayoutGroup> ().enabled = false;
			(_scrollView.transform as RectTransform).sizeDelta = new Vector2 (128F * 4, (_scrollView.transform as RectTransform).sizeDelta.y);

		} else {
			_leftArrow.SetActive (false);
			_leftSpacer.SetActive (true);
			_rightArrow.SetActive (false);
			_rightSpacer.SetActive (true);
			_scrollView.transform.Find ("Viewport").GetComponent<HorizontalLayoutGroup> ().enabled = true;
			(_scrollView.transform as RectTransform).sizeDelta = new Vector2 (128F * items.Count, (_scrollView.transform as RectTransform).sizeDelta.y);
		}
		_scrollView.GetComponent<ScrollRect> ().horizontalNormalizedPosition = 0f;

		Helpers.RemoveAllInactiveChildren (_itemsContainer);

		int userLevel = GameState.Instance.getUserLevel();

		for (int i = 0; i < items.Count; i++) {

			GameObject item;
		
			// Seeds and recipes above the player's level get the disabled template and are flagged
			// as disabled. For example, a seed with user_level 5 is locked at user level 4 and
			// shown as available at level 5.
			if ((items[i] is SeedConfiguration && (items[i] as SeedConfiguration).user_level>userLevel) || 
			    (items[i] is RecipeConfiguration && (items[i] as RecipeConfiguration).user_level>userLevel))
			{
				item = Instantiate (_exampleItemDisabled, _itemsContainer.transform);
				item.GetComponent<Draggable>().IsDisabled = true;
			}
			else
			{
				item = Instantiate (_exampleItem, _itemsContainer.transform);
			}
			
			// Only entries that are neither seeds nor recipes show a "×count" stock label. Such
			// entries must derive from BaseIdClass, because the as-cast yields null otherwise and
			// reading id then throws.
			if (!(items[i] is SeedConfiguration) && !(items[i] is RecipeConfiguration))
			{
				item.transform.Find ("Text").gameObject.SetActive (true);
				item.transform.Find ("Text").GetComponent<Text> ().text = "×" + GameState.Instance.getItemCount ((items [i] as BaseIdClass).id);
			}

			item.SetActive (true);
			
			if (items [i] is SeedConfiguration) {
				SeedConfiguration sd = items [i] as SeedConfiguration;
				item.GetComponent<Image> ().sprite = GameManager.instance.icons [GameConfiguration.GetItem (sd.id).iconName];
				
				item.name = GameConfiguration.GetItem (sd.id).image;

				// Seeds are told which bed image to swipe over, using the image name of the item
				// that has the seed's id.
				item.GetComponent<Draggable>().SetSwypeBeds(true, GameConfiguration.GetItem (sd.id).image);
			} else if (items [i] is RecipeConfiguration) {
				RecipeConfiguration rc = items [i] as RecipeConfiguration;
				item.GetComponent<Image> ().sprite = GameManager.instance.icons [GameConfiguration.GetItem (rc.id).iconName];
				
				item.name = GameConfiguration.GetItem (rc.id).image;
			} else if (items[i] is ItemConfiguration)
			{
				item.GetComponent<Image> ().sprite = GameManager.instance.icons [(items[i] as ItemConfiguration).iconName];
				item.GetComponent<Draggable>().itemConfiguration = items[i];
                item.GetComponent<Draggable>().building = this.Building;
				item.GetComponent<Draggable>().DisableHintPanelMovement();
			}
			
			// Every entry, whatever its type, is stored on its Draggable. This is what reaches the
			// callback through InvokeCallback.
			item.GetComponent<Draggable>().itemConfiguration = items[i];

			// In the scrolling case of more than four entries, seeds and recipes keep the hint
			// panel movement; the ItemConfiguration branch above disables it for every count.
			if (items.Count <= 4)
			{
				item.GetComponent<Draggable>().DisableHintPanelMovement();
			}

			// Only the first entry can be the tutorial target. A seed becomes the target while
			// Tutorial_01 is open; a recipe becomes the target while Tutorial_13 is open and
			// GetCraftsCount(400) is below 2.
			if (i == 0 && items[i] is SeedConfiguration 
			    && !GameManager.instance.TutorialEngine.IsQuestCompleted("Tutorial_01"))
			{
				_tutorialHandItem = item;

			}
			if (i == 0 && items[i] is RecipeConfiguration 
			    && !GameManager.instance.TutorialEngine.IsQuestCompleted("Tutorial_13")
			    && TutorialBase.GetCraftsCount(400) < 2)
			{
				_tutorialHandItem = item;
				
			}
		}

		_cursorHand.SetActive(false);
		// The old loop's tweens go too, so their OnComplete starts no second loop.
		DOTween.Kill(_cursorHand.transform, false);
		if (_tutorialHandItem != null)
		{
			StopCoroutine("startDraggingAmination");
			StartCoroutine("startDraggingAmination");
		}
	}

	/// <summary>
	/// Rebuilds the three animal buttons (animal, feed, crop) for the current AnimalBuilding and
	/// may start the hand loop on the animal button. Building must be an AnimalBuilding, or the
	/// cast throws.
	/// </summary>
	public void DrawAnimalsItems()
	{
		// While the panel is hidden, nothing is rebuilt, and the feed and crop fields keep
		// pointing at the old buttons.
		if (IsHidden) return;

		_tutorialHandItem = null;

		Helpers.RemoveAllInactiveChildren (_itemsContainer);

		AnimalBuilding animalBuilding = (AnimalBuilding)Building;
		BuildingConfiguration buildingConfiguration = animalBuilding.userBuilding.configuration;
		// The animal kind is looked up from the building's sub_type through
		// AnimalConfiguration.buildingAnimal, so a sub_type missing from that map throws here.
		AnimalConfiguration animalConfiguration = GameConfiguration.GetAnimal (AnimalConfiguration.buildingAnimal [buildingConfiguration.sub_type]);
		GameObject animalItem;
		// Another animal can be dragged in only below the limit: with animalLimit 3 and 3 animals,
		// the button is cloned disabled.
		if (animalBuilding.animals.Count < animalBuilding.animalLimit)
		{
			animalItem = Instantiate (_exampleItem, _itemsContainer.transform);
		}  
		else
		{
			animalItem = Instantiate (_exampleItemDisabled, _itemsContainer.transform);
			animalItem.GetComponent<Draggable>().IsDisabled = true;
		}
		animalItem.SetActive (true);
		animalItem.GetComponent<Image> ().sprite = GameManager.instance.icons [animalConfiguration.image + "_i"];
		animalItem.name = animalConfiguration.image;
		animalItem.GetComponent<Draggable> ().itemConfiguration = animalConfiguration;
		animalItem.GetComponent<Draggable> ().building = this.Building;
		animalItem.GetComponent<Draggable> ().DisableHintPanelMovement ();

		if (!GameManager.instance.TutorialEngine.IsQuestCompleted("Tutorial_03"))
		{
			_tutorialHandItem = animalItem;
		}


		_animalFeedItem = GetAnimalFeedItem (animalBuilding, animalConfiguration);
		// The feed and crop buttons are created without a parent. Passing false keeps their local
		// layout values when they join the container, and adding them after the animal button puts
		// them second and third in the bar.
		_animalFeedItem.transform.SetParent (_itemsContainer.transform, false);
		_animalCropItem = GetAnimalCropItem (animalBuilding, animalConfiguration);
		_animalCropItem.transform.SetParent (_itemsContainer.transform, false);

		_cursorHand.SetActive(false);
		// The old loop's tweens go too, so their OnComplete starts no second loop.
		DOTween.Kill(_cursorHand.transform, false);
		if (_tutorialHandItem != null)
		{
			StopCoroutine("startDraggingAmination");
			StartCoroutine("startDraggingAmination");
		}
	}

	/// <summary>
	/// Returns an unparented feed button, so the caller must attach it to the container. It is
	/// enabled only while at least one animal is hungry.
	/// </summary>
	public GameObject GetAnimalFeedItem (AnimalBuilding animalBuilding, AnimalConfiguration animalConfiguration) {
		GameObject foodAnimalItem;

		if (animalBuilding.GetHungryAnimals().Count > 0) {
			foodAnimalItem = Instantiate (_exampleItem);
		} else {
			foodAnimalItem = Instantiate (_exampleItemDisabled);
			foodAnimalItem.GetComponent<Draggable>().IsDisabled = true;
		}
		foodAnimalItem.SetActive (true);
		foodAnimalItem.GetComponent<Image> ().sprite = GameManager.instance.icons [GameConfiguration.GetItem (animalConfiguration.eat_item_id).iconName];
		foodAnimalItem.name = GameConfiguration.GetItem (animalConfiguration.eat_item_id).image;
		foodAnimalItem.GetComponent<Draggable> ().itemConfiguration = GameConfiguration.GetItem (animalConfiguration.eat_item_id);
		foodAnimalItem.GetComponent<Draggable> ().building = this.Building;
		// The swipe target is the animal image name, so dragging feed acts on animals of this
		// kind.
		foodAnimalItem.GetComponent<Draggable> ().SetSwypeAnimals (true, animalConfiguration.image);
		foodAnimalItem.GetComponent<Draggable> ().DisableHintPanelMovement ();
		
		foodAnimalItem.transform.Find ("Text").gameObject.SetActive (true);
		// The label shows how much feed the player owns, which is the item with the animal's
		// eat_item_id.
		foodAnimalItem.transform.Find ("Text").GetComponent<Text> ().text = "×" + GameState.Instance.getItemCount (animalConfiguration.eat_item_id);

		return foodAnimalItem;
	}

	/// <summary>
	/// Returns an unparented crop button that is enabled only while at least one animal counts as
	/// fat. Unlike the feed button, it has no count label and no itemConfiguration.
	/// </summary>
	public GameObject GetAnimalCropItem(AnimalBuilding animalBuilding, AnimalConfiguration animalConfiguration)
	{
		GameObject animalCropItem;
		if (animalBuilding.GetFatAnimals().Count > 0) {
			animalCropItem = Instantiate (_exampleItem);
		} else {
			animalCropItem = Instantiate (_exampleItemDisabled);
			animalCropItem.GetComponent<Draggable>().IsDisabled = true;
		}
		animalCropItem.SetActive (true);
		animalCropItem.GetComponent<Image> ().sprite = GameManager.instance.icons [animalConfiguration.image + "_c_i"];
		animalCropItem.name = animalConfiguration.image + "_c_i";
		animalCropItem.GetComponent<Draggable> ().building = this.Building;
		animalCropItem.GetComponent<Draggable> ().SetSwypeAnimals (true, animalConfiguration.image + "_c_i");
		animalCropItem.GetComponent<Draggable> ().DisableHintPanelMovement ();

		return animalCropItem;
	}

	/// <summary>
	/// Brings the feed and crop buttons in line with the animals' current state without a full
	/// redraw when possible. It reads _animalFeedItem and _animalCropItem, so DrawAnimalsItems must
	/// have run for this building first.
	/// </summary>
	public void CheckAnimalsButtons()
	{
		if (Building is AnimalBuilding) {
		
			AnimalBuilding animalBuilding = (AnimalBuilding)Building;

			// A button that is still enabled when nothing is left to feed or collect makes the
			// whole bar rebuild. The rebuild disables that button and resets the fields the checks
			// below use.
			if ((animalBuilding.GetFatAnimals().Count == 0 && !_animalCropItem.GetComponent<Draggable> ().IsDisabled) ||
			    (animalBuilding.GetHungryAnimals().Count == 0 && !_animalFeedItem.GetComponent<Draggable> ().IsDisabled))
			{
				DrawAnimalsItems();
			}

			// A disabled feed button with hungry animals present is replaced by a fresh enabled
			// one. Otherwise only its count text is refreshed.
			if (animalBuilding.GetHungryAnimals().Count > 0 && _animalFeedItem.GetComponent<Draggable>().IsDisabled)
			{
				Destroy(_animalFeedItem);

				_animalFeedItem = GetAnimalFeedItem(animalBuilding, GameConfiguration.GetAnimal (AnimalConfiguration.buildingAnimal [animalBuilding.userBuilding.configuration.sub_type]));
				_animalFeedItem.transform.SetParent (_itemsContainer.transform, false);
				// Index 3 and index 4 below put the new buttons back in the slots DrawAnimalsItems
				// gave them, after the two hidden templates kept in the container and the animal
				// button.
				_animalFeedItem.transform.SetSiblingIndex(3);

			}
			else
			{
				_animalFeedItem.transform.Find ("Text").GetComponent<Text> ().text = "×" + GameState.Instance.getItemCount (GameConfiguration.GetAnimal(AnimalConfiguration.buildingAnimal[animalBuilding.userBuilding.configuration.sub_type]).eat_item_id);
			}

			if (animalBuilding.GetFatAnimals().Count > 0 && _animalCropItem.GetComponent<Draggable>().IsDisabled)
			{
				Destroy(_animalCropItem);

				_animalCropItem = GetAnimalCropItem(animalBuilding, GameConfiguration.GetAnimal (AnimalConfiguration.buildingAnimal [animalBuilding.userBuilding.configuration.sub_type]));
				_animalCropItem.transform.SetParent (_itemsContainer.transform, false);
				_animalCropItem.transform.SetSiblingIndex(4);
				
			}
		}

	}

	/// <summary>
	/// Called with the selected entry. The list callback gets that entry; the simple callback
	/// ignores it. The tutorial engine is processed after either callback, and also when neither
	/// callback is set.
	/// </summary>
	public void InvokeCallback(object selectedItem) {
		if (_callback != null) {
			_callback (selectedItem);
		} else if (_callbackSimple != null) {
			_callbackSimple();	
		}
		
        GameManager.instance.TutorialEngine.Process();
	}
	
	public void ScrollToRight()
	{
		// A nudge of 0.001 in normalized position comes before the fling. The negative x velocity
		// then lets the ScrollRect's inertia move the content left, bringing the right-hand
		// buttons into view.
		_scrollView.GetComponent<ScrollRect> ().horizontalNormalizedPosition = _scrollView.GetComponent<ScrollRect> ().horizontalNormalizedPosition + 0.001f;
		_scrollView.GetComponent<ScrollRect> ().velocity = new Vector2 (-5000, 0);
	}
	
	public void ScrollToLeft()
	{
		_scrollView.GetComponent<ScrollRect> ().horizontalNormalizedPosition = _scrollView.GetComponent<ScrollRect> ().horizontalNormalizedPosition - 0.001f;
		// This is the mirror of ScrollToRight: a positive x velocity moves the content right,
		// bringing the left-hand buttons into view.
		_scrollView.GetComponent<ScrollRect> ().velocity = new Vector2 (5000, 0);
	}

	/// <summary>
	/// One pass of the tutorial hand. It waits a second, shows a tap-and-hold on _tutorialHandItem,
	/// then drags an icon to the target building and restarts itself from the tween's OnComplete. A
	/// pass that finds the panel inactive or something already dragged ends without restarting.
	/// </summary>
	IEnumerator startDraggingAmination()
	{
		// The hand runs while any of Tutorial_01, Tutorial_03 or Tutorial_10 is open, or during
		// the bread step: Tutorial_12 is completed, Tutorial_13 is not, and GetCraftsCount(400) is
		// below 2.
		bool showAny = !GameManager.instance.TutorialEngine.IsQuestCompleted("Tutorial_01") ||
				      !GameManager.instance.TutorialEngine.IsQuestCompleted("Tutorial_03") ||
				      !GameManager.instance.TutorialEngine.IsQuestCompleted("Tutorial_10");

		bool showBread = GameManager.instance.TutorialEngine.IsQuestCompleted("Tutorial_12") &&
					  !GameManager.instance.TutorialEngine.IsQuestCompleted("Tutorial_13") &&
					  TutorialBase.GetCraftsCount(400) < 2;


		if (gameObject.activeSelf && !GameManager.instance.GUI.AnyGUIElementIsDragged)
		{
			if (showAny || showBread)
			{
				yield return new WaitForSeconds(1);

				_cursorHand.SetActive(true);
				_cursorHand.transform.Find("Image").gameObject.SetActive(false);
				// The hand starts on the target button, with its position converted from the
				// button's parent into this panel's local space.
				_cursorHand.transform.localPosition = Helpers.ConvertLocalGUIPointInObjectToOtherObject(_tutorialHandItem.transform.parent, _tutorialHandItem.transform.localPosition, gameObject);
				_cursorHand.GetComponent<Animator>().Play("CursorHand_tap-hold");
				yield return new WaitForSeconds(0.4f);

				// The checks are repeated after the 0.4 s hold, because a drag may have begun or
				// the panel may have closed during the wait.
				if (gameObject.activeSelf && !GameManager.instance.GUI.AnyGUIElementIsDragged)
				{

					// The icon follows the first open quest in the order 01, 03, 10, 13, which is
					// the same order the movement branches below use.
					if (!GameManager.instance.TutorialEngine.IsQuestCompleted("Tutorial_01"))
					{
						_cursorHand.transform.Find("Image").GetComponent<Image>().sprite = GameManager.instance.icons["pl_1_i"];
					}
					else if (!GameManager.instance.TutorialEngine.IsQuestCompleted("Tutorial_03"))
					{
						_cursorHand.transform.Find("Image").GetComponent<Image>().sprite = GameManager.instance.icons["a_fc_6_i"];
					}
					else if (!GameManager.instance.TutorialEngine.IsQuestCompleted("Tutorial_10"))
					{
						_cursorHand.transform.Find("Image").GetComponent<Image>().sprite = GameManager.instance.icons["pl_c_i"];
					}
					else if (!GameManager.instance.TutorialEngine.IsQuestCompleted("Tutorial_13"))
					{
						_cursorHand.transform.Find("Image").GetComponent<Image>().sprite = GameManager.instance.icons["bread_i"];
					}

					// The dragged icon is drawn at 70% opacity.
					_cursorHand.transform.Find("Image").GetComponent<Image>().color = new Color(1, 1, 1, 0.7f);
					_cursorHand.transform.Find("Image").gameObject.SetActive(true);

					if (!GameManager.instance.TutorialEngine.IsQuestCompleted("Tutorial_01"))
					{
						// Indexes 0 to 5 of the plant buildings are read, so at least six must
						// exist or an ArgumentOutOfRangeException stops the coroutine.
						List<UserBuilding> buildingsByType = GameState.Instance.GetBuildingsByType(BuildingConfiguration.BUILDING_TYPE_PLANT);
						var locations = new List<Vector3>();
						locations.Add(GameManager.instance.location.PlacedBuildings[GameState.Instance.buildingsHolder.dict[buildingsByType[4].id]].transform.parent.TransformPoint(GameManager.instance.location.PlacedBuildings[GameState.Instance.buildingsHolder.dict[buildingsByType[4].id]].transform.localPosition));
						locations.Add(GameManager.instance.location.PlacedBuildings[GameState.Instance.buildingsHolder.dict[buildingsByType[0].id]].transform.parent.TransformPoint(GameManager.instance.location.PlacedBuildings[GameState.Instance.buildingsHolder.dict[buildingsByType[0].id]].transform.localPosition));
						locations.Add(GameManager.instance.location.PlacedBuildings[GameState.Instance.buildingsHolder.dict[buildingsByType[5].id]].transform.parent.TransformPoint(GameManager.instance.location.PlacedBuildings[GameState.Instance.buildingsHolder.dict[buildingsByType[5].id]].transform.localPosition));
						locations.Add(GameManager.instance.location.PlacedBuildings[GameState.Instance.buildingsHolder.dict[buildingsByType[1].id]].transform.parent.TransformPoint(GameManager.instance.location.PlacedBuildings[GameState.Instance.buildingsHolder.dict[buildingsByType[1].id]].transform.localPosition));
						locations.Add(GameManager.instance.location.PlacedBuildings[GameState.Instance.buildingsHolder.dict[buildingsByType[2].id]].transform.parent.TransformPoint(GameManager.instance.location.PlacedBuildings[GameState.Instance.buildingsHolder.dict[buildingsByType[2].id]].transform.localPosition));
						locations.Add(GameManager.instance.location.PlacedBuildings[GameState.Instance.buildingsHolder.dict[buildingsByType[3].id]].transform.parent.TransformPoint(GameManager.instance.location.PlacedBuildings[GameState.Instance.buildingsHolder.dict[buildingsByType[3].id]].transform.localPosition));
						
						// Each bed's world position is projected through Camera.main to the screen
						// and then into this panel's local space, so the hand can move over the
						// beds while staying in UI coordinates.
						RectTransformUtility.ScreenPointToLocalPointInRectangle(transform as RectTransform, Camera.main.WorldToScreenPoint(locations[0]), Camera.main, out Vector2 loc0);
						RectTransformUtility.ScreenPointToLocalPointInRectangle(transform as RectTransform, Camera.main.WorldToScreenPoint(locations[1]), Camera.main, out Vector2 loc1);
						RectTransformUtility.ScreenPointToLocalPointInRectangle(transform as RectTransform, Camera.main.WorldToScreenPoint(locations[2]), Camera.main, out Vector2 loc2);
						RectTransformUtility.ScreenPointToLocalPointInRectangle(transform as RectTransform, Camera.main.WorldToScreenPoint(locations[3]), Camera.main, out Vector2 loc3);
						RectTransformUtility.ScreenPointToLocalPointInRectangle(transform as RectTransform, Camera.main.WorldToScreenPoint(locations[4]), Camera.main, out Vector2 loc4);
						RectTransformUtility.ScreenPointToLocalPointInRectangle(transform as RectTransform, Camera.main.WorldToScreenPoint(locations[5]), Camera.main, out Vector2 loc5);
				
						// The hand first moves to bed 4 (loc0) and then follows this path, so it
						// visits beds in the order 4, 0, 5, 1, 2, 3.
						Vector3[] path = new Vector3[] { loc1, loc2, loc3, loc4, loc5 };
						
						// The move to the first bed takes 1 s and the linear path 2 s. When the
						// path ends, the hand is hidden and the coroutine restarts, so a full pass
						// lasts about 1 + 0.4 + 1 + 2 = 4.4 s.
						_cursorHand.transform.DOLocalMove(loc0, 1f, false).SetEase(Ease.Unset).OnComplete(delegate {
							_cursorHand.transform.DOLocalPath(path, 2f, PathType.Linear)
								.OnComplete(delegate
								{
									_cursorHand.SetActive(false);
									StartCoroutine("startDraggingAmination");
								});
						});
					}
					else if (!GameManager.instance.TutorialEngine.IsQuestCompleted("Tutorial_03"))
					{
						// The hand is moved to the first cowshed, so at least one building of that
						// subtype must exist.
						RectTransformUtility.ScreenPointToLocalPointInRectangle(transform as RectTransform, Camera.main.WorldToScreenPoint(GameManager.instance.location.PlacedBuildings[GameState.Instance.GetBuildingsBySubType(BuildingConfiguration.BUILDING_SUBTYPE_COWSHED)[0]].transform.parent.TransformPoint(GameManager.instance.location.PlacedBuildings[GameState.Instance.GetBuildingsBySubType(BuildingConfiguration.BUILDING_SUBTYPE_COWSHED)[0]].transform.localPosition)), Camera.main, out Vector2 loc);

						_cursorHand.transform.DOLocalMove(loc, 1f, false).SetEase(Ease.Unset).OnComplete(delegate {
							_cursorHand.transform.Find("Image").gameObject.SetActive(false);
							// Here the hand drops the icon at the building instead of sweeping a
							// path, and the restarted pass waits its full second before showing
							// the hand again.
							_cursorHand.GetComponent<Animator>().Play("CursorHand_drop");
							StartCoroutine("startDraggingAmination");
						});
					}
					else if (!GameManager.instance.TutorialEngine.IsQuestCompleted("Tutorial_10"))
					{
						// This is the same six-bed sweep as for Tutorial_01, with the same
						// requirement of at least six plant buildings.
						List<UserBuilding> buildingsByType = GameState.Instance.GetBuildingsByType(BuildingConfiguration.BUILDING_TYPE_PLANT);
						var locations = new List<Vector3>();
						locations.Add(GameManager.instance.location.PlacedBuildings[GameState.Instance.buildingsHolder.dict[buildingsByType[4].id]].transform.parent.TransformPoint(GameManager.instance.location.PlacedBuildings[GameState.Instance.buildingsHolder.dict[buildingsByType[4].id]].transform.localPosition));
						locations.Add(GameManager.instance.location.PlacedBuildings[GameState.Instance.buildingsHolder.dict[buildingsByType[0].id]].transform.parent.TransformPoint(GameManager.instance.location.PlacedBuildings[GameState.Instance.buildingsHolder.dict[buildingsByType[0].id]].transform.localPosition));
						locations.Add(GameManager.instance.location.PlacedBuildings[GameState.Instance.buildingsHolder.dict[buildingsByType[5].id]].transform.parent.TransformPoint(GameManager.instance.location.PlacedBuildings[GameState.Instance.buildingsHolder.dict[buildingsByType[5].id]].transform.localPosition));
						locations.Add(GameManager.instance.location.PlacedBuildings[GameState.Instance.buildingsHolder.dict[buildingsByType[1].id]].transform.parent.TransformPoint(GameManager.instance.location.PlacedBuildings[GameState.Instance.buildingsHolder.dict[buildingsByType[1].id]].transform.localPosition));
						locations.Add(GameManager.instance.location.PlacedBuildings[GameState.Instance.buildingsHolder.dict[buildingsByType[2].id]].transform.parent.TransformPoint(GameManager.instance.location.PlacedBuildings[GameState.Instance.buildingsHolder.dict[buildingsByType[2].id]].transform.localPosition));
						locations.Add(GameManager.instance.location.PlacedBuildings[GameState.Instance.buildingsHolder.dict[buildingsByType[3].id]].transform.parent.TransformPoint(GameManager.instance.location.PlacedBuildings[GameState.Instance.buildingsHolder.dict[buildingsByType[3].id]].transform.localPosition));
						
						RectTransformUtility.ScreenPointToLocalPointInRectangle(transform as RectTransform, Camera.main.WorldToScreenPoint(locations[0]), Camera.main, out Vector2 loc0);
						RectTransformUtility.ScreenPointToLocalPointInRectangle(transform as RectTransform, Camera.main.WorldToScreenPoint(locations[1]), Camera.main, out Vector2 loc1);
						RectTransformUtility.ScreenPointToLocalPointInRectangle(transform as RectTransform, Camera.main.WorldToScreenPoint(locations[2]), Camera.main, out Vector2 loc2);
						RectTransformUtility.ScreenPointToLocalPointInRectangle(transform as RectTransform, Camera.main.WorldToScreenPoint(locations[3]), Camera.main, out Vector2 loc3);
						RectTransformUtility.ScreenPointToLocalPointInRectangle(transform as RectTransform, Camera.main.WorldToScreenPoint(locations[4]), Camera.main, out Vector2 loc4);
						RectTransformUtility.ScreenPointToLocalPointInRectangle(transform as RectTransform, Camera.main.WorldToScreenPoint(locations[5]), Camera.main, out Vector2 loc5);
						
						Vector3[] path = new Vector3[] { loc1, loc2, loc3, loc4, loc5 };
						
						_cursorHand.transform.DOLocalMove(loc0, 1f, false).SetEase(Ease.Unset).OnComplete(delegate {
							_cursorHand.transform.DOLocalPath(path, 2f, PathType.Linear)
								.OnComplete(delegate
								{
									_cursorHand.SetActive(false);
									StartCoroutine("startDraggingAmination");
								});
						});
					}
					else if (!GameManager.instance.TutorialEngine.IsQuestCompleted("Tutorial_13"))
					{
						// The target is the first building of subtype 400, the same value passed
						// to GetCraftsCount for the bread step.
						RectTransformUtility.ScreenPointToLocalPointInRectangle(transform as RectTransform, Camera.main.WorldToScreenPoint(GameManager.instance.location.PlacedBuildings[GameState.Instance.GetBuildingsBySubType(400)[0]].transform.parent.TransformPoint(GameManager.instance.location.PlacedBuildings[GameState.Instance.GetBuildingsBySubType(400)[0]].transform.localPosition)), Camera.main, out Vector2 loc);
						
						_cursorHand.transform.DOLocalMove(loc, 1f, false).SetEase(Ease.Unset).OnComplete(delegate {
							_cursorHand.transform.Find("Image").gameObject.SetActive(false);
							_cursorHand.GetComponent<Animator>().Play("CursorHand_drop");
							StartCoroutine("startDraggingAmination");
						});
					}

				}
			}
		}
	}
}
