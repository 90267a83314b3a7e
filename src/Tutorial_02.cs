/*
 * After Tutorial_01, shows a one-line dialogue, comic 1 and then a two-line dialogue, returning
 * false while any of them is still open and true once all have closed. Step ids 1, 2 and 3 key
 * what is remembered, so a later call skips what was already shown.
 */
using System.Collections.Generic;
using SmartLocalization;
using UnityEngine;


public class Tutorial_02 : TutorialBase {
	public Tutorial_02() {
		this.Name = "Tutorial_02";
	}

	public override bool Start() {
		// Check if previous final step completed
		if (!HasCompletedTutorial("Tutorial_01")) {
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
					new KeyValuePair<int, string>(2, LanguageManager.Instance.GetTextValue("tutorial3_dialogue1_1"))
				};

			ShowDialog(stepId, leftHeroId, rightHeroId, phrases);
		}
		if (!DialogIsClosed()) {
			return false;
		}

		// Show comics 1
		ShowComix1(2);
		// ShowComix1 does nothing once step 2 is remembered, so this check alone holds the part
		// until the comic closes.
		if (!GameManager.instance.GUI.IsComix1Closed()) {
			return false;
		}

		// Dialogue
		{
			int stepId = 3;
			int leftHeroId = 1;
			int rightHeroId = -1;
			var phrases = new List<KeyValuePair<int, string>> {
					new KeyValuePair<int, string>(1, LanguageManager.Instance.GetTextValue("tutorial3_dialogue2_1")),
					new KeyValuePair<int, string>(2, LanguageManager.Instance.GetTextValue("tutorial3_dialogue2_2"))
				};

			ShowDialog(stepId, leftHeroId, rightHeroId, phrases);
		}
		if (!DialogIsClosed()) {
			return false;
		}

		return true;
	}
}
