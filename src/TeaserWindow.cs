/*
 * Shows a teaser for one of seven locked features, chosen by the integer payload passed to Init.
 * Awake caches each feature's panel and its text child by hierarchy path, so Init must run after
 * Awake. Init first hands the payload and callback to the base Window. It then activates the
 * chosen panel, deactivates the other six, and writes the level at which the feature opens into
 * that panel's text through a localized format string.
 */
using UnityEngine;
using DG.Tweening;
using UnityEngine.UI;
using SmartLocalization;

public class TeaserWindow : Window
{
	#region Constants

	/// <summary>
	/// Payload values for Init; each selects one panel, and a value outside 1 to 7 matches no
	/// branch, leaving every panel as it was.
	/// </summary>
	public const int TEASER_TYPHOON = 1;
	public const int TEASER_MINE = 2;
	public const int TEASER_AIRPORT = 3;
	public const int TEASER_GOOD_STALL = 4;
	public const int TEASER_EVENTS = 5;
	public const int TEASER_DOCK = 6;
	public const int TEASER_CHEST = 7;
	#endregion

	#region MonoBehavours

	private void Awake()
	{
		// transform.Find returns null for a missing path, so renaming a child in the prefab makes
		// the .gameObject access throw here.
		_typhoon = transform.Find("Typhoon").gameObject;
		_typhoonTimer = transform.Find("Typhoon/AdTextDesc").gameObject;
		_mine = transform.Find("Mine").gameObject;
		_mineRestriction = transform.Find("Mine/RestrictionText").gameObject;
		_airport = transform.Find("Airport").gameObject;
		_airportRestriction = transform.Find("Airport/RestrictionText").gameObject;
		// The good-stall panel lives under the child named Scouts.
		_goodStall = transform.Find("Scouts").gameObject;
		_goodStallRestriction = transform.Find("Scouts/RestrictionText").gameObject;
		_events = transform.Find("Events").gameObject;
		_eventsRestriction = transform.Find("Events/RestrictionText").gameObject;
		_dock = transform.Find("DockStation").gameObject;
		_dockRestriction = transform.Find("DockStation/RestrictionText").gameObject;
		_chest = transform.Find("Chest").gameObject;
		_chestRestriction = transform.Find("Chest/RestrictionText").gameObject;
	}

	#endregion

	#region Public methods

	public override void Init (object payload, System.Action callback)
	{
		base.Init(payload, callback);
		// Stored but never read.
		_currentState = (int)payload;

		// The payload is unboxed as int, so a payload that is not a boxed int throws
		// InvalidCastException here before any panel changes.
		if ((int)payload == TEASER_TYPHOON)
		{
			_typhoon.SetActive(true);
			// The typhoon teaser uses its own localized format, filled with
			// SuperHeroIndicator.TYPHOON_LEVEL; the other six share the shop_available_at format.
			_typhoonTimer.GetComponent<Text>().text = string.Format(LanguageManager.Instance.GetTextValue("teaser_window_hero_1"),
			                                                        SuperHeroIndicator.TYPHOON_LEVEL);
			// Every branch sets all seven panels, so reopening the window with a different payload
			// never leaves an earlier panel visible.
			_mine.SetActive(false);
			_airport.SetActive(false);
			_goodStall.SetActive(false);
			_events.SetActive(false);
			_dock.SetActive(false);
			_chest.SetActive(false);
		}
		else if ((int)payload == TEASER_MINE)
		{
			_mine.SetActive(true);
			_mineRestriction.GetComponent<Text>().text = string.Format(LanguageManager.Instance.GetTextValue("shop_available_at"), MineBuilding.MINE_LEVEL);
			_typhoon.SetActive(false);
			_airport.SetActive(false);
			_goodStall.SetActive(false);
			_events.SetActive(false);
			_dock.SetActive(false);
			_chest.SetActive(false);
		}
		else if ((int)payload == TEASER_AIRPORT)
		{
			_airport.SetActive(true);
			_airportRestriction.GetComponent<Text>().text = string.Format(LanguageManager.Instance.GetTextValue("shop_available_at"), AirportBuilding.AIRPORT_LEVEL);
			_typhoon.SetActive(false);
			_mine.SetActive(false);
			_goodStall.SetActive(false);
			_events.SetActive(false);
			_dock.SetActive(false);
			_chest.SetActive(false);
		}
		else if ((int)payload == TEASER_GOOD_STALL)
		{
			_goodStall.SetActive(true);
			_goodStallRestriction.GetComponent<Text>().text = string.Format(LanguageManager.Instance.GetTextValue("shop_available_at"), GoodStallBuilding.GOOD_STALL_LEVEL);
			_typhoon.SetActive(false);
			_mine.SetActive(false);
			_airport.SetActive(false);
			_events.SetActive(false);
			_dock.SetActive(false);
			_chest.SetActive(false);
		}
		else if ((int)payload == TEASER_EVENTS)
		{
			_events.SetActive(true);
			// Unlike the other branches, the level shown here is the literal 30 rather than a
			// constant from a building class.
			_eventsRestriction.GetComponent<Text>().text = string.Format(LanguageManager.Instance.GetTextValue("shop_available_at"), 30);
			_typhoon.SetActive(false);
			_mine.SetActive(false);
			_airport.SetActive(false);
			_goodStall.SetActive(false);
			_dock.SetActive(false);
			_chest.SetActive(false);
		}
		else if ((int)payload == TEASER_DOCK)
		{
			_dock.SetActive(true);
			_dockRestriction.GetComponent<Text>().text = string.Format(LanguageManager.Instance.GetTextValue("shop_available_at"), DockBuilding.BOATS_LEVEL);
			_typhoon.SetActive(false);
			_mine.SetActive(false);
			_airport.SetActive(false);
			_goodStall.SetActive(false);
			_events.SetActive(false);
			_chest.SetActive(false);
		}
		else if ((int)payload == TEASER_CHEST)
		{
			_chest.SetActive(true);
			_chestRestriction.GetComponent<Text>().text = string.Format(LanguageManager.Instance.GetTextValue("shop_available_at"), FlyingChest.CHEST_LEVEL);
			_typhoon.SetActive(false);
			_mine.SetActive(false);
			_airport.SetActive(false);
			_goodStall.SetActive(false);
			_events.SetActive(false);
			_dock.SetActive(false);
		}
	}

	#endregion

	#region Fields

	private GameObject _typhoon;
	private GameObject _typhoonTimer;
	private GameObject _mine;
	private GameObject _mineRestriction;
	private GameObject _airport;
	private GameObject _airportRestriction;
	private GameObject _goodStall;
	private GameObject _goodStallRestriction;
	private GameObject _events;
	private GameObject _eventsRestriction;
	private GameObject _dock;
	private GameObject _dockRestriction;
	private GameObject _chest;
	private GameObject _chestRestriction;

	private int _currentState = -1;

	#endregion
}
