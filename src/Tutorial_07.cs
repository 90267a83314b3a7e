/*
 * After Tutorial_06, plays a two-line dialogue, moves the camera to the desk building and shows
 * comic 2, then plays a four-line dialogue, returning false while any of them is still open. This
 * part does not call DisableManualMapScrool or DisableManualZoom itself.
 */
using System.Collections.Generic;
using SmartLocalization;
using UnityEngine;


public class Tutorial_07 : TutorialBase {
	public Tutorial_07() {
		this.Name = "Tutorial_07";
	}

	public override bool Start() {
		// Check if previous final step completed
		if (!HasCompletedTutorial("Tutorial_06")) {
			return false;
		}

		GameManager.instance.TutorialEngine.HasWorkingTutorials = true;

		// Dialogue
		{
			int stepId = 1;
			int leftHeroId = 1;
			int rightHeroId = -1;
			var phrases = new List<KeyValuePair<int, string>> {
					new KeyValuePair<int, string>(2, LanguageManager.Instance.GetTextValue("tutorial8_dialogue1_1")),
					new KeyValuePair<int, string>(1, LanguageManager.Instance.GetTextValue("tutorial8_dialogue1_2"))
				};

			ShowDialog(stepId, leftHeroId, rightHeroId, phrases);
		}
		if (!DialogIsClosed()) {
			return false;
		}

		// Show truck position
		Building truck = GameManager.instance.location.PlacedBuildings[GameState.Instance.GetBuildingsByType(BuildingConfiguration.BUILDING_TYPE_DESK)[0]];
		// The camera move is not keyed to a step, so it runs on every call that gets past the
		// first dialogue, including calls after the comic has closed.
		GameManager.instance.background.MoveToPosition(truck.transform.parent.TransformPoint(truck.transform.localPosition), float.NaN);


		// Show comics 2
		ShowComix2(2);
		// Both UpdateState calls run on each call that reaches here, before the comic's closed
		// state is checked.
		truck.UpdateState();
		GameManager.instance.Truck.UpdateState();
		if (!GameManager.instance.GUI.IsComix2Closed()) {
			return false;
		}

		// Dialogue
		{
			int stepId = 3;
			int leftHeroId = 1;
			int rightHeroId = -1;
			var phrases = new List<KeyValuePair<int, string>> {
					new KeyValuePair<int, string>(1, LanguageManager.Instance.GetTextValue("tutorial8_dialogue2_1")),
					new KeyValuePair<int, string>(1, LanguageManager.Instance.GetTextValue("tutorial8_dialogue2_2")),
					new KeyValuePair<int, string>(2, LanguageManager.Instance.GetTextValue("tutorial8_dialogue2_3")),
					new KeyValuePair<int, string>(1, LanguageManager.Instance.GetTextValue("tutorial8_dialogue2_4"))
				};

			ShowDialog(stepId, leftHeroId, rightHeroId, phrases);
		}
		if (!DialogIsClosed()) {
			return false;
		}

		return true;
	}
}
