/*
 * After Tutorial_05, shows a hint on each call until three animals of id 1 in the cowshed subtype
 * are hungry again, then clears the arrow, panels and popup and returns true.
 */
using SmartLocalization;
using UnityEngine;


public class Tutorial_06 : TutorialBase {
	public Tutorial_06() {
		this.Name = "Tutorial_06";
	}

	public override bool Start() {
		// Check if previous final step completed
		if (!HasCompletedTutorial("Tutorial_05")) {
			return false;
		}

		GameManager.instance.TutorialEngine.HasWorkingTutorials = true;
		DisableManualMapScrool();
		DisableManualZoom();

		// Show popup
		GameManager.instance.GUI.ShowTutorialPopup(LanguageManager.Instance.GetTextValue("tutorial7_hint1"), new Vector2(-560f, 140f), false);

		// Wait till animals get hungry
		while (GameConfiguration.GetHungryAnimalsCount(1, BuildingConfiguration.BUILDING_SUBTYPE_COWSHED) < 3) {
			// Unlike Tutorial_03 and Tutorial_04, any visible bottom panel counts here, with no
			// check of the panel's building type.
			if (GameManager.instance.GUI.IsPanelVisible("BottomItemsPanel")) {
				if (GameManager.instance.GUI.AnyGUIElementIsDragged) {
					PointArrowToFatAnimal(1, BuildingConfiguration.BUILDING_SUBTYPE_COWSHED);
				}
				else {
					PointArrowToGuiElement("BottomItemsPanel/ScrollView/Viewport/Content/a_fc_6_c_i", 0);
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
