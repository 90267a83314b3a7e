/*
 * After Tutorial_00 completes, plays a remembered dialogue, then a one-time tutor animation
 * window, then gives per-call hints until no bed lacks a seed. The hints point at a bed or at the
 * plant item in the bottom panel. Each call stops at the first unfinished step and returns false.
 * Once every bed has a seed, it clears the arrow, panels and popup and returns true.
 */
using System.Collections.Generic;
using SmartLocalization;
using UnityEngine;


public class Tutorial_01 : TutorialBase {
	public Tutorial_01() {
		this.Name = "Tutorial_01";
	}

	public override bool Start() {
		// Check if previous final step completed
		if (!HasCompletedTutorial("Tutorial_00")) {
			return false;
		}

		GameManager.instance.TutorialEngine.HasWorkingTutorials = true;
		DisableManualMapScrool();
		DisableManualZoom();

		// Dialogue
		{
			int stepId = 1;
			int leftHeroId = 0;
			int rightHeroId = -1;
			var phrases = new List<KeyValuePair<int, string>> {
					new KeyValuePair<int, string>(2, LanguageManager.Instance.GetTextValue("tutorial2_dialogue1_1")),
					new KeyValuePair<int, string>(2, LanguageManager.Instance.GetTextValue("tutorial2_dialogue1_2"))
				};

			ShowDialog(stepId, leftHeroId, rightHeroId, phrases);
		}
		if (!DialogIsClosed()) {
			return false;
		}

		// Wait for tutor animation ends
		ShowWindowOnce(2, "TutorAnimWindow", TutorialAnimationWindow.STATE_PLANT);
		if (GameManager.instance.GUI.IsWindowVisible("TutorAnimWindow")) {
			return false;
		}

		// Player plants all the beds
		while (HasEmptyBeds()) {
			if (GameManager.instance.GUI.IsPanelVisible("BottomItemsPanel") &&
			    GameManager.instance.GUI.Panels["BottomItemsPanel"].GetComponent<Panel>().Building is BedBuilding) {
				GameManager.instance.GUI.ShowTutorialPopup(LanguageManager.Instance.GetTextValue("tutorial2_hint2"), new Vector2(-530f, 150f), false);
				if (GameManager.instance.GUI.AnyGUIElementIsDragged) {
					// During a drag the arrow targets an empty bed, and the camera follows only
					// when the arrow is not already pointing.
					PointArrowToBed(false, string.Empty, !GameManager.instance.TutorialEngine.ArrowIsPointing);
				}
				else {
					PointArrowToGuiElement("BottomItemsPanel/ScrollView/Viewport/Content/pl_1", 0);
				}
			}
			else {
				GameManager.instance.GUI.ShowTutorialPopup(LanguageManager.Instance.GetTextValue("tutorial2_hint1"), new Vector2(-530f, 150f), false);
				PointArrowToBed(false, string.Empty, !GameManager.instance.TutorialEngine.ArrowIsPointing);
			}

			return false;
		}

		RemoveArrow();
		GameManager.instance.GUI.HideAllPanels(true, false);
		GameManager.instance.GUI.HideTutorialPopup();

		return true;
	}
}
