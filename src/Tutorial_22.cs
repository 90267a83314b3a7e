/*
 * A tutorial step, gated on Tutorial_21 being complete, that plays a scripted dialogue, then moves
 * the map to the first elevator building, animates it and points an arrow at it. Start returns
 * false at each stage that is not yet done. It returns true only once the TeaserDungeon window is
 * visible, after it removes the arrow, hides all panels and hides the tutorial popup. Map
 * scrolling and zoom are disabled before anything else is checked.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using SmartLocalization;

public class Tutorial_22 : TutorialBase
{
	public Tutorial_22 ()
	{
		Name = "Tutorial_22";
	}
	
	public override bool Start()
	{
		if(!HasCompletedTutorial("Tutorial_21"))
			return false;
		
		// This flag is set before the window check, so the tutorial counts as running even while
		// it waits for other windows to close.
		GameManager.instance.TutorialEngine.HasWorkingTutorials = true;
		
		DisableManualMapScrool();
		DisableManualZoom();
		
		// TeaserDungeon is excluded because that window is the goal of this step, so its being
		// open must not hold the step back.
		if(GameManager.instance.GUI.AnyWindowIsVisibleExcept("TeaserDungeon"))
			return false;
		
		int stepId = 1;
		
		// Each entry pairs a two-int key with a localized line of text. ShowDialogExtended decides
		// what the two ints mean.
		List<KeyValuePair<KeyValuePair<int, int>, string>> dialogs1 = new List<KeyValuePair<KeyValuePair<int, int>, string>>();
		dialogs1.Add(new KeyValuePair<KeyValuePair<int, int>, string>(new KeyValuePair<int, int>(1, 1), LanguageManager.Instance.GetTextValue("tutorial32_dialogue1_1")));
		dialogs1.Add(new KeyValuePair<KeyValuePair<int, int>, string>(new KeyValuePair<int, int>(2, -1), LanguageManager.Instance.GetTextValue("tutorial32_dialogue1_2")));
		dialogs1.Add(new KeyValuePair<KeyValuePair<int, int>, string>(new KeyValuePair<int, int>(1, 2), LanguageManager.Instance.GetTextValue("tutorial32_dialogue2_1")));
		dialogs1.Add(new KeyValuePair<KeyValuePair<int, int>, string>(new KeyValuePair<int, int>(1, 2), LanguageManager.Instance.GetTextValue("tutorial32_dialogue2_2")));
		dialogs1.Add(new KeyValuePair<KeyValuePair<int, int>, string>(new KeyValuePair<int, int>(1, 2), LanguageManager.Instance.GetTextValue("tutorial32_dialogue2_3")));
		dialogs1.Add(new KeyValuePair<KeyValuePair<int, int>, string>(new KeyValuePair<int, int>(2, 1), LanguageManager.Instance.GetTextValue("tutorial32_dialogue3_1")));
		dialogs1.Add(new KeyValuePair<KeyValuePair<int, int>, string>(new KeyValuePair<int, int>(1, 2), LanguageManager.Instance.GetTextValue("tutorial32_dialogue3_2")));
		dialogs1.Add(new KeyValuePair<KeyValuePair<int, int>, string>(new KeyValuePair<int, int>(1, -1), LanguageManager.Instance.GetTextValue("tutorial32_dialogue4_1")));
		dialogs1.Add(new KeyValuePair<KeyValuePair<int, int>, string>(new KeyValuePair<int, int>(2, 1), LanguageManager.Instance.GetTextValue("tutorial32_dialogue4_2")));
		dialogs1.Add(new KeyValuePair<KeyValuePair<int, int>, string>(new KeyValuePair<int, int>(2, 1), LanguageManager.Instance.GetTextValue("tutorial32_dialogue4_3")));
		
		ShowDialogExtended(stepId, dialogs1);
		
		// Everything below runs only after the dialogue has been closed.
		if(!DialogIsClosed())
			return false;
		
		BlockEverything();
		
		// Takes the first elevator id from the game state and looks it up among the placed
		// buildings. Indexing [0] throws if the game state has no elevator.
		Building elevatorBuilding = GameManager.instance.location.PlacedBuildings[GameState.Instance.GetBuildingsByType(BuildingConfiguration.BUILDING_TYPE_ELEVATOR)[0]];
		
		// Converts the building's local position to world space through its parent, so the
		// background moves to the building's real location.
		GameManager.instance.background.MoveToPosition(elevatorBuilding.transform.parent.TransformPoint(elevatorBuilding.transform.localPosition));
		
		MakeActionWithDelayOncePerLaunch(2, 1, ()=>{
			(elevatorBuilding as ElevatorBuilding).AnimateUp();
		});
		
		MakeActionWithDelayOncePerLaunch(3, 3, ()=>{
			PointArrowToBuildingBySubType(BuildingConfiguration.BUILDING_SUBTYPE_ELEVATOR);
		});
		
		// While the player has not yet opened TeaserDungeon, Start stops here and returns false.
		if(!GameManager.instance.GUI.IsWindowVisible("TeaserDungeon"))
			return false;
		
		RemoveArrow();
		
		GameManager.instance.GUI.HideAllPanels();
		GameManager.instance.GUI.HideTutorialPopup();
		
		return true;
	}
}
