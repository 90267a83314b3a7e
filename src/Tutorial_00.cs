/*
 * First part: marks tutorials as working, shows comic 0 once, and completes when that comic is
 * closed.
 */
using SmartLocalization;


public class Tutorial_00 : TutorialBase {
	public Tutorial_00() {
		this.Name = "Tutorial_00";
	}

	public override bool Start() {
		GameManager.instance.TutorialEngine.HasWorkingTutorials = true;

		// Show comics 0
		ShowComix0(1);
		if (!GameManager.instance.GUI.IsComix0Closed()) {
			return false;
		}

		return true;
	}
}
