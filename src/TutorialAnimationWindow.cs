/*
 * Shows one of three tutorial animation panels inside a window, chosen by an integer payload.
 * Awake finds the three child objects once, and Init, after the base window setup, turns on the
 * panel whose constant matches the payload and turns the other two off.
 */
using UnityEngine;
using UnityEngine.UI;
using SmartLocalization;
using System;

public class TutorialAnimationWindow : Window
{	
	public const int STATE_PLANT = 1;
	public const int STATE_CROP = 2;
	public const int STATE_FEED = 3;
	
	private GameObject _plant;
	private GameObject _crop;
	private GameObject _feed;
	
	void Awake()
	{
		_plant = transform.Find("TutuorAnimPlant").gameObject;
		_crop = transform.Find("TutuorAnimHarvest").gameObject;
		_feed = transform.Find("TutuorAnimFeed").gameObject;
	}
	
	public override void Init(object payload, Action callback)
	{
		base.Init(payload, callback);
		
		// A payload that is not an int, or an int other than 1, 2 or 3, leaves all three panels in
		// the state they already had.
		if (!(payload is int)) {
			return;
		}
		switch((int)payload) {
			case STATE_PLANT:
				_plant.SetActive(true);
				_crop.SetActive(false);
				_feed.SetActive(false);
				break;
			
			case STATE_CROP:
				_crop.SetActive(true);
				_plant.SetActive(false);
				_feed.SetActive(false);
				break;
			
			case STATE_FEED:
				_feed.SetActive(true);
				_plant.SetActive(false);
				_crop.SetActive(false);
				break;
		}
	}
}
