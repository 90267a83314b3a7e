using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

// The opened flying chest (FlyingChest.OnClick passes its UserChest): it shows the chest's reward, and
// its button takes the reward into the store and marks the chest taken, so it no longer flies.
public class BubbleChestWindow : Window
{
	UserChest _chest;

	void Awake()
	{
		transform.Find("GreenButton").GetComponent<Button>().onClick.AddListener(TakeReward);
	}

	public override void Init(object payload, Action callback)
	{
		base.Init(payload, callback);
		_chest = (UserChest)payload;
		transform.Find("Reward/Image").GetComponent<Image>().sprite = GameManager.instance.icons[GameConfiguration.GetItem(_chest.item_id).iconName];
		transform.Find("Reward/Text").GetComponent<Text>().text = _chest.item_count.ToString();
	}

	public void TakeReward()
	{
		GameState.Instance.AddItems(new List<UserChest> { _chest }, "Chest");
		FlyingIcon.AnimateIcons(new List<UserChest> { _chest }, transform.Find("Reward/Image"));
		_chest.is_taken = true;
		_chest.time_opened = Helpers.GetCurrentTime();
		GameState.Instance.LastOpenedChestDay = Helpers.LocalTimeToUnixTime(DateTime.Today);
		closeWindow();
	}
}
