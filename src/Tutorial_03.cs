/*
 * After Tutorial_02, hints the player each call until GameConfiguration reports at least three
 * animals of id 1 in the cowshed subtype. The arrow points at the a_fc_6 item while the bottom
 * panel is open for an animal building and nothing is dragged; otherwise it points at the cowshed.
 */
using SmartLocalization;
using UnityEngine;


public class Tutorial_03 : TutorialBase {
	public Tutorial_03() {
		this.Name = "Tutorial_03";
	}

	public override bool Start() {
		// Check if previous final step completed
		if (!HasCompletedTutorial("Tutorial_02")) {
			return false;
		}

		GameManager.instance.TutorialEngine.HasWorkingTutorials = true;
		DisableManualMapScrool();
		DisableManualZoom();

		// Player puts all animals
		while (GameConfiguration.GetAnimalsCount(1, BuildingConfiguration.BUILDING_SUBTYPE_COWSHED) < 3) {
			if (GameManager.instance.GUI.IsPanelVisible("BottomItemsPanel") &&
			    GameManager.instance.GUI.Panels["BottomItemsPanel"].GetComponent<Panel>().Building is AnimalBuilding) {
				GameManager.instance.GUI.ShowTutorialPopup(LanguageManager.Instance.GetTextValue("tutorial4_hint2"), new Vector2(-560f, 140f), false);
				if (GameManager.instance.GUI.AnyGUIElementIsDragged) {
					PointArrowToBuildingBySubType(BuildingConfiguration.BUILDING_SUBTYPE_COWSHED, true);
				}
				else {
					PointArrowToGuiElement("BottomItemsPanel/ScrollView/Viewport/Content/a_fc_6", 0);
				}
			}
			else {
				GameManager.instance.GUI.ShowTutorialPopup(LanguageManager.Instance.GetTextValue("tutorial4_hint1"), new Vector2(-560f, 140f), false);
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
