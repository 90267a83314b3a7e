/*
 * Shows a hero dialog in one of three states chosen by Init's payload. A UserHeroQuest opens
 * either the quest prompt or, once the quest has been shown, its reward; a plain int hero id opens
 * a greeting. Init records the state in _currentState, and Click acts on it by queuing the shop,
 * paying out and removing quests, or queuing the diary. Init relies on the child objects that
 * Awake caches.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Linq;
using System.Collections.Generic;
using Spine.Unity;

public class HeroWindow : Window {
	public static int STATE_QUEST = 1;
	public static int STATE_QUEST_REWARD = 2;
	public static int STATE_HERO_GREETING = 3;

	/// <summary>
	/// Set only in the greeting state; Click passes it to the Diary window.
	/// </summary>
	int _heroId = -1;

	int _currentState = -1;

	GameObject _shining;

	GameObject _quest;
	GameObject _questReward;

	GameObject _hero;

	GameObject _heroGreeting;
	GameObject _heroGreetingHeader;
	GameObject _heroGreetingText;

	GameObject _button;

	UserHeroQuest _heroQuest;

	void Awake() {
		_shining = transform.Find("Shining").gameObject;
		_quest = transform.Find("Window/Quest").gameObject;
		_questReward = transform.Find("Window/QuestReward").gameObject;
		_hero = transform.Find("Window/Hero").gameObject;
		_heroGreeting = transform.Find("Window/HelloHero").gameObject;
		_heroGreetingHeader = transform.Find("Window/HelloHero/BubbleHelloHero/TextHeader").gameObject;
		_heroGreetingText = transform.Find("Window/HelloHero/BubbleHelloHero/TextBody").gameObject;
		_button = transform.Find("Window/GreenButton").gameObject;
	}

	/// <summary>
	/// Payloads of any other type leave the view as base.Init set it up.
	/// </summary>
	public override void Init(object payload, System.Action callback) {
		base.Init(payload, callback);

		if (payload is UserHeroQuest) {
			/*
			 * пользователь решил квест
			 * нужно подготовить именно квестовое окно
			 */

			UserHeroQuest heroQuest = payload as UserHeroQuest;

			_heroQuest = heroQuest;

			Helpers.RemoveAllInactiveChildren(_hero);
			GameObject heroPrefab = Instantiate(Resources.Load("Heroes/Hero" + heroQuest.hero_id)) as GameObject;
			heroPrefab.transform.SetParent(_hero.transform, false);
			heroPrefab.SetActive(true);

			// While is_shown is false the task is shown with a Show button; otherwise the reward
			// is shown with the shining effect and a Take button.
			if (heroQuest.is_shown == DataConstants.BOOLEAN_FALSE) {
				_shining.SetActive(false);

				_quest.SetActive(true);
				_questReward.SetActive(false);

				_heroGreeting.SetActive(false);

				_quest.transform.Find("BubbleQuest/Desc/Image").GetComponent<Image>().sprite = GameManager.instance.icons[GameConfiguration.GetBuilding(heroQuest.building_id).iconName];
				// Text comes from the first buildingQuestConfiguration entry whose sub_type
				// matches the quest building's, so at least one such entry must exist or the [0]
				// index throws.
				_quest.transform.Find("BubbleQuest/Desc/Text").GetComponent<Text>().text = GameConfiguration.GetTranslation(GameConfiguration.buildingQuestConfiguration.list.Where(quest => (quest.sub_type == GameConfiguration.GetBuilding(heroQuest.building_id).sub_type)).ToList()[0].text);

				_button.transform.Find("ButtonTexts/TextShow").gameObject.SetActive(true);
				_button.transform.Find("ButtonTexts/TextTake").gameObject.SetActive(false);

				_currentState = STATE_QUEST;
			} else {
				_shining.SetActive(true);

				_quest.SetActive(false);
				_questReward.SetActive(true);

				_heroGreeting.SetActive(false);

				_questReward.transform.Find("BubbleQuest/Desc/Image").GetComponent<Image>().sprite = GameManager.instance.icons[GameConfiguration.GetBuilding(heroQuest.building_id).iconName];
				// Same lookup as in the quest stage, but this stage reads text2.
				_questReward.transform.Find("BubbleQuest/Desc/Text").GetComponent<Text>().text = GameConfiguration.GetTranslation(GameConfiguration.buildingQuestConfiguration.list.Where(quest => (quest.sub_type == GameConfiguration.GetBuilding(heroQuest.building_id).sub_type)).ToList()[0].text2);

				_button.transform.Find("ButtonTexts/TextShow").gameObject.SetActive(false);
				_button.transform.Find("ButtonTexts/TextTake").gameObject.SetActive(true);

				_currentState = STATE_QUEST_REWARD;
			}
		} else if (payload is int) {
			/*
			 * пользователь просто нажал на героя на карте
			 * нужно подготовить именно
			 * окно приветствия с героем
			 */

			_currentState = STATE_HERO_GREETING;

			_shining.SetActive(true);

			_quest.SetActive(false);
			_questReward.SetActive(false);

			_heroGreeting.SetActive(true);

			Helpers.RemoveAllInactiveChildren(_hero);
			// The int payload is the hero id, used for the prefab, both greeting texts and the
			// later Diary window.
			GameObject heroPrefab = Instantiate(Resources.Load("Heroes/Hero" + (int)payload)) as GameObject;
			heroPrefab.transform.SetParent(_hero.transform, false);
			heroPrefab.SetActive(true);

			_heroId = (int)payload;

			_button.transform.Find("ButtonTexts/TextShow").gameObject.SetActive(true);
			_button.transform.Find("ButtonTexts/TextTake").gameObject.SetActive(false);

			_heroGreetingHeader.GetComponent<Text>().text = GameConfiguration.GetTranslation(GameConfiguration.heroConfiguration.dict[(int)payload].greeting_title);
			_heroGreetingText.GetComponent<Text>().text = GameConfiguration.GetTranslation(GameConfiguration.heroConfiguration.dict[(int)payload].greeting_text);
		}
	}

	public void Click() {
		if (_currentState == STATE_QUEST) {
			/*
			 * пользователь хочет решить задание рыбака
			 */

			closeWindow();

			//открыть окно покупки
			GameManager.instance.GUI.QueueWindow("ShopWindow", ShopWindow.TabIndexFactories, () => {});
		} else if (_currentState == STATE_QUEST_REWARD) {
			/*
			 * пользователь хочет забрать награду за квест 
			 */

			List<ItemWithCount> items = new List<ItemWithCount>(){new ItemWithCount(){item_id = ItemConfiguration.ITEM_DIAMONDS, item_count = 1}};

			// The same one-diamond list is both granted and animated, so the flying icons match
			// what was added.
			GameState.Instance.AddItems(items, "Building", 0, false);
			FlyingIcon.AnimateIcons(items, _questReward.transform.Find("BubbleQuest/Reward/ImageReward"));

			int buildingId = _heroQuest.building_id;

			//Часть HeroQuest тоже удаляется - когда делаем -1 уровень или если открываем башню, к которой есть квест
			//Для этого находим квест с совпадающим building_id и удаляем его

			if (GameState.Instance.heroQuests.list.Contains(_heroQuest)) {
				// Deletion goes through StateHolder by id; the Contains check skips a quest
				// already gone.
				GameState.Instance.heroQuests.delete(_heroQuest);
			}

			// Every other quest tied to the same building is removed too; the snapshot is consumed
			// front to back and each entry is checked again before deletion.
			List<UserHeroQuest> userHeroQuests = GameState.Instance.heroQuests.list.Where(quest => (quest.building_id == buildingId)).ToList();

			while (userHeroQuests.Count > 0) {
				if (GameState.Instance.heroQuests.list.Contains (userHeroQuests[0])) {
					GameState.Instance.heroQuests.delete (userHeroQuests [0]);
				}

				userHeroQuests.RemoveAt (0);
			}

			closeWindow();
		} else if (_currentState == STATE_HERO_GREETING) {
			/*
			 * пользователь хочет или продолжить приветствие с героем 
			 */

			closeWindow();

			//открываем книгу
			GameManager.instance.GUI.QueueWindow("Diary", _heroId, ()=>{});
		}
	}

	public override void emptySpaceTap() {
		// In the reward state, an outside tap claims the reward through Click rather than only
		// closing, provided the window may be closed.
		if (CanBeClosed && _currentState == STATE_QUEST_REWARD) {
			Click();
		} else {
			base.emptySpaceTap();
		}
	}
}
