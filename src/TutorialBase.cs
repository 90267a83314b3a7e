/*
 * Supplies the shared helpers that each tutorial part calls from its Start override. The helpers
 * read GameState and the location's placed buildings, drive the TutorialArrow, the dialog panel
 * and the windows on GameManager's GUI, and write the TutorialEngine's pointer and blocking
 * fields. Each pointing helper that finds a target sets exactly one of ClickableBuilding or
 * ClickableGuiElement, clears the other and unblocks everything; RemoveArrow hides the arrow and
 * clears both. Once-only behaviour is keyed by Name, an underscore and the step id, stored in
 * GameState.RememberedTutorialsSteps or in the engine's per-session set. A part must therefore set
 * Name before any keyed helper runs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SmartLocalization;
using UnityEngine;
using UnityEngine.UI;


/// <summary>
/// Base class from which all specific tutorial parts are derived.
/// </summary>
public class TutorialBase {
	/// <summary>
	/// Subclasses set this in their constructors, and it prefixes every step key, so two parts with
	/// the same Name would share remembered steps.
	/// </summary>
	public string Name;  // Same as name of containing file


	/// <summary>
	/// Logic as to when the current part should start.
	/// </summary>
	/// <returns><c>true</c> if part completed</returns>
	public virtual bool Start() {
		// The base part has no conditions and reports itself complete on the first call;
		// subclasses return false while they are still waiting on a step.
		return true;
	}


	#region Helpers

	/// <summary>
	/// Point arrow to a placed bed.
	/// </summary>
	/// <param name="withSeed">Buildings with seed.</param>
	public void PointArrowToBed(bool withSeed = true, string seedName = "", bool moveCamera = true) {
		// Takes the candidate beds from GameState but only considers those that also appear in the
		// location's PlacedBuildings, and casts those entries to BedBuilding.
		var beds = GameState.Instance.GetBuildingsByType(BuildingConfiguration.BUILDING_TYPE_PLANT);

		// Get bed
		Building building = null;
		// minX starts at -1 and maxY at 999, so the first matching bed inside that range is taken.
		// A later bed replaces the pick only if its x is not smaller and its y is not larger. For
		// example, beds at (2,5), (3,4) and (1,1), in that order, pick (2,5), then (3,4), and then
		// reject (1,1) because 1 < 3.
		var minX = -1;
		var maxY = 999;
		foreach (var bed in beds) {
			if (GameManager.instance.location.PlacedBuildings.ContainsKey(bed)) {
				var b = (BedBuilding)GameManager.instance.location.PlacedBuildings[bed];
				// With withSeed true, only beds whose IsReady is true qualify; with it false, only
				// beds without a seed qualify.
				if ((withSeed && b.IsReady || !withSeed && !b.HasSeed)) {
					// Point to most right - bottom building
					if (bed.coords_x >= minX && bed.coords_y <= maxY) {
						building = GameManager.instance.location.PlacedBuildings[bed];
						minX = bed.coords_x;
						maxY = bed.coords_y;
					}
				}
			}
		}

		// Bind arrow
		if (building != null) {
			// moveCamera is passed straight to the arrow; the engine fields then make the chosen
			// building the only clickable target and clear any GUI element.
			GameManager.instance.GUI.TutorialArrow.GetComponent<TutorialArrow>().BindToBuilding(building, moveCamera);
			GameManager.instance.TutorialEngine.ClickableBuilding = building;
			GameManager.instance.TutorialEngine.ClickableGuiElement = null;
			GameManager.instance.TutorialEngine.EverythingIsBlocked = false;
		}
		else {
			// When no bed qualifies, the arrow and the engine's clickable fields keep what they
			// held before, and only a log line is written.
			Debug.Log("Arrow is pointing to nothing");
		}
	}

	/// <summary>
	/// gameObjecName is a path that is handed to the arrow and stored as the only clickable target;
	/// rotation goes to the arrow unchanged.
	/// </summary>
	public void PointArrowToGuiElement(string gameObjecName, int rotation = 0) {
		GameManager.instance.GUI.TutorialArrow.GetComponent<TutorialArrow>().BindToGuiElement(gameObjecName, rotation);

		GameManager.instance.TutorialEngine.ClickableGuiElement = gameObjecName;
		GameManager.instance.TutorialEngine.ClickableBuilding = null;
		GameManager.instance.TutorialEngine.EverythingIsBlocked = false;
	}

	/// <summary>
	/// Deactivates the arrow object rather than rebinding it, leaving no clickable target while
	/// input stays unblocked.
	/// </summary>
	public void RemoveArrow() {
		GameManager.instance.GUI.TutorialArrow.SetActive(false);

		GameManager.instance.TutorialEngine.ClickableGuiElement = null;
		GameManager.instance.TutorialEngine.ClickableBuilding = null;
		GameManager.instance.TutorialEngine.EverythingIsBlocked = false;
	}

	/// <summary>
	/// Delegates to GameState, passing false as the second argument.
	/// </summary>
	public bool HasItems(Dictionary<int, int> items) {
		return GameState.Instance.HasItems(items, false);
	}

	public bool HasCompletedTutorial(string tutorialName) {
		return GameState.Instance.CompletedTutorials.Contains(tutorialName);
	}

	public bool HasEmptyBeds() {
		return GetEmptyBedsCount() > 0;
	}

	public bool HasNonEmptyBeds() {
		return GetNonEmptyBedsCount() > 0;
	}

	/// <summary>
	/// Counts placed BedBuilding entries that have no seed. Buildings that GameState lists but the
	/// location has not placed, or that are not BedBuilding, are skipped. HasEmptyBeds is true when
	/// this count is above zero.
	/// </summary>
	public int GetEmptyBedsCount() {
		int emptyBedsCount = 0;
		var bedsList = GameState.Instance.GetBuildingsByType(BuildingConfiguration.BUILDING_TYPE_PLANT);
		foreach (var bedBuilding in bedsList) {
			if (GameManager.instance.location.PlacedBuildings.ContainsKey(bedBuilding) && GameManager.instance.location.PlacedBuildings[bedBuilding] is BedBuilding) {
				var bed = (BedBuilding)GameManager.instance.location.PlacedBuildings[bedBuilding];
				if (!bed.HasSeed) {
					emptyBedsCount ++;
				}
			}
		}

		return emptyBedsCount;
	}

	/// <summary>
	/// Unlike the empty count, this one counts beds whose IsReady is true rather than every bed
	/// holding a seed; HasNonEmptyBeds relies on it.
	/// </summary>
	public int GetNonEmptyBedsCount() {
		int bedsCount = 0;
		var bedsList = GameState.Instance.GetBuildingsByType(BuildingConfiguration.BUILDING_TYPE_PLANT);
		foreach (var bedBuilding in bedsList) {
			if (GameManager.instance.location.PlacedBuildings.ContainsKey(bedBuilding) && GameManager.instance.location.PlacedBuildings[bedBuilding] is BedBuilding) {
				var bed = (BedBuilding)GameManager.instance.location.PlacedBuildings[bedBuilding];
				if (bed.IsReady) {
					bedsCount ++;
				}
			}
		}

		return bedsCount;
	}

	/// <summary>
	/// Besides setting the engine flag, resets the background's scroll state in the same call;
	/// DisableManualZoom has no matching reset.
	/// </summary>
	public void DisableManualMapScrool() {
		GameManager.instance.TutorialEngine.ManualMapScrollDisabled = true;
		GameManager.instance.background.ResetScrollVariables();
	}

	public void DisableManualZoom() {
		GameManager.instance.TutorialEngine.ManualZoomDisabled = true;
	}

	/// <summary>
	/// Shows the panel only when no dialog is active and this step's key is not yet remembered. For
	/// example, Name Tutorial_01 with stepId 1 gives the key Tutorial_01_1.
	/// </summary>
	public void ShowDialog(int stepId, int leftHeroId, int rightHeroId, List<KeyValuePair<int, string>> phrases) {
		if (!DialogIsClosed()) {
			return;  // Someone else already opened window.
		}

		if (!GameState.Instance.RememberedTutorialsSteps.Contains(Name + "_" + stepId)) {
			GameManager.instance.GUI.ShowDialogPanel(
				leftHeroId,
				rightHeroId,
				phrases,
				(() => {
					// The key is recorded inside the callback given to ShowDialogPanel, not when
					// the panel opens, so the step counts as remembered only once that callback
					// runs.
					GameState.Instance.RememberedTutorialsSteps.Add(Name + "_" + stepId);
				})
			);
		}
	}

	/// <summary>
	/// Same flow as ShowDialog, but each phrase carries a pair of ints with its string, and no
	/// separate hero ids are passed.
	/// </summary>
	public void ShowDialogExtended(int stepId, List<KeyValuePair<KeyValuePair<int, int>, string>> phrases) {
		if (!DialogIsClosed()) {
			return;  // Someone else already opened window.
		}

		if (!GameState.Instance.RememberedTutorialsSteps.Contains(Name + "_" + stepId)) {
			GameManager.instance.GUI.ShowDialogPanelExtended(
				phrases,
				(() => {
					GameState.Instance.RememberedTutorialsSteps.Add(Name + "_" + stepId);
				})
			);
		}
	}

	/// <summary>
	/// Reads only the active state of the dialog panel object, so a dialog opened by any caller
	/// makes this false.
	/// </summary>
	public bool DialogIsClosed() {
		return !GameManager.instance.GUI.DialogPanel.activeSelf;
	}

	/// <summary>
	/// Binds the arrow to the first building of the subtype that the location has placed, then
	/// stops; if none is placed, nothing changes.
	/// </summary>
	public void PointArrowToBuildingBySubType(int subType, bool moveToBuilding = true) {
		var buildings = GameState.Instance.GetBuildingsBySubType(subType);

		foreach (var building in buildings) {
			if (GameManager.instance.location.PlacedBuildings.ContainsKey(building)) {
				GameManager.instance.GUI.TutorialArrow.GetComponent<TutorialArrow>().BindToBuilding(GameManager.instance.location.PlacedBuildings[building], moveToBuilding);
				GameManager.instance.TutorialEngine.ClickableBuilding = GameManager.instance.location.PlacedBuildings[building];
				GameManager.instance.TutorialEngine.ClickableGuiElement = null;
				GameManager.instance.TutorialEngine.EverythingIsBlocked = false;

				break;
			}
		}
	}

	/// <summary>
	/// The loop does not break, so each building of the subtype that holds an animal rebinds the
	/// arrow, and the last one in GameState's order wins. The arrow points at that building's first
	/// animal, while the building itself becomes the clickable target.
	/// </summary>
	public void PointArrowToAnimal(int animalId, int buildingSubType) {
		var buildings = GameState.Instance.GetBuildingsBySubType(buildingSubType);

		foreach (var building in buildings) {
			if (GameManager.instance.location.PlacedBuildings.ContainsKey(building) && GameManager.instance.location.PlacedBuildings[building] is AnimalBuilding) {
				var animalBuilding = (AnimalBuilding)GameManager.instance.location.PlacedBuildings[building];

				if (animalBuilding.animals.Count > 0) {
					GameManager.instance.GUI.TutorialArrow.GetComponent<TutorialArrow>().BindToAnimal(animalBuilding.animals[0]);
					GameManager.instance.TutorialEngine.ClickableBuilding = GameManager.instance.location.PlacedBuildings[building];
					GameManager.instance.TutorialEngine.ClickableGuiElement = null;
					GameManager.instance.TutorialEngine.EverythingIsBlocked = false;
				}
			}
		}
	}

	/// <summary>
	/// Same search as PointArrowToAnimal, but only hungry animals count, and the arrow goes to the
	/// first entry from GetHungryAnimals.
	/// </summary>
	public void PointArrowToHungryAnimal(int animalId, int buildingSubType) {
		var buildings = GameState.Instance.GetBuildingsBySubType(buildingSubType);

		foreach (var building in buildings) {
			if (GameManager.instance.location.PlacedBuildings.ContainsKey(building) && GameManager.instance.location.PlacedBuildings[building] is AnimalBuilding) {
				var animalBuilding = (AnimalBuilding)GameManager.instance.location.PlacedBuildings[building];

				if (animalBuilding.GetHungryAnimals().Count > 0) {
					GameManager.instance.GUI.TutorialArrow.GetComponent<TutorialArrow>().BindToAnimal(animalBuilding.GetHungryAnimals()[0]);
					GameManager.instance.TutorialEngine.ClickableBuilding = GameManager.instance.location.PlacedBuildings[building];
					GameManager.instance.TutorialEngine.ClickableGuiElement = null;
					GameManager.instance.TutorialEngine.EverythingIsBlocked = false;
				}
			}
		}
	}

	/// <summary>
	/// Same search as PointArrowToAnimal, filtered through GetEatingAnimals.
	/// </summary>
	public void PointArrowToEatingAnimal(int animalId, int buildingSubType) {
		var buildings = GameState.Instance.GetBuildingsBySubType(buildingSubType);

		foreach (var building in buildings) {
			if (GameManager.instance.location.PlacedBuildings.ContainsKey(building) && GameManager.instance.location.PlacedBuildings[building] is AnimalBuilding) {
				var animalBuilding = (AnimalBuilding)GameManager.instance.location.PlacedBuildings[building];

				if (animalBuilding.GetEatingAnimals().Count > 0) {
					GameManager.instance.GUI.TutorialArrow.GetComponent<TutorialArrow>().BindToAnimal(animalBuilding.GetEatingAnimals()[0]);
					GameManager.instance.TutorialEngine.ClickableBuilding = GameManager.instance.location.PlacedBuildings[building];
					GameManager.instance.TutorialEngine.ClickableGuiElement = null;
					GameManager.instance.TutorialEngine.EverythingIsBlocked = false;
				}
			}
		}
	}

	/// <summary>
	/// Same search as PointArrowToAnimal, filtered through GetFatAnimals.
	/// </summary>
	public void PointArrowToFatAnimal(int animalId, int buildingSubType) {
		var buildings = GameState.Instance.GetBuildingsBySubType(buildingSubType);

		foreach (var building in buildings) {
			if (GameManager.instance.location.PlacedBuildings.ContainsKey(building) && GameManager.instance.location.PlacedBuildings[building] is AnimalBuilding) {
				var animalBuilding = (AnimalBuilding)GameManager.instance.location.PlacedBuildings[building];

				if (animalBuilding.GetFatAnimals().Count > 0) {
					GameManager.instance.GUI.TutorialArrow.GetComponent<TutorialArrow>().BindToAnimal(animalBuilding.GetFatAnimals()[0]);
					GameManager.instance.TutorialEngine.ClickableBuilding = GameManager.instance.location.PlacedBuildings[building];
					GameManager.instance.TutorialEngine.ClickableGuiElement = null;
					GameManager.instance.TutorialEngine.EverythingIsBlocked = false;
				}
			}
		}
	}

	/// <summary>
	/// Always binds to GameManager's Truck with camera movement on, with no placement check.
	/// </summary>
	public void PointArrowToTruck() {
		GameManager.instance.GUI.TutorialArrow.GetComponent<TutorialArrow>().BindToBuilding(GameManager.instance.Truck, true);
		GameManager.instance.TutorialEngine.ClickableBuilding = GameManager.instance.Truck;
		GameManager.instance.TutorialEngine.ClickableGuiElement = null;
		GameManager.instance.TutorialEngine.EverythingIsBlocked = false;
	}

	/// <summary>
	/// Sets only the engine flag. The current arrow target stays as it is, and the next pointing
	/// helper or RemoveArrow clears the block again.
	/// </summary>
	public void BlockEverything() {
		GameManager.instance.TutorialEngine.EverythingIsBlocked = true;
	}

	public void UnBlockEverything() {
		GameManager.instance.TutorialEngine.EverythingIsBlocked = false;
	}

	/// <summary>
	/// Sums the crafts lists of all buildings that GameState returns for the subtype, whether
	/// placed or not; the method is static because it touches no part state.
	/// </summary>
	public static int GetCraftsCount(int subType) {
		var craftBuildings = GameState.Instance.GetBuildingsBySubType(subType);

		return craftBuildings.Sum((building) => building.crafts.Count);
	}

	/// <summary>
	/// A craft counts as ready when its finish_time is not after the current time. For example,
	/// finish times 100, 150 and 200 at time 150 give 2.
	/// </summary>
	public int GetReadyCraftsCount(int subType) {
		var currentTime = Helpers.GetCurrentTime();
		var craftBuildings = GameState.Instance.GetBuildingsBySubType(subType);

		return craftBuildings.Sum(craftBuilding =>
			craftBuilding.crafts.Sum(craft => craft.finish_time > currentTime ? 0 : 1)
		);
	}

	/// <summary>
	/// The key is added right after the comic is shown, whether or not it has been closed yet;
	/// ShowComix2, ShowComix3 and ShowComix0 follow the same pattern.
	/// </summary>
	public void ShowComix1(int stepId) {
		if (!GameState.Instance.RememberedTutorialsSteps.Contains(Name + "_" + stepId)) {
			GameManager.instance.GUI.ShowComix1();
			GameState.Instance.RememberedTutorialsSteps.Add(Name + "_" + stepId);
		}
	}

	public void ShowComix2(int stepId) {
		if (!GameState.Instance.RememberedTutorialsSteps.Contains(Name + "_" + stepId)) {
			GameManager.instance.GUI.ShowComix2();
			GameState.Instance.RememberedTutorialsSteps.Add(Name + "_" + stepId);
		}
	}

	public void ShowComix3(int stepId) {
		if (!GameState.Instance.RememberedTutorialsSteps.Contains(Name + "_" + stepId)) {
			GameManager.instance.GUI.ShowComix3();
			GameState.Instance.RememberedTutorialsSteps.Add(Name + "_" + stepId);
		}
	}

	public void ShowComix0(int stepId) {
		if (!GameState.Instance.RememberedTutorialsSteps.Contains(Name + "_" + stepId)) {
			GameManager.instance.GUI.ShowComix0();
			GameState.Instance.RememberedTutorialsSteps.Add(Name + "_" + stepId);
		}
	}

	/// <summary>
	/// The key is added before the window is shown, and the close callback is empty, so the step is
	/// remembered regardless of what showWindow does.
	/// </summary>
	public void ShowWindowOnce(int stepId, string windowName, object payload = null) {
		if (!GameState.Instance.RememberedTutorialsSteps.Contains(Name + "_" + stepId)) {
			GameState.Instance.RememberedTutorialsSteps.Add(Name + "_" + stepId);

			GameManager.instance.GUI.showWindow(
				windowName,
				payload,
				(() => {})
			);
		}
	}

	/// <summary>
	/// Same as ShowWindowOnce, but hands the window to the GUI's queue instead of showing it
	/// directly.
	/// </summary>
	public void QueueWindowOnce(int stepId, string windowName, object payload = null) {
		if (!GameState.Instance.RememberedTutorialsSteps.Contains(Name + "_" + stepId)) {
			GameState.Instance.RememberedTutorialsSteps.Add(Name + "_" + stepId);

			GameManager.instance.GUI.QueueWindow(
				windowName,
				payload,
				(() => {})
			);
		}
	}

	/// <summary>
	/// Returns true once this step is remembered or while the named window is visible; otherwise
	/// returns false without recording anything.
	/// </summary>
	public bool WindowOpeningRemembered(int stepId, string windowName) {
		// Close faster if opening already has happen
		if (GameState.Instance.RememberedTutorialsSteps.Contains(Name + "_" + stepId)) {
			return true;
		}

		// Close faster if window is open
		if (GameManager.instance.GUI.IsWindowVisible(windowName)) {
			// Seeing the window open is enough to remember the step, so later calls return true
			// from the first check even after the window has closed.
			GameState.Instance.RememberedTutorialsSteps.Add(Name + "_" + stepId);
			return true;
		}

		return false;
	}

	/// <summary>
	/// The key is stored before the action runs, so an action that throws still leaves the step
	/// remembered and is not retried.
	/// </summary>
	public void MakeActionOnce(int stepId, Action action) {
		if (!GameState.Instance.RememberedTutorialsSteps.Contains(Name + "_" + stepId)) {
			GameState.Instance.RememberedTutorialsSteps.Add(Name + "_" + stepId);
			action.Invoke();
		}
	}

	/// <summary>
	/// Remembers the step when the action is scheduled, before the delayed action has run.
	/// </summary>
	public void MakeActionWithDelayOnce(int stepId, int delay, Action action) {
		if (!GameState.Instance.RememberedTutorialsSteps.Contains(Name + "_" + stepId)) {
			GameState.Instance.RememberedTutorialsSteps.Add(Name + "_" + stepId);
			GameManager.instance.MakeActionWithDelay(delay, action);
		}
	}

	/// <summary>
	/// Uses the engine's RememberedTutorialsStepsForSession set instead of GameState's list, so
	/// these keys are kept apart from those of the other once-only helpers.
	/// </summary>
	public void MakeActionWithDelayOncePerLaunch(int stepId, int delay, Action action) {
		if (!GameManager.instance.TutorialEngine.RememberedTutorialsStepsForSession.Contains(Name + "_" + stepId)) {
			GameManager.instance.TutorialEngine.RememberedTutorialsStepsForSession.Add(Name + "_" + stepId);
			GameManager.instance.MakeActionWithDelay(delay, action);
		}
	}

	/// <summary>
	/// Reads the level from the text of a label found by path under the GUI. A missing object makes
	/// Find return null, and non-integer text makes Convert.ToInt32 throw.
	/// </summary>
	public int GetCurrentLevelOnGui() {
		return Convert.ToInt32(GameManager.instance.GUI.transform
			.Find("NormalMode/ExpProgress/Image/Lable_Level")
			.GetComponent<Text>()
			.text);
	}

	#endregion
}
