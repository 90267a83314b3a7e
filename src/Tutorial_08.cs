/*
 * After Tutorial_07, gives a hint on each call while the truck reports that it is waiting for
 * loading, then clears the arrow, panels and popup and returns true.
 */
using SmartLocalization;
using UnityEngine;


public class Tutorial_08 : TutorialBase {
	public Tutorial_08() {
		this.Name = "Tutorial_08";
	}

	public override bool Start() {
		// Check if previous final step completed
		if (!HasCompletedTutorial("Tutorial_07")) {
			return false;
		}

		GameManager.instance.TutorialEngine.HasWorkingTutorials = true;

		// Wait till truck is loaded
		if (GameManager.instance.Truck.IsWaitingForLoading()) {
			// With the Orders window open, the popup is hidden and the arrow points at its
			// ButtonActive. Otherwise the hint popup shows with true as its last argument, and the
			// arrow points at the first placed building of subtype 20.
			if (GameManager.instance.GUI.IsWindowVisible("Orders")) {
				GameManager.instance.GUI.HideTutorialPopup();
				PointArrowToGuiElement("Orders/ButtonActive", 0);
			}
			else {
				GameManager.instance.GUI.ShowTutorialPopup(LanguageManager.Instance.GetTextValue("tutorial9_hint1"), new Vector2(-560f, 120f), true);
				PointArrowToBuildingBySubType(20, true);
			}

			return false;
		}

		RemoveArrow();
		GameManager.instance.GUI.HideAllPanels(true, false);
		GameManager.instance.GUI.HideTutorialPopup();

		return true;
	}
}
