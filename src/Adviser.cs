/*
 * Picks one piece of advice at a time from the farm state, cycling through seven advice types in a
 * fixed order. GetAdvice resumes after the type it returned last and asks GetAdviceWithType for
 * each type in turn. It stops at the first type that applies, or after one full circle. Each type
 * has a helper that scans game state for a candidate, such as a fat animal, a ready craft or an
 * empty bed. The result is wrapped in an AdviceHolder together with its scene building, and the
 * holder builds the localized message.
 */
using SmartLocalization;
using System.Collections.Generic;
using UnityEngine;

public class Adviser
{
    public enum AdviceType
    {
        Finalize,
        BuildBed,
        GetAnimal,
        GetProduct,
        UpdateWarehouse,
        PlantBed,
        GetCrop
    }

    private GameState _gameState;
    private GameManager _gameManager;

    /// <summary>
    /// Index into _adviceTypes of the last type returned. It starts at -1 so that the first scan
    /// begins at index 0.
    /// </summary>
    private int _lastAdviceIndex = -1;
    private List<AdviceType> _adviceTypes = new List<AdviceType>()
    {
        AdviceType.Finalize,
        AdviceType.BuildBed,
        AdviceType.GetAnimal,
        AdviceType.GetProduct,
        AdviceType.UpdateWarehouse,
        AdviceType.PlantBed,
        AdviceType.GetCrop
    };

    public Adviser(GameState gameState, GameManager gameManager)
    {
        _gameState = gameState;
        _gameManager = gameManager;
    }

    public AdviceHolder GetAdvice()
    {
        AdviceHolder nextAdvice = null;
        
        // Example: if the last type was GetAnimal (2) and only Finalize applies, this call checks
        // indexes 3, 4, 5 and 6, then returns Finalize at 0.
        int currentAdviceIndex = _lastAdviceIndex;

        do
        {
            // Starts after the last shown type; if nothing applies, the loop stops after one full
            // circle (on the first call, -1, at the last type) and returns null.
            currentAdviceIndex = (currentAdviceIndex + 1) % _adviceTypes.Count;
            nextAdvice = GetAdviceWithType(_adviceTypes[currentAdviceIndex]);
            if (nextAdvice != null)
            {
                break;
            }
        }
        while (currentAdviceIndex != (_lastAdviceIndex + _adviceTypes.Count) % _adviceTypes.Count);

        // When nothing matched, the loop ends on the previous index, with -1 turned into 6, so the
        // next call starts from the same place.
        _lastAdviceIndex = currentAdviceIndex;

        return nextAdvice;
    }

    private AdviceHolder GetAdviceWithType(AdviceType adviceType)
    {
        switch (adviceType)
        {
            case AdviceType.Finalize:
                UserBuilding finalizableBuilding = GetFinalizableBuilding();
                if (finalizableBuilding == null)
                {
                    return null;
                }
                // A finalizable building with no scene building falls through to null.
                Building finalizableLocationBuilding = _gameManager.location.GetBuildingWithUserBuilding(finalizableBuilding);
                if (finalizableLocationBuilding != null)
                {
                    return new AdviceHolder(AdviceType.Finalize, finalizableLocationBuilding); 
                }
                break;
            case AdviceType.BuildBed:
                if (HasBedsCanBuild())
                {
                    return new AdviceHolder(AdviceType.BuildBed);
                }
                break;
            case AdviceType.GetAnimal:
                UserAnimal fatAnimal = GetFatAnimal();
                if (fatAnimal == null)
                {
                    return null;
                }
                // The animal's city_building_id must be a key in buildingsHolder.dict, because the
                // indexer throws for a missing key.
                UserBuilding fatAnimalBuilding = _gameState.buildingsHolder.dict[fatAnimal.city_building_id];
                Building fatAnimalLocationBuilding = _gameManager.location.GetBuildingWithUserBuilding(fatAnimalBuilding);
                if (fatAnimalLocationBuilding != null)
                {
                    return new AdviceHolder(AdviceType.GetAnimal, fatAnimalLocationBuilding);
                }
                break;
            case AdviceType.GetProduct:
                UserBuilding productBuilding = GetReadyProductBuilding();
                if (productBuilding == null)
                {
                    return null;
                }
                Building productLocationBuilding = _gameManager.location.GetBuildingWithUserBuilding(productBuilding);
                return new AdviceHolder(AdviceType.GetProduct, productLocationBuilding);
            case AdviceType.UpdateWarehouse:
                if (HasFullWarehouse())
                {
                    // Only the first warehouse is used, here and in HasFullWarehouse, so at least
                    // one warehouse must exist.
                    UserBuilding warehouseBuilding = _gameState.GetBuildingsByType(BuildingConfiguration.BUILDING_TYPE_WAREHOUSE)[0];
                    Building locationWarehouseBuilding = _gameManager.location.GetBuildingWithUserBuilding(warehouseBuilding);
                    return new AdviceHolder(AdviceType.UpdateWarehouse, locationWarehouseBuilding);
                }
                break;
            case AdviceType.PlantBed:
                Building freeBed = GetFreeBed();
                if (freeBed != null)
                {
                    return new AdviceHolder(AdviceType.PlantBed, freeBed);
                }
                break;
            case AdviceType.GetCrop:
                Building readyBed = GetReadyBed();
                if (readyBed != null)
                {
                    return new AdviceHolder(AdviceType.GetCrop, readyBed);
                }
                break;
        }
        return null;
    }

    private UserBuilding GetFinalizableBuilding()
    {
        // The first match in list order wins, so earlier buildings are always advised before later
        // ones.
        foreach (UserBuilding building in _gameState.buildingsHolder.list)
        {
            if (!building.Finalized && building.CanFinalize)
            {
                return building;
            }
        }

        return null;
    }

    private bool HasBedsCanBuild()
    {
        LevelConfiguration levelConfiguration = LevelConfiguration.getCurrentLevelConfiguration();
        int currentBedsCount = _gameState.GetBuildingsByGroupType(BuildingConfiguration.BUILDING_GROUP_TYPE_BED).Count;
        // For example, 6 beds against a max_beds of 8 yields BuildBed advice.
        return currentBedsCount < levelConfiguration.max_beds;
    }

    private UserAnimal GetFatAnimal()
    {
        foreach (UserAnimal animal in _gameState.animalsHolder.list)
        {
            if (animal.isFat)
            {
                return animal;
            }
        }
        return null;
    }

    private UserBuilding GetReadyProductBuilding()
    {
        foreach (UserBuilding building in _gameState.buildingsHolder.list)
        {
            foreach (UserCraft craft in building.crafts)
            {
                if (craft.IsReady)
                {
                    return building;
                }
            }
        }
        return null;
    }

    private bool HasFullWarehouse()
    {
        // specific_1 of the first warehouse's configuration is the limit compared with the
        // valuable item count. With a limit of 50 and 48 items, the gap of 2 is within 3, so the
        // warehouse counts as full.
        float additional = GameConfiguration.GetBuilding(GameState.Instance.GetBuildingsByType(BuildingConfiguration.BUILDING_TYPE_WAREHOUSE)[0].building_id).specific_1;
        float sum = GameState.Instance.GetValuableItemsCount();

        return (additional - sum) <= 3;
    }

    private Building GetFreeBed()
    {
        List<UserBuilding> userBeds = _gameState.GetBuildingsByGroupType(BuildingConfiguration.BUILDING_GROUP_TYPE_BED);
        foreach (UserBuilding userBed in userBeds)
        {
            // Each bed user building is expected to resolve to a BedBuilding in the scene.
            BedBuilding bed = _gameManager.location.GetBuildingWithUserBuilding(userBed) as BedBuilding;
            if (!bed.HasSeed)
            {
                return bed;
            }
        }
        return null;
    }

    private Building GetReadyBed()
    {
        List<UserBuilding> userBeds = _gameState.GetBuildingsByGroupType(BuildingConfiguration.BUILDING_GROUP_TYPE_BED);
        foreach (UserBuilding userBed in userBeds)
        {
            BedBuilding bed = _gameManager.location.GetBuildingWithUserBuilding(userBed) as BedBuilding;
            if (bed.IsReady)
            {
                return bed;
            }
        }
        return null;
    }

    public class AdviceHolder
    {
        public AdviceType adviceType;
        public Building adviceBuilding;
        public string adviceMessage;

        /// <summary>
        /// The message is resolved once, at construction. adviceBuilding is set before that because
        /// GetAnimal advice reads its sub type.
        /// </summary>
        public AdviceHolder(AdviceType adviceType, Building adviceBuilding = null)
        {
            this.adviceType = adviceType;
            this.adviceBuilding = adviceBuilding;
            this.adviceMessage = GetAdviceMessage();
        }

        private string GetAdviceMessage()
        {
            switch (adviceType)
            {
                case AdviceType.Finalize:
                    return LanguageManager.Instance.GetTextValue("advicePopup_everythingIsReady");
                case AdviceType.BuildBed:
                    return LanguageManager.Instance.GetTextValue("advicePopup_moreBeds");
                case AdviceType.GetAnimal:
                    // The animal advice text follows the building sub type. Any other sub type
                    // breaks out of the switch and yields the empty message.
                    switch (adviceBuilding.userBuilding.configuration.sub_type)
                    {
                        case BuildingConfiguration.BUILDING_SUBTYPE_COOP:
                            return LanguageManager.Instance.GetTextValue("advicePopup_takeEgg");
                        case BuildingConfiguration.BUILDING_SUBTYPE_COWSHED:
                            return LanguageManager.Instance.GetTextValue("advicePopup_takeMilk");
                        case BuildingConfiguration.BUILDING_SUBTYPE_PIGSTY:
                            return LanguageManager.Instance.GetTextValue("advicePopup_takeBacon");
                        case BuildingConfiguration.BUILDING_SUBTYPE_FOLD:
                            return LanguageManager.Instance.GetTextValue("advicePopup_takeWool");
                    }
                    break;
                case AdviceType.GetProduct:
                    return LanguageManager.Instance.GetTextValue("advicePopup_craftIsReady");
                case AdviceType.UpdateWarehouse:
                    return LanguageManager.Instance.GetTextValue("advicePopup_warehouseIsFull");
                case AdviceType.PlantBed:
                    return LanguageManager.Instance.GetTextValue("advicePopup_canPlant");
                case AdviceType.GetCrop:
                    return LanguageManager.Instance.GetTextValue("advicePopup_timeToHarvest");
            }

            return string.Empty;
        }
    }
}
