/*
 * Builds the level-up popup from a LevelConfiguration payload. Init collects everything the new
 * level brings into a dictionary keyed by icon name: extra beds, first-tier buildings unlocked at
 * this user level, animals and valuable products of higher animal-building tiers, items of this
 * level, and level rewards. Alongside it, Init fills an object list in the same order. It then
 * clones a hidden template once per entry, with a "new" label and a "+count" text, and sizes the
 * scroll view to the entry count. Finally it grants the rewards and reports the level-up. Init
 * also marks building group types as unwatched and queues hero quests for theatres. Awake has to
 * run first, because it finds the child objects and hides the template.
 */
using SmartLocalization;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class LevelUpWindow : Window {
	private GameObject _levelLabel;
	private GameObject _scrollView;
	private GameObject _scrollBar;
	private GameObject _leftArrow;
	private GameObject _rightArrow;
	private GameObject _scrollViewContent;
	private GameObject _scrollPageExample;
	private GameObject _itemExample;

	public LevelUpWindow() : base() {}

	void Awake() {
		_levelLabel = GameObject.Find("Level");
		_scrollView = transform.Find("ScrollView").gameObject;
		_scrollBar = GameObject.Find("ScrollView/ScrollbarHorizontal");
		_leftArrow = transform.Find("ButtonLeft").gameObject;
		_rightArrow = transform.Find("ButtonRight").gameObject;
		_scrollViewContent = GameObject.Find("ScrollView/Viewport/Content");
		// The template item stays inactive and is only cloned, never shown itself.
		_itemExample = GameObject.Find("ScrollView/Viewport/Content/Item");
		_itemExample.SetActive(false);
	}

	public override void Init(object payload, System.Action callback) {
		base.Init(payload, callback);

        SoundPlayer.instance.PlayLevelUp();
		
		Helpers.RemoveAllInactiveChildren(_scrollViewContent);

		LevelConfiguration levelConfiguration = (LevelConfiguration)payload;
		_levelLabel.GetComponent<Text>().text = levelConfiguration.id.ToString();

		// Each value holds whether to show the "new" label (Key) and the amount to show as "+N"
		// (Value); 0 hides the text.
		Dictionary<string, KeyValuePair<bool, int>> itemsIcons = new Dictionary<string, KeyValuePair<bool, int>>();
		List<object> itemsObjects = new List<object>();

		List<ItemConfiguration> items = Helpers.GetAllItemsWithFieldValueFromList<ItemConfiguration>(GameConfiguration.items.list, "level", levelConfiguration.id);
		List<BuildingConfiguration> buildings = GameConfiguration.buildings.list.Where(building => building.user_level == levelConfiguration.id && 
			building.level == 1).ToList();
		List<LevelRewardConfiguration> levelRewards = Helpers.GetAllItemsWithFieldValueFromList<LevelRewardConfiguration>(GameConfiguration.levelRewardConfiguration.list, "level_id", levelConfiguration.id);
        // Looks up the previous level by id - 1 to compare bed limits, so that level must exist in
        // the dictionary.
        LevelConfiguration oldLevel = GameConfiguration.levels.dict[levelConfiguration.id - 1];

        if (levelConfiguration.max_beds > oldLevel.max_beds)
        {
            BuildingConfiguration building = GameConfiguration.buildings.list.Where(buildingConfiguration => buildingConfiguration.type == (int)Helpers.BuildingType.BUILDING_HOME).ToList()[0];
            // The home building's entry shows the bed increase; for example, max_beds rising from
            // 4 to 6 displays "+2".
            itemsIcons[building.iconName] = new KeyValuePair<bool, int>(true, levelConfiguration.max_beds - oldLevel.max_beds);
            itemsObjects.Add(building);
            if (!GameState.Instance.UnwatchedBuildingGroupTypes.Contains(building.group_type)) {
				GameState.Instance.UnwatchedBuildingGroupTypes.Add(building.group_type);
            }
        }

		foreach (BuildingConfiguration building in buildings) {
			// From level 3 on, each newly unlocked theatre queues a hero quest. The hero id is
			// made 1-based by subtracting ITEM_MIN_HERO_ID and adding 1, so the lowest hero item
			// id becomes 1.
			if (building.type == (int)Helpers.BuildingType.BUILDING_THEATER && levelConfiguration.id >= 3) {
				GameState.Instance.heroQuests.add(
					new UserHeroQuest {
						hero_id = OrdersGenerator.GetRandomHeroItemId() - ItemConfiguration.ITEM_MIN_HERO_ID + 1, 
						building_id = building.id,
						is_shown = 0
					});
			}
			// Hotel, animal-building and slot-task group types are never added to the unwatched
			// set here.
			if (!GameState.Instance.UnwatchedBuildingGroupTypes.Contains(building.group_type) && 
				building.group_type != (int)Helpers.BuildingType.BUILDING_HOTEL && building.group_type != (int)Helpers.BuildingType.BUILDING_FOR_ANIMALS && 
				building.group_type != (int)Helpers.BuildingType.BUILDING_SLOT_TASK) {
				GameState.Instance.UnwatchedBuildingGroupTypes.Add (building.group_type);
			}

			// Every new key is added together with exactly one object, which keeps itemsObjects in
			// step with the order keys were added.
			if (!itemsIcons.ContainsKey(building.image + "_i")) {
				itemsIcons[building.image + "_i"] = new KeyValuePair<bool, int>(true, 0);
				itemsObjects.Add(building);

				if (building.type == (int)Helpers.BuildingType.BUILDING_ANIMAL && 
					AnimalConfiguration.buildingAnimal.ContainsKey(building.sub_type)) {
					int minBuilding = GameConfiguration.buildings.list.Where(
						buildingConfiguration => buildingConfiguration.sub_type == building.sub_type).Min(
						buildingConfiguration => buildingConfiguration.user_level);
					// The animal and its products are listed only for a higher tier of an animal
					// building. That is, this building's user_level must be above the lowest
					// user_level among buildings of the same sub_type. The first tier shows just
					// the building.
					if (building.user_level > minBuilding) {
						AnimalConfiguration animal = GameConfiguration.GetAnimal(AnimalConfiguration.buildingAnimal[building.sub_type]);
						if (!itemsIcons.ContainsKey(animal.image + "_i")) {
							itemsIcons[animal.image + "_i"] = new KeyValuePair<bool, int>(true, 0);
							itemsObjects.Add(animal);
						}

						List<AnimalRecipeResultConfiguration> results = GameConfiguration.GetAnimalResult(AnimalConfiguration.buildingAnimal[building.sub_type]);
						foreach (AnimalRecipeResultConfiguration result in results) {
							// Results with item ids below MINIMUM_VALUABLE_ITEM are not listed.
							if (result.item_id >= ItemConfiguration.MINIMUM_VALUABLE_ITEM && 
								!itemsIcons.ContainsKey(GameConfiguration.GetItem(result.item_id).iconName)) {
								itemsIcons[GameConfiguration.GetItem(result.item_id).iconName] = new KeyValuePair<bool, int>(true, 0);
								itemsObjects.Add(GameConfiguration.GetItem(result.item_id));
							}
						}
					}
				}
			}
		}

		foreach (ItemConfiguration item in items) {
			if (!itemsIcons.ContainsKey(item.iconName)) {
				itemsIcons[item.iconName] = new KeyValuePair<bool, int>(true, 0);
				itemsObjects.Add(item);
			} else {
				// An item already listed keeps its count but is marked new.
				itemsIcons[item.iconName] = new KeyValuePair<bool, int>(true, itemsIcons[item.iconName].Value);
			}
		}

		foreach (LevelRewardConfiguration levelReward in levelRewards) {
			ItemConfiguration itemConfiguration = GameConfiguration.GetItem(levelReward.item_id);

			if (!itemsIcons.ContainsKey(itemConfiguration.iconName)) {
				// Rewards not otherwise unlocked show no "new" label, only their count. A reward
				// of an already-listed item keeps its label flag and adds to the count; for
				// example, (true, 0) plus 3 becomes (true, 3).
				itemsIcons[itemConfiguration.iconName] = new KeyValuePair<bool, int>(false, levelReward.item_count);
				itemsObjects.Add(itemConfiguration);
			} else {
				itemsIcons[itemConfiguration.iconName] = new KeyValuePair<bool, int>(itemsIcons[itemConfiguration.iconName].Key, 
					itemsIcons[itemConfiguration.iconName].Value + levelReward.item_count);
			}
		}

		int index = 0;
		// The n-th entry read from the dictionary is paired with itemsObjects[n] for its hint.
		foreach (var pair in itemsIcons) {
			GameObject item = Instantiate(_itemExample, _scrollViewContent.transform);
			item.SetActive(true);
			if (GameManager.instance.icons.ContainsKey(pair.Key)) {
				item.GetComponent<Image>().sprite = GameManager.instance.icons[pair.Key];
			}
			item.GetComponent<ItemWithHint>().Init(itemsObjects[index], item.GetComponent<RectTransform>());

			if (pair.Value.Key) {
				item.transform.Find("LableNew").gameObject.SetActive(true);
			} else {
				item.transform.Find("LableNew").gameObject.SetActive(false);
			}
			if (pair.Value.Value > 0) {
				item.transform.Find("Text").GetComponent<Text>().text = "+" + pair.Value.Value;
			} else {
				item.transform.Find("Text").gameObject.SetActive(false);
			}
			index++;
		}

		// More than five icons switch on scrolling, with a fixed width of 600 and arrows.
		// Otherwise the view is 130 per icon wide; for example, 4 icons give 520.
		if (index > 5) {
			_scrollView.GetComponent<ScrollRect>().enabled = true;
			_scrollView.transform.GetComponent<RectTransform>().sizeDelta = new Vector2(600, _scrollView.transform.GetComponent<RectTransform>().sizeDelta.y);
			_scrollBar.SetActive(true);
			_leftArrow.SetActive(true);
			_rightArrow.SetActive(true);
		} else {
			_scrollView.GetComponent<ScrollRect>().enabled = false;
			_scrollView.transform.GetComponent<RectTransform>().sizeDelta = new Vector2(130 * itemsIcons.Count, _scrollView.transform.GetComponent<RectTransform>().sizeDelta.y);
			_scrollBar.SetActive(false);
			_leftArrow.SetActive(false);
			_rightArrow.SetActive(false);
		}
		_scrollView.GetComponent<ScrollRect>().horizontalNormalizedPosition = 0f;


		// Rewards are granted only after the display has been built.
		GameState.Instance.AddItems<LevelRewardConfiguration>(levelRewards, "Unknown", 0, false);

		AnalyticsProcessor.TrackLevelUp();

	}

	void Update() {
		// While the window is opening, the list is kept at its left end.
		if (this.IsOpening) {
			_scrollView.GetComponent<ScrollRect>().horizontalNormalizedPosition = 0f;
		}
	}

	public void ScrollToRight() {
		// A negative x velocity moves the content left, so the ScrollRect's inertia shows items
		// further right.
		_scrollView.GetComponent<ScrollRect>().horizontalNormalizedPosition = _scrollView.GetComponent<ScrollRect>().horizontalNormalizedPosition + 0.001f;
		_scrollView.GetComponent<ScrollRect>().velocity = new Vector2(-2000, 0);
	}

	public void ScrollToLeft() {
		_scrollView.GetComponent<ScrollRect>().horizontalNormalizedPosition = _scrollView.GetComponent<ScrollRect>().horizontalNormalizedPosition - 0.001f;
		// A positive x velocity moves the content right, bringing earlier items into view.
		_scrollView.GetComponent<ScrollRect>().velocity = new Vector2(2000, 0);
	}
}
