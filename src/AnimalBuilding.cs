/*
 * Manages the animals kept in one building. It spawns an Animal object for each stored or newly
 * bought animal, places each in a fixed slot under a container, and adds its renderers to the
 * building's depth sorting. A click gets advice and opens the bottom panel, whose buy action
 * charges the configured cost and then calls addAnimal. Unless the speed-up panel is already open,
 * the click also shows that panel for the eating animal that finishes soonest. On creation,
 * updateBuilding reloads saved animals from GameState through the same addAnimal path.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Linq;

public class AnimalBuilding : Building {
    
    public List<Animal> animals;
    public GameObject animalContainer;

    /// <summary>
    /// Local slot positions under animalContainer. The animal added when the building already holds
    /// n animals takes entry n, so the six entries bound how many animals can be placed.
    /// </summary>
    private static List<Vector2> positions = new List<Vector2> { 
        new Vector2(0.9f, -0.4f),
        new Vector2(1.8f, 0.1f),
        new Vector2(0.9f, 0.5f),
        new Vector2(-0.9f, -0.4f),
        new Vector2(0.1f, -0.8f),
        new Vector2(-0.1f, 0.1f)
    };

    public override void OnClick(bool fromSwype = false, string swypeType = "", int swypeItemId = 0) {
        base.OnClick(fromSwype, swypeType, swypeItemId);

        GameManager.instance.AdviceManager.TakeAdvice(Adviser.AdviceType.GetAnimal, userBuilding.id);

        GameManager.instance.GUI.ShowBottomPanelForCropsAndAnimals(this, string.Empty, delegate {
            // The buy action only runs while there are fewer animals than the configured limit.
            // The purchase callback passes cost into addAnimal so the spent resources animate from
            // the new animal.
            if(animals.Count < animalLimit) {
                List<AnimalCostConfiguration> cost = GameConfiguration.GetAnimalCost(AnimalConfiguration.buildingAnimal[userBuilding.configuration.sub_type], userBuilding.configuration.sub_type);

                GameState.Instance.TryToBuy(cost, "Animal", AnimalConfiguration.buildingAnimal[userBuilding.configuration.sub_type].ToString(), delegate {
                    addAnimal(null, cost);
                    AnalyticsProcessor.TrackAnimalBuy(AnimalConfiguration.buildingAnimal[userBuilding.configuration.sub_type], GameState.Instance.getUserAnimals(userBuilding.id).Count);
                }, true, false);
            }
        });

        // Picks the eating animal with the smallest remaining time (finish_time minus now). For
        // example, remaining times 40 and 15 select the second animal. The value -1 marks that no
        // animal has been checked yet, so the first animal always sets the starting minimum.
        if (!GameManager.instance.GUI.IsPanelVisible("SpeedUpPanel")) {
            List<Animal> eatingAnimals = GetEatingAnimals();

            if(eatingAnimals.Count > 0) {
                int currentTime = Helpers.GetCurrentTime();

                int minimumTime = -1;
                Animal timedAnimal = eatingAnimals[0];

                foreach (var eatingAnimal in eatingAnimals) {
                    if(minimumTime == -1 || eatingAnimal.userAnimal.finish_time - currentTime < minimumTime) {
                        minimumTime = eatingAnimal.userAnimal.finish_time - currentTime;
                        timedAnimal = eatingAnimal;
                    }
                }

                GameManager.instance.GUI.ShowSpeedUpPanel(timedAnimal);
            }
        }
    }
    
    /// <summary>
    /// Spawns and registers one animal. When userAnimal is null, a new record is built from
    /// configuration and added to GameState; otherwise the saved record is reused, as
    /// updateBuilding does on load. The slot index is the current animal count, so the object has
    /// to be positioned before it is appended to animals.
    /// </summary>
    public void addAnimal(UserAnimal userAnimal = null, List<AnimalCostConfiguration> cost = null) {
        BuildingConfiguration building = GameConfiguration.GetBuilding(userBuilding.building_id);
		AnimalConfiguration animalConf = GameConfiguration.GetAnimal(AnimalConfiguration.buildingAnimal[building.sub_type]);
        String animalImage = animalConf.image;
        GameObject animalObject = Instantiate(GameManager.instance.animals[animalImage]);
        animalObject.transform.parent = animalContainer.transform;
		animalObject.transform.localPosition = positions[animals.Count];
		if (userAnimal == null) {
			userAnimal = new UserAnimal(animalConf, this);
			GameState.Instance.animalsHolder.add(userAnimal);
		}

		Animal animal = animalObject.GetComponent<Animal>();
        // Each spawned animal, new or loaded, is set to the HUNGRY visual state here.
        animal.setState(Animal.HUNGRY);
        animal.userAnimal = userAnimal;
		animal.name = userAnimal.id + " " + animalConf.image;

        animals.Add(animal);
        animal.building = this;

		// All three state renderers join the building's DepthPositioner, so they sort with the
		// building and are mirrored by updateRotation. updatePositions recomputes the order before
		// the animal adjusts its own depth.
		DepthPositioner dp = GetComponent<DepthPositioner>();
		dp.innerRenderers.Add(animal.normal);
		dp.innerRenderers.Add(animal.fat);
		dp.innerRenderers.Add(animal.hungry);
		dp.updatePositions();
        animal.UpdateAnimalDepth();

        if (cost != null) {
            DecreasingIcon.AnimateIcons<AnimalCostConfiguration>(cost, animalObject.transform);
        }
    }

    /// <summary>
    /// Maximum animal count, read from the building configuration's specific_1 on every access.
    /// </summary>
    public int animalLimit {
        get {
            BuildingConfiguration building = GameConfiguration.GetBuilding(userBuilding.building_id);
            return building.specific_1;
        }
    }

    /// <summary>
    /// Each of these filters builds a new list on every call from flags on the animals' userAnimal
    /// records.
    /// </summary>
    public List<Animal> GetHungryAnimals() {
        return animals.Where(animal => animal.userAnimal.isHungry).ToList();
    }

    public List<Animal> GetFatAnimals() {
        return animals.Where(animal => animal.userAnimal.isFat).ToList();
    }

    public List<Animal> GetEatingAnimals() {
        return animals.Where(animal => animal.userAnimal.isEating).ToList();
    }

    /// <summary>
    /// base.updateBuilding is called without onCreate, so the base only reapplies rotation. Saved
    /// animals are spawned only on creation, because calling addAnimal again would duplicate them.
    /// </summary>
    public override void updateBuilding(bool onCreate = false) {
        base.updateBuilding();
        
        if (!onCreate) return;
        List<UserAnimal> userAnimals = GameState.Instance.getUserAnimals(userBuilding.id);
        foreach (UserAnimal userAnimal in userAnimals) {
            addAnimal(userAnimal);
        }
    }

    /// <summary>
    /// Reports whether any non-walking animal lies within 0.4 local units of position. For example,
    /// an idle animal at (0.9, -0.4) blocks (1.1, -0.4), which is 0.2 away.
    /// </summary>
    public bool HasAnimalNearPosition(Vector2 position) {
        foreach (var animal in animals) {
            if(!animal.isWalking && Vector2.Distance((Vector2)animal.transform.localPosition, position) < 0.4f) {
                return true;
            }
        }

        return false;
    }
}
