/*
 * Shows a dungeon teaser whose restriction text fills the elevator level into the localized
 * "teaser_dungeon_restriction_text" format, after base.Init, on each Init.
 */
using SmartLocalization;
using UnityEngine;
using UnityEngine.UI;

public class TeaserDungeonWindow : Window
{
	private GameObject _restrictionText;
	
	private void Awake()
	{
		_restrictionText = transform.Find("RestrictionText").gameObject;
	}

	public override void Init(object payload, System.Action callback)
	{
		base.Init(payload, callback);
		
		_restrictionText.GetComponent<Text>().text = string.Format(LanguageManager.Instance.GetTextValue("teaser_dungeon_restriction_text"), ElevatorBuilding.ELEVATOR_LEVEL);
	}
}
