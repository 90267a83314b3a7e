using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

// Heroes talking: one phrase at a time, each spoken from a side (1 left, 2 right) by a hero (-1 none).
// A tap shows the next phrase; after the last one the panel closes, the callback runs and the held
// window queue and the tutorial go on.
public class DialogPanel : MonoBehaviour
{
	List<KeyValuePair<KeyValuePair<int, int>, string>> _phrases;
	Action _callback;
	int _current;

	void Awake()
	{
		GetComponent<Button>().onClick.AddListener(Next);
	}

	// Two heroes for the whole talk; each phrase says which side speaks.
	public void Init(int leftHeroId, int rightHeroId, List<KeyValuePair<int, string>> phrases, Action callback)
	{
		Init(phrases.Select(phrase => new KeyValuePair<KeyValuePair<int, int>, string>(
			new KeyValuePair<int, int>(phrase.Key, phrase.Key == 1 ? leftHeroId : rightHeroId), phrase.Value)).ToList(), callback);
	}

	// Each phrase gives its side and its hero.
	public void Init(List<KeyValuePair<KeyValuePair<int, int>, string>> phrases, Action callback)
	{
		_phrases = phrases;
		_callback = callback;
		_current = -1;
		Next();
	}

	public void Next()
	{
		_current++;
		if (_current >= _phrases.Count) {
			gameObject.SetActive(false);
			_callback();
			GameManager.instance.GUI.OnHideTutorialPanel();
			GameManager.instance.TutorialEngine.Process();
			return;
		}
		KeyValuePair<int, int> speaker = _phrases[_current].Key;
		ShowHero("Left", speaker.Key == 1 ? speaker.Value : -1);
		ShowHero("Right", speaker.Key == 1 ? -1 : speaker.Value);
		transform.Find("Text").GetComponent<Text>().text = _phrases[_current].Value;
	}

	// A side holds a portrait per hero, named Hero<id>; only the speaker's is shown.
	void ShowHero(string side, int heroId)
	{
		Transform sideObject = transform.Find(side);
		sideObject.gameObject.SetActive(heroId >= 0);
		foreach (Transform hero in sideObject)
			hero.gameObject.SetActive(hero.name == "Hero" + heroId);
	}
}
