/*
 * A tutorial step for level 12 and above, after Tutorial_23, that moves the map to the first mine
 * and shows a three-line dialogue. It returns false while any window is open or the dialogue is
 * still open. Once the dialogue closes, it removes the arrow, hides all panels and the tutorial
 * popup, and returns true.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using SmartLocalization;

public class Tutorial_30 : TutorialBase
{
	public Tutorial_30 ()
	{
		Name = "Tutorial_30";
	}

	public override bool Start()
	{
		if(!HasCompletedTutorial("Tutorial_23"))
			return false;
		
		if(GetCurrentLevelOnGui() < 12)
			return false;
		
		GameManager.instance.TutorialEngine.HasWorkingTutorials = true;

		DisableManualMapScrool();
		DisableManualZoom();
		
		// No window is excepted here, so any open window stops the step before the camera moves.
		if(GameManager.instance.GUI.AnyWindowIsVisible())
			return false;

		// Indexing [0] requires at least one mine in the game state.
		Building mineBuilding = GameManager.instance.location.PlacedBuildings[GameState.Instance.GetBuildingsByType(BuildingConfiguration.BUILDING_TYPE_MINE)[0]];
		
		GameManager.instance.background.MoveToPosition(mineBuilding.transform.parent.TransformPoint(mineBuilding.transform.localPosition));
		
		int stepId = 1;
		// These two ids go straight to ShowDialog, which decides what they mean.
		int leftHeroId = 1;
		int heroId = -1;
		
		List<KeyValuePair<int, string>> dialogs1 = new List<KeyValuePair<int, string>>();
		dialogs1.Add(new KeyValuePair<int, string>(1, LanguageManager.Instance.GetTextValue("tutorial40_dialogue1_1")));
		dialogs1.Add(new KeyValuePair<int, string>(1, LanguageManager.Instance.GetTextValue("tutorial40_dialogue1_2")));
		dialogs1.Add(new KeyValuePair<int, string>(1, LanguageManager.Instance.GetTextValue("tutorial40_dialogue1_3")));
		
		ShowDialog(stepId, leftHeroId, heroId, dialogs1);
		
		if(!DialogIsClosed())
			return false;
		
		RemoveArrow();
		
		GameManager.instance.GUI.HideAllPanels();
		GameManager.instance.GUI.HideTutorialPopup();
		
		return true;
	}
}
