/*
 * Shows a diary window with one tab per hero in a fixed display order, each tab showing the hero's
 * model, level progress, unclaimed presents and already opened letters. Init maps an optional hero
 * id payload to a tab position, enables tabs only for heroes the player has, refreshes
 * pending-reward badges and selects a tab, which redraws the page through DrawHeroInfo. GetPresent
 * claims the selected hero's first untaken reward, marks it taken and starts the FlyToStorage
 * coroutine. OnFlyComplete then clears the _isAnimating flag, which blocks further claims until
 * the flight ends, and destroys the flying present.
 */
using DG.Tweening;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class DiaryWindow : Window {
	/// <summary>
	/// Tab position i shows hero HERO_ORDER[i], so tab 2 shows hero 9. A hero id becomes an item id
	/// as id - 1 + ITEM_MIN_HERO_ID.
	/// </summary>
	public static List<int> HERO_ORDER = new List<int> {
		1,
		2,
		9,
		4,
		7,
		5,
		8,
		3,
		6
	};

	private GameObject _topBorder;

	private GameObject _bottomBorder;

	private GameObject _scrollView;

	private GameObject _heroName;

	private GameObject _letterExample;

	private GameObject _letterContainer;

	private GameObject _textHint;

	private GameObject _heroContainer;

	private GameObject _heroProgress;

	private GameObject _heroLevel;

	private GameObject _heroPresent;

	private List<GameObject> _inactiveTabs = new List<GameObject>();

	private List<GameObject> _activeTabs = new List<GameObject>();

	private List<GameObject> _indicators = new List<GameObject>();

	private int _currentlySelectedTab;

	public List<Sprite> LetterPagesSprites = new List<Sprite>();

	private bool _isAnimating;

	private GameObject _flyingPresent;

	private void Awake() {
		// Collects nine tabs, indicators and active tabs, stored at index i - 1 so each list lines
		// up with the HERO_ORDER positions.
		for (int i = 1; i < 10; i++) {
			this._inactiveTabs.Add(base.transform.Find("Tabs/Tab" + i).gameObject);
			this._activeTabs.Add(base.transform.Find("TabsActive/Tab" + i).gameObject);
			this._indicators.Add(base.transform.Find("Indicators/Indicator" + i).gameObject);
		}
		this._topBorder = base.transform.Find("BorderTop").gameObject;
		this._bottomBorder = base.transform.Find("BorderBottom").gameObject;
		this._scrollView = base.transform.Find("ScrollView").gameObject;
		this._heroName = base.transform.Find("TextHeroName").gameObject;
		this._letterExample = base.transform.Find("ScrollView/Viewport/Content/Paper1").gameObject;
		// Paper1 is kept hidden as the template that each letter page is cloned from.
		this._letterExample.SetActive(false);
		this._letterContainer = base.transform.Find("ScrollView/Viewport/Content").gameObject;
		this._textHint = base.transform.Find("ScrollView/Viewport/Content/TextHint").gameObject;
		this._heroContainer = base.transform.Find("Photo/Image/Heroes").gameObject;
		this._heroProgress = base.transform.Find("Photo/ProgressBar").gameObject;
		this._heroLevel = base.transform.Find("Photo/ImageHeroLvl/TextLvl").gameObject;
		this._heroPresent = base.transform.Find("Photo/Present").gameObject;
	}

	private void Update() {
		// While the window is opening, the letters are pinned to the top on every frame.
		if (this.IsOpening) {
			this._scrollView.GetComponent<ScrollRect>().verticalNormalizedPosition = 1f;
		}
	}

	public override void Init(object payload, Action callback) {
		base.Init(payload, callback);
		if (payload is int) {
			// Without an int payload the previously selected tab is kept, which starts at 0.
			this._currentlySelectedTab = DiaryWindow.HERO_ORDER.IndexOf((int)payload);
		}
		for (int i = 0; i < DiaryWindow.HERO_ORDER.Count; i++) {
			if (GameState.Instance.heroExists(DiaryWindow.HERO_ORDER[i] - 1 + ItemConfiguration.ITEM_MIN_HERO_ID)) {
				this._inactiveTabs[i].SetActive(true);
				this._activeTabs[i].SetActive(true);
				this._indicators[i].SetActive(true);
			}
			else {
				this._inactiveTabs[i].SetActive(false);
				this._activeTabs[i].SetActive(false);
				this._indicators[i].SetActive(false);
			}
		}
		this.RedrawIndicators();
		this.SelectTab(this._currentlySelectedTab);
	}

	private void RedrawIndicators() {
		for (int i = 0; i < DiaryWindow.HERO_ORDER.Count; i++) {
			if (GameState.Instance.heroExists(DiaryWindow.HERO_ORDER[i] - 1 + ItemConfiguration.ITEM_MIN_HERO_ID)) {
				// Rewards are matched on the raw hero id, not the item id. Count runs at once, so
				// the lambda reads the current i. A hero with pending rewards gets a red badge
				// showing the number; otherwise the badge is disabled.
				int pendingRewards = GameState.Instance.heroRewards.list.Count((UserHeroRewards heroReward) => heroReward.hero_id == DiaryWindow.HERO_ORDER[i] && heroReward.is_taken == 0);
				this._indicators[i].SetActive(true);
				this._indicators[i].GetComponent<ButtonIndicator>().setState((pendingRewards <= 0) ? ButtonIndicator.STATE_DISABLED : ButtonIndicator.STATE_RED, ButtonIndicator.CONTENT_STATE_NUMBER, pendingRewards);
			}
		}
	}

	public void SelectTab(int tabIndex) {
		this._currentlySelectedTab = tabIndex;
		for (int i = 0; i < this._activeTabs.Count; i++) {
			// Every active tab stays enabled; only the selected one is made visible by setting its
			// alpha to 1.
			this._activeTabs[i].GetComponent<CanvasGroup>().alpha = ((i != this._currentlySelectedTab) ? 0f : 1f);
		}
		this.DrawHeroInfo(DiaryWindow.HERO_ORDER[tabIndex]);
	}

	public void DrawHeroInfo(int heroId) {
		this._heroName.GetComponent<Text>().text = GameConfiguration.GetTranslation(GameConfiguration.heroConfiguration.dict[heroId].name);
		// The hint is inactive only during the clearing call, so that call sees it in the same
		// state as the hidden template.
		this._textHint.SetActive(false);
		Helpers.RemoveAllInactiveChildren(this._letterContainer);
		this._textHint.SetActive(true);
		Helpers.RemoveAllInactiveChildren(this._heroContainer);
		GameObject hero = UnityEngine.Object.Instantiate(Resources.Load("Heroes/Hero" + heroId) as GameObject);
		hero.transform.SetParent(this._heroContainer.transform, false);
		hero.SetActive(true);
		int itemCount = GameState.Instance.getItemCount(heroId - 1 + ItemConfiguration.ITEM_MIN_HERO_ID, false);
		// Each 100 items make one level. For example, 257 items give level 2 with 57 on the
		// progress bar, and the label reads 3.
		int level = Mathf.FloorToInt(itemCount / 100f);
		int value = itemCount - level * 100;
		this._heroProgress.SetActive(true);
		this._heroProgress.GetComponent<ProgressBar.ProgressBarBehaviour>().SetCurrentValue(value);
		Text levelText = this._heroLevel.GetComponent<Text>();
		int displayLevel = level + 1;
		levelText.text = displayLevel.ToString();
		// Untaken rewards of any type are counted and shown on the present as "×N".
		int pendingRewards = GameState.Instance.heroRewards.list.Count((UserHeroRewards heroReward) => heroReward.hero_id == heroId && heroReward.is_taken == 0);
		if (pendingRewards > 0) {
			this._heroPresent.SetActive(true);
			this._heroPresent.transform.Find("Button/Text").GetComponent<Text>().text = "×" + pendingRewards;
		}
		else {
			this._heroPresent.SetActive(false);
		}
		// Only taken letter rewards count. Letters are then drawn for hero levels 1 to
		// letterCount, using the first configured string of each level; a level with no string is
		// skipped.
		int letterCount = GameState.Instance.heroRewards.list.Count((UserHeroRewards heroReward) => heroReward.hero_id == heroId && heroReward.is_taken == 1 && heroReward.hero_reward_type == UserHeroRewards.REWARD_TYPE_LETTER);
		int lastRotation = 0;
		int lastSprite = 0;
		if (letterCount > 0) {
			for (int i = 0; i < letterCount; i++) {
				List<HeroRewardStringConfiguration> letters = (from heroLetter in GameConfiguration.heroRewardStringConfiguration.list
				where heroLetter.hero_id == heroId && heroLetter.hero_level == i + 1
				select heroLetter).ToList();
				if (letters.Count > 0) {
					GameObject letter = UnityEngine.Object.Instantiate(this._letterExample);
					letter.transform.SetParent(this._letterContainer.transform, false);
					letter.SetActive(true);
					// Integer Random.Range excludes its upper bound, so the tilt is -2 to 2
					// degrees and the sprite index ranges over the list. Each roll is repeated
					// until it differs from the previous page's. Both start at 0, so the first
					// page is never untilted and never uses sprite 0.
					int rotation = UnityEngine.Random.Range(-2, 3);
					int spriteIndex = UnityEngine.Random.Range(0, this.LetterPagesSprites.Count);
					for (; rotation == lastRotation; rotation = UnityEngine.Random.Range(-2, 3)) {
					}
					while (spriteIndex == lastSprite) {
						spriteIndex = UnityEngine.Random.Range(0, this.LetterPagesSprites.Count);
					}
					letter.transform.rotation = Quaternion.Euler(0f, 0f, rotation);
					letter.GetComponent<Image>().sprite = this.LetterPagesSprites[spriteIndex];
					lastRotation = rotation;
					lastSprite = spriteIndex;
					letter.transform.Find("Text").GetComponent<Text>().text = GameConfiguration.GetTranslation(letters[0].text);
				}
			}
		}
		// Moves the hint after the newly added pages so it sits below them.
		this._textHint.transform.SetAsLastSibling();
		this._scrollView.GetComponent<ScrollRect>().verticalNormalizedPosition = 1f;
		// Rebuilds the layout now so the content size is current before scrolling is decided.
		LayoutRebuilder.ForceRebuildLayoutImmediate(this._letterContainer.transform as RectTransform);
		// Scrolling and the border strips are enabled only with more than three letters.
		this._scrollView.GetComponent<ScrollRect>().enabled = (letterCount > 3);
		this._topBorder.SetActive(letterCount > 3);
		this._bottomBorder.SetActive(letterCount > 3);
	}

	public void GetPresent() {
		if (this._isAnimating) {
			return;
		}
		List<UserHeroRewards> list = (from heroReward in GameState.Instance.heroRewards.list
		where heroReward.hero_id == DiaryWindow.HERO_ORDER[this._currentlySelectedTab] && heroReward.is_taken == 0
		select heroReward).ToList();
		if (list.Count > 0) {
			// The shown present becomes the flying object. A clone takes its place, showing the
			// remaining count, or hidden when this was the last reward.
			this._flyingPresent = this._heroPresent;
			this._heroPresent = UnityEngine.Object.Instantiate(this._heroPresent);
			this._heroPresent.transform.SetParent(this._flyingPresent.transform.parent, false);
			if (list.Count > 1) {
				this._heroPresent.transform.Find("Button/Text").GetComponent<Text>().text = "×" + (list.Count - 1);
			}
			else {
				this._heroPresent.SetActive(false);
			}
			// Moving it to the end of the sibling list draws it above its siblings during the
			// flight.
			this._flyingPresent.transform.SetAsLastSibling();
			// Type 2 rewards are items: only the first is added, and its icon is shown in
			// the gift. Other types are letters, marked by hiding the text.
			if (list[0].hero_reward_type == UserHeroRewards.REWARD_TYPE_ITEM) {
				GameState.Instance.AddItems<UserHeroRewards>(list.GetRange(0, 1), "Unknown", 0, false);
				this._flyingPresent.transform.Find("Content").GetComponent<Image>().sprite = GameManager.instance.icons[GameConfiguration.GetItem(list[0].item_id).iconName];
			}
			else {
				this._flyingPresent.transform.Find("Content/Text").gameObject.SetActive(false);
			}
			// The reward is marked taken before the badges are redrawn, so they already show the
			// reduced count.
			GameState.Instance.heroRewards.dict[list[0].id].is_taken = 1;
			this.RedrawIndicators();
			this._isAnimating = true;
			this._flyingPresent.GetComponent<Animator>().Play("DiaryPresentOpen");
			// Starts the coroutine by name; _isAnimating stays set until OnFlyComplete.
			base.StartCoroutine("FlyToStorage");
		}
	}

	public IEnumerator FlyToStorage() {
		// First the present moves to the GUI root's origin, converted into its parent's space,
		// over 0.3 seconds. The two-second wait leaves time for the opening animation.
		Vector2 centerPoint = Helpers.ConvertLocalGUIPointInObjectToOtherObject(GameManager.instance.GUI.transform, Vector3.zero, this._flyingPresent.transform.parent.gameObject);
		this._flyingPresent.transform.DOLocalMove(centerPoint, 0.3f, false).SetEase(Ease.InCubic);
		yield return new WaitForSeconds(2f);
		Vector2 target;
		// Hidden text marks a letter, which flies to the scroll view's parent; an item flies to
		// the ServiceButtons position.
		if (!this._flyingPresent.transform.Find("Content/Text").gameObject.activeSelf) {
			target = Helpers.ConvertLocalGUIPointInObjectToOtherObject(this._scrollView.transform.parent, Vector3.zero, this._flyingPresent.transform.parent.gameObject);
		}
		else {
			Transform serviceButtons = GameManager.instance.GUI.transform.Find("ServiceButtons");
			target = Helpers.ConvertLocalGUIPointInObjectToOtherObject(serviceButtons.parent, serviceButtons.localPosition, this._flyingPresent.transform.parent.gameObject);
		}
		// The first path point lies 50 units right and 100 units up from the present, so the
		// Catmull-Rom path arcs before it reaches the target.
		Vector3[] path = new Vector3[] {
			new Vector3(this._flyingPresent.transform.localPosition.x + 50f, this._flyingPresent.transform.localPosition.y + 100f, 0f),
			new Vector3(target.x, target.y, 0f)
		};
		this._flyingPresent.transform.DOLocalPath(path, 1.2f, PathType.CatmullRom, PathMode.Sidescroller2D, 100, null).SetEase(Ease.InCubic).OnComplete(this.OnFlyComplete);
	}

	public void OnFlyComplete() {
		this._isAnimating = false;
		// After a letter is claimed the page is redrawn so the new letter appears.
		if (!this._flyingPresent.transform.Find("Content/Text").gameObject.activeSelf) {
			this.DrawHeroInfo(DiaryWindow.HERO_ORDER[this._currentlySelectedTab]);
		}
		GameManager.instance.GUI.UpdateDiaryIndicator();
		UnityEngine.Object.Destroy(this._flyingPresent);
	}
}
