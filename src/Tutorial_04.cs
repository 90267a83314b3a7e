/*
 * After Tutorial_03, plays a dialogue and a one-time feeding animation, then shows a hint popup on
 * each call until three animals of id 1 in the cowshed subtype are eating. While an animal
 * building's bottom panel is open, the arrow points at the cow-food item, or at a hungry animal
 * during a drag; otherwise it points at the cowshed.
 */
using System.Collections.Generic;
using SmartLocalization;
using UnityEngine;


public class Tutorial_04 : TutorialBase {
	public Tutorial_04() {
		this.Name = "Tutorial_04";
	}

	public override bool Start() {
		// Check if previous final step completed
		if (!HasCompletedTutorial("Tutorial_03")) {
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
					new KeyValuePair<int, string>(2, LanguageManager.Instance.GetTextValue("tutorial5_dialogue1_1"))
			};

			ShowDialog(stepId, leftHeroId, rightHeroId, phrases);
		}
		if (!DialogIsClosed()) {
			return false;
		}

		// Wait for tutor animation ends
		ShowWindowOnce(2, "TutorAnimWindow", TutorialAnimationWindow.STATE_FEED);
		if (GameManager.instance.GUI.IsWindowVisible("TutorAnimWindow")) {
			return false;
		}

		// Show popup
		GameManager.instance.GUI.ShowTutorialPopup(LanguageManager.Instance.GetTextValue("tutorial5_hint1"), new Vector2(-560f, 140f), false);

		// Wait till animals eat
		while (GameConfiguration.GetEatingAnimalsCount(1, BuildingConfiguration.BUILDING_SUBTYPE_COWSHED) < 3) {
			if (GameManager.instance.GUI.IsPanelVisible("BottomItemsPanel") &&
			    GameManager.instance.GUI.Panels["BottomItemsPanel"].GetComponent<Panel>().Building is AnimalBuilding) {
				if (GameManager.instance.GUI.AnyGUIElementIsDragged) {
					// The hungry-animal helper keeps the arrow on a building that still has an
					// unfed animal to drop food on.
					PointArrowToHungryAnimal(1, BuildingConfiguration.BUILDING_SUBTYPE_COWSHED);
				}
				else {
					PointArrowToGuiElement("BottomItemsPanel/ScrollView/Viewport/Content/cow-food", 0);
				}
			}
			else {
				PointArrowToBuildingBySubType(BuildingConfiguration.BUILDING_SUBTYPE_COWSHED, true);
			}

			return false;
		}

		RemoveArrow();
		GameManager.instance.GUI.HideAllPanels(true, false);
		GameManager.instance.GUI.HideTutorialPopup();

		return true;
	}
}
