/*
 * Shows a floating panel over a growing bed, tree, building, extension or animal, and lets the
 * player finish it early for diamonds. Each frame, Update moves the panel over its target and
 * reads the target's start and finish times. From these it sets the progress bar, the countdown
 * and the price, and hides the panel once time runs out. The Init overloads set the title and call
 * Update at once. SpeedUp charges the same price Update shows, sets the finish time to the moment
 * of the click, then moves the panel to a related target or hides it. The bed, animal, tree,
 * extension, building branch order is repeated in Update, SpeedUp and its callback, so all three
 * must change together.
 */
using System.Collections.Generic;
using System.Linq;
using ProgressBar;
using ProgressBar.Examples;
using UnityEngine;
using UnityEngine.UI;

public class SpeedUpPanel : Panel
{
    private GameObject _title;
    private GameObject _progress;
    private GameObject _button;
    
    private void Awake()
    {
	    // Find returns null for a missing child, so a renamed child makes .gameObject throw here.
	    _title = transform.Find("Label").gameObject;
	    _progress = transform.Find("ExpProgress").gameObject;
	    _button = transform.Find("GreenButton").gameObject;
    }

    private void Update()
    {
	    // The panel follows Building first, then Extension, then Animal. Init must have set one of
	    // them, otherwise Animal.transform throws.
	    Transform objectForPositionCalculation;
	    
	    if (Building != null)
	    {
		    objectForPositionCalculation = Building.transform;
	    }
	    else if (Extension != null)
	    {
		    objectForPositionCalculation = Extension.transform;
	    }
	    else
	    {
		    objectForPositionCalculation = Animal.transform;
	    }

	    Vector2 anchoredPosition;
	    // The target's world position is built from its parent and local position, so the target
	    // needs a parent. It goes to screen space and then into the GUI's local coordinates.
	    RectTransformUtility.ScreenPointToLocalPointInRectangle(GameManager.instance.GUI.transform as RectTransform, Camera.main.WorldToScreenPoint(objectForPositionCalculation.parent.TransformPoint(objectForPositionCalculation.localPosition)), Camera.main, out anchoredPosition);
	    transform.localPosition = anchoredPosition;
	    
	    float totalTime, remainingTime;
	    
	    ProgressBarBehaviour hardProgressBarBehaviour = _progress.GetComponent<ProgressBarBehaviour>();
	    
	    if (Building is BedBuilding)
	    {
		    BedBuilding bedBuilding = (BedBuilding) Building;
	    	
		    // totalTime is the total duration, not a timestamp: e.g. start 100, finish 160 gives
		    // 60.
		    totalTime = bedBuilding.seed.finishTime - bedBuilding.seed.startTime;
		    // This goes negative once the finish time has passed, which the check below treats as
		    // done.
		    remainingTime = bedBuilding.seed.finishTime - Helpers.GetCurrentTime();
	    }
	    else if (Animal != null)
	    {
		    totalTime = Animal.userAnimal.finish_time - Animal.userAnimal.start_time;
		    remainingTime = Animal.userAnimal.finish_time - Helpers.GetCurrentTime();
	    }
	    else if (Building is TreeBuilding)
	    {
		    totalTime = (Building as TreeBuilding).userTree.finishTime - (Building as TreeBuilding).userTree.startTime;
		    remainingTime = (Building as TreeBuilding).userTree.finishTime - Helpers.GetCurrentTime();
	    }
	    else if (Extension != null)
	    {
		    totalTime = Extension.userExtension.finishTime - Extension.userExtension.startTime;
		    remainingTime = Extension.userExtension.finishTime - Helpers.GetCurrentTime();
	    }
	    else
	    {
		    totalTime = Building.userBuilding.finish_time - Building.userBuilding.start_time;
		    remainingTime = Building.userBuilding.finish_time - Helpers.GetCurrentTime();
	    }

	    // Once time is up the panel hides and the bar is left as it was. The price label below is
	    // still refreshed in that frame.
	    if (remainingTime <= 0)
	    {
		    Hide(false);
	    }
	    else
	    {
		    // The filled fraction is the share of time already passed. For example, total 60,
		    // remaining 15 and MaxWidth 200 give 200 × (1 − 0.25) = 150.
		    hardProgressBarBehaviour.SetFillerSize((hardProgressBarBehaviour.FillerInfo.MaxWidth * (1 - remainingTime / totalTime)));
		    // Rounds to whole seconds, so 14.6 remaining shows as 15 seconds.
		    hardProgressBarBehaviour.SetText(Helpers.SecondsToHHMMSS(Mathf.RoundToInt(remainingTime)));
	    }

	    // The price uses the same rounded seconds and the same formula as SpeedUp, so the shown
	    // price matches the charge.
	    _button.transform.Find("Count").GetComponent<Text>().text = Helpers.GetSpeedUpCost(Mathf.RoundToInt(remainingTime)).ToString();
	    
	    // Count is rebuilt before the button so the button's layout sees Count's new size.
	    LayoutRebuilder.ForceRebuildLayoutImmediate(_button.transform.Find("Count") as RectTransform);
	    LayoutRebuilder.ForceRebuildLayoutImmediate(_button.transform as RectTransform);
    }

    /// <summary>
    /// Beds are titled by their seed's item name and other buildings by their configuration name.
    /// Update runs at once so the bar and price are right before the next frame.
    /// </summary>
    public override void Init(Building building)
    {
	    base.Init(building);
	    
	    if (Building is BedBuilding)
	    {
		    _title.GetComponent<Text>().text = GameConfiguration.GetTranslation(GameConfiguration.GetItem(((BedBuilding)Building).seed.seedId).name);
	    }
	    else
	    {
		    _title.GetComponent<Text>().text = GameConfiguration.GetTranslation(building.userBuilding.configuration.name);
	    }

	    Update();
    }
    
    public override void Init(Animal animal)
    {
	    base.Init(animal);
	    
	    _title.GetComponent<Text>().text = GameConfiguration.GetTranslation(GameConfiguration.GetAnimal(animal.userAnimal.animal_id).name);
	    
	    Update();
    }

    public override void Init(Extension extension)
    {
	    base.Init(extension);

	    // Extensions all share one localized title.
	    _title.GetComponent<Text>().text = SmartLocalization.LanguageManager.Instance.GetTextValue("extension_title");

	    // Runs Update at once so the bar is filled before the next frame.
	    Update();
    }

    public void SpeedUp()
    {
	    // This time is taken once at the click. The purchase callback writes this value as the new
	    // finish time, not the time at which the callback runs.
	    int currentTime = Helpers.GetCurrentTime();

	    float remainingTime;
	    string tag;
	    
	    if (Building is BedBuilding)
	    {
		    BedBuilding bedBuilding = (BedBuilding) Building;
		    
		    remainingTime = bedBuilding.seed.finishTime - Helpers.GetCurrentTime();
		    tag = "Bed";
	    }
	    else if (Animal != null)
	    {
		    remainingTime = Animal.userAnimal.finish_time - Helpers.GetCurrentTime();
		    // The tag names the kind of target, for example "Animal_3" for animal id 3, or
		    // "Building_" plus the group type.
		    tag = "Animal_" + Animal.userAnimal.animal_id;
	    }
	    else if (Building is TreeBuilding)
	    {
		    remainingTime = (Building as TreeBuilding).userTree.finishTime - Helpers.GetCurrentTime();
		    tag = "Tree";
	    }
	    else if (Extension != null)
	    {
		    remainingTime = Extension.userExtension.finishTime - Helpers.GetCurrentTime();
		    tag = "Extension";
	    }
	    else
	    {
		    remainingTime = Building.userBuilding.finish_time - Helpers.GetCurrentTime();
		    tag = "Building_" + Building.userBuilding.configuration.group_type;
	    }
	    
	    // The price is in diamonds, from the rounded remaining seconds. The lambda holds
	    // everything the purchase changes: finish times, the refresh and retargeting.
	    GameState.Instance.TryToBuy(new List<ItemWithCount> { new ItemWithCount {item_id = ItemConfiguration.ITEM_DIAMONDS, item_count = Helpers.GetSpeedUpCost(Mathf.RoundToInt(remainingTime))} }, "SpeedUp", tag, () =>
	    {
		    if (Building is BedBuilding)
		    {
			    BedBuilding bedBuilding = (BedBuilding) Building;
			    
			    bedBuilding.seed.finishTime = currentTime;
		    }
		    else if (Animal != null)
		    {
			    Animal.userAnimal.finish_time = currentTime;
			    
			    // The bottom panel's animal items are redrawn only while that panel is visible.
			    if (GameManager.instance.GUI.IsPanelVisible("BottomItemsPanel"))
			    {
				    GameManager.instance.GUI.Panels["BottomItemsPanel"]
					    .GetComponent<BottomPanel>()
					    .DrawAnimalsItems();  
			    }
		    }
		    else if (Building is TreeBuilding)
		    {
			    (Building as TreeBuilding).userTree.finishTime = currentTime;
		    }
		    else if (Extension != null)
		    {
			    Extension.userExtension.finishTime = currentTime;
		    }
		    else
		    {
			    Building.userBuilding.finish_time = currentTime;
		    }

		    // After an animal is sped up, the panel moves to the first animal its building's
		    // GetEatingAnimals returns, if there is one.
		    if (Animal != null && Animal.building.GetEatingAnimals().Count > 0)
		    {
			    Init(Animal.building.GetEatingAnimals()[0]);
		    }
		    else if (Building != null && Building is BedBuilding)
		    {
			    Debug.Log((Building as BedBuilding).seed.seedId);
			    
			    // Looks for other growing beds with the same seed, leaving out this bed. If there
			    // are none, the next query takes any other growing bed.
			    List<Building> sameSeedOrOtherBeds = GameManager.instance.location.PlacedBuildings.Values
				    .Where((placedBuilding) => placedBuilding is BedBuilding && Building != placedBuilding && (placedBuilding as BedBuilding).IsGrowing && (placedBuilding as BedBuilding).seed.seedId == (Building as BedBuilding).seed.seedId)
				    .ToList();
			    
			    Debug.Log(sameSeedOrOtherBeds.Count);

			    if (sameSeedOrOtherBeds.Count == 0)
			    {
				    sameSeedOrOtherBeds = GameManager.instance.location.PlacedBuildings.Values.Where((placedBuilding) => placedBuilding is BedBuilding && Building != placedBuilding && (placedBuilding as BedBuilding).IsGrowing).ToList();
			    }
			    
			    Debug.Log(sameSeedOrOtherBeds.Count);
			    
			    if (sameSeedOrOtherBeds.Count > 0)
			    {
				    // Sorting by finish time puts the bed that will finish first at index 0.
				    sameSeedOrOtherBeds = sameSeedOrOtherBeds.OrderBy((seedBuilding => ((BedBuilding)seedBuilding).seed.finishTime)).ToList();

				    Building buildingWithClosetCoords;

				    // Only the first two are compared. A tie there means several beds share the
				    // earliest finish time, and among them the nearest one wins.
				    if (sameSeedOrOtherBeds.Count > 1 && (sameSeedOrOtherBeds[0] as BedBuilding).seed.finishTime == (sameSeedOrOtherBeds[1] as BedBuilding).seed.finishTime)
				    {
					    // More than 1 beds has the same time to grow
					    
					    List<Building> sameFinishTime = sameSeedOrOtherBeds.Where((building) => (building as BedBuilding).seed.finishTime == (sameSeedOrOtherBeds[0] as BedBuilding).seed.finishTime).ToList();
					    
					    // Choose closest by coords
					    buildingWithClosetCoords = sameFinishTime[0];
					    // -1 means no distance has been measured yet.
					    int minCoordSum = -1;

					    foreach (Building same in sameFinishTime)
					    {
						    // Distance is |dx| + |dy| in grid coordinates. From this bed at (5,5),
						    // a bed at (6,8) scores 4 and one at (3,4) scores 3, so (3,4) wins.
						    // Because of the strict < below, an equal score keeps the earlier bed.
						    int coordSum = Mathf.Abs(same.userBuilding.coords_x - Building.userBuilding.coords_x) +
						                   Mathf.Abs(same.userBuilding.coords_y - Building.userBuilding.coords_y);
						    
						    if (minCoordSum == -1 || coordSum < minCoordSum)
						    {
							    minCoordSum = coordSum;
							    buildingWithClosetCoords = same;
						    }
					    }
				    }
				    else
				    {
					    // Choose by earliest finishTime
					    buildingWithClosetCoords = sameSeedOrOtherBeds[0];
				    }

				    // Init moves the panel to the chosen bed, resets its title and refreshes it.
				    Init(buildingWithClosetCoords);
			    }
			    else
			    {
				    Hide(false);   
			    }
		    }
		    else
		    {
			    Hide(false);   
		    }
		    
		    // Runs after every successful speed-up, whichever branch was taken.
		    GameManager.instance.TutorialEngine.Process();
	    }, true, false);
    }
}
