/*
 * After Tutorial_04, shows a hint on each call until three animals of id 1 in the cowshed subtype
 * are fat. The arrow points at the speed-up button when the speed-up panel is open for an animal,
 * and otherwise at an eating animal.
 */
using SmartLocalization;
using UnityEngine;


public class Tutorial_05 : TutorialBase {
	public Tutorial_05() {
		this.Name = "Tutorial_05";
	}

	public override bool Start() {
		// Check if previous final step completed
		if (!HasCompletedTutorial("Tutorial_04")) {
			return false;
		}

		GameManager.instance.TutorialEngine.HasWorkingTutorials = true;
		DisableManualMapScrool();
		DisableManualZoom();

		// Show popup
		GameManager.instance.GUI.ShowTutorialPopup(LanguageManager.Instance.GetTextValue("tutorial6_hint1"), new Vector2(-560f, 140f), false);

		// Wait till have feeded animals
		while (GameConfiguration.GetFatAnimalsCount(1, BuildingConfiguration.BUILDING_SUBTYPE_COWSHED) < 3) {
			// The panel must both be visible and have a non-null Animal before the arrow moves to
			// its button.
			if (GameManager.instance.GUI.IsPanelVisible("SpeedUpPanel") &&
			    GameManager.instance.GUI.Panels["SpeedUpPanel"].GetComponent<Panel>().Animal != null) {
				PointArrowToGuiElement("SpeedUpPanel/GreenButton", 0);
			}
			else {
				PointArrowToEatingAnimal(1, BuildingConfiguration.BUILDING_SUBTYPE_COWSHED);
			}

			return false;
		}

		RemoveArrow();
		GameManager.instance.GUI.HideAllPanels(true, false);
		GameManager.instance.GUI.HideTutorialPopup();

		return true;
	}
}
