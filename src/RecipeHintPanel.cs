/*
 * Fills a hint popup for one item that a building offers: its name, its time, how many are stored,
 * and a row of cost cells cloned from hidden template children. Awake caches the child objects and
 * deactivates the templates; Init clears the cells from the previous call, then branches on the
 * configuration type (recipe, seed, animal) or, for plain items, on the building type (animal
 * building, trash, mine). A cost cell is cloned from a red template when stock is short and from a
 * green one when it is enough, and a restriction template shows a single message in place of the
 * costs.
 */
using System.Collections.Generic;
using System.Linq;
using SmartLocalization;
using UnityEngine;
using UnityEngine.UI;

public class RecipeHintPanel : MonoBehaviour
{
    GameObject _itemName;
    GameObject _itemClock;
    GameObject _itemTime;
    GameObject _itemCount;
    GameObject _itemsContainer;

    GameObject _exampleRedComponent;
    GameObject _exampleGreenComponent;
    GameObject _exampleFreeComponent;
    GameObject _exampleRestrictionComponent;

    GameObject _mineItemsContainer;
    GameObject _exampleMineItem;

    /// <summary>
    /// The paths must exist under this object, or the .gameObject access throws a
    /// NullReferenceException; templates are deactivated so that Init can tell them apart from
    /// clones by their active flag.
    /// </summary>
    void Awake()
    {
        _itemName = transform.Find("ItemName").gameObject;
        _itemClock = transform.Find("Clock").gameObject;
        _itemTime = transform.Find("Clock/Time").gameObject;
        _itemCount = transform.Find("InStorageCounter").gameObject;
        _itemsContainer = transform.Find("RecipeItems").gameObject;
        _mineItemsContainer = transform.Find("MineItems").gameObject;

        _exampleMineItem = transform.Find("MineItems/Item1").gameObject;
        // Item1 stays under MineItems as the hidden template for reward icons.
        _exampleMineItem.SetActive(false);

        _exampleRedComponent = transform.Find("RecipeItems/ItemNo").gameObject;
        _exampleRedComponent.SetActive(false);

        _exampleGreenComponent = transform.Find("RecipeItems/ItemYes").gameObject;
        _exampleGreenComponent.SetActive(false);

        _exampleFreeComponent = transform.Find("RecipeItems/ItemFree").gameObject;
        _exampleFreeComponent.SetActive(false);

        _exampleRestrictionComponent = transform.Find("RecipeItems/ItemRestriction").gameObject;
        _exampleRestrictionComponent.SetActive(false);
    }

    public void Init(object itemConfiguration, Building building)
    {
        gameObject.SetActive(true);

        // Only active children are destroyed, which spares the four inactive templates in the same
        // container; every clone is activated when it is made, so all earlier cells match. Destroy
        // takes effect at the end of the frame, so old cells still exist for the rest of this
        // call.
        foreach (Transform child in _itemsContainer.transform)
        {
            if (child.gameObject.activeSelf)
            {
                Destroy(child.gameObject);
            }
        }

        var heroLevel = GameState.Instance.getUserLevel();

        // Each call starts with the mine list hidden and the cost list shown. If the configuration
        // matches no branch, the panel is shown with its cells cleared and with the name, time and
        // counter left from the previous call.
        _mineItemsContainer.SetActive(false);
        _itemsContainer.SetActive(true);

        if (itemConfiguration is RecipeConfiguration)
        {
            _itemName.GetComponent<Text>().text = GameConfiguration.GetTranslation(GameConfiguration.GetItem(((RecipeConfiguration)itemConfiguration).id).name);

            // A recipe above the hero level hides time and stock and shows one restriction cell:
            // the level-needed text, a space, then the required level.
            if (((RecipeConfiguration)itemConfiguration).user_level > heroLevel)
            { 
                _itemClock.SetActive(false);
                _itemTime.SetActive(false);
                _itemCount.SetActive(false);

                GameObject restriction = GameObject.Instantiate(_exampleRestrictionComponent, _itemsContainer.transform);
                restriction.SetActive(true);
                restriction.transform.Find("Text").GetComponent<Text>().text = LanguageManager.Instance.GetTextValue("items_panel_level_needed")
                    + " " + ((RecipeConfiguration)itemConfiguration).user_level;
            }
            else
            {
                // Time
                _itemClock.SetActive(true);
                _itemTime.SetActive(true);
                _itemTime.GetComponent<Text>().text = Helpers.SecondsToHHMMSS(((RecipeConfiguration)itemConfiguration).time);

                // Storage
                _itemCount.SetActive(true);
                _itemCount.transform.Find("Count").GetComponent<Text>().text = LanguageManager.Instance.GetTextValue("items_panel_at_warehouse") + " ";
                _itemCount.GetComponent<Text>().text = GameState.Instance.getItemCount(((RecipeConfiguration)itemConfiguration).id).ToString();

                // Ingredients
                var ingredients = GameConfiguration.GetRecipeCost(((RecipeConfiguration)itemConfiguration).id);
                // One cell per ingredient; unlike the seed branch there is no free case, so a need
                // of zero is met by any non-negative stock and gets a green cell.
                for (int i = 0; i < ingredients.Count; i++)
                {
                    int have = GameState.Instance.getItemCount(ingredients[i].item_id);
                    GameObject component;

                    // Red when stock is below need: a need of 3 with 2 stored gives a red cell
                    // showing 3 and 2; 3 or more stored gives green.
                    if (have < ingredients[i].item_count)
                    {
                        component = GameObject.Instantiate(_exampleRedComponent, _itemsContainer.transform);
                    }
                    else
                    {
                        component = GameObject.Instantiate(_exampleGreenComponent, _itemsContainer.transform);
                    }
                    component.SetActive(true);
                    // Recipe icons use the item's image name plus "_i", while the seed, animal and
                    // mine branches use the item's iconName; either key must be present in
                    // GameManager.instance.icons.
                    component.transform.Find("Image").GetComponent<Image>().sprite = GameManager.instance.icons[GameConfiguration.GetItem(ingredients[i].item_id).image + "_i"];
                    component.transform.Find("ItemCounter/Need").GetComponent<Text>().text = ingredients[i].item_count.ToString();
                    component.transform.Find("ItemCounter/Have").GetComponent<Text>().text = have.ToString();

                    // Need and Have are rebuilt before their parent ItemCounter so the parent's
                    // layout is computed from their new text sizes in this same frame.
                    LayoutRebuilder.ForceRebuildLayoutImmediate(component.transform.Find("ItemCounter/Need").transform as RectTransform);
                    LayoutRebuilder.ForceRebuildLayoutImmediate(component.transform.Find("ItemCounter/Have").transform as RectTransform);
                    LayoutRebuilder.ForceRebuildLayoutImmediate(component.transform.Find("ItemCounter").transform as RectTransform);
                }
            }
        }
        else if (itemConfiguration is SeedConfiguration)
        {
            _itemName.GetComponent<Text>().text = GameConfiguration.GetTranslation(GameConfiguration.GetItem(((SeedConfiguration)itemConfiguration).id).name);

            // The seed branch follows the recipe branch, with grow_time as the time and the seed
            // cost list as the costs.
            if (((SeedConfiguration)itemConfiguration).user_level > heroLevel)
            {
                _itemClock.SetActive(false);
                _itemTime.SetActive(false);
                _itemCount.SetActive(false);

                GameObject restriction = GameObject.Instantiate(_exampleRestrictionComponent, _itemsContainer.transform);
                restriction.SetActive(true);
                restriction.transform.Find("Text").GetComponent<Text>().text = LanguageManager.Instance.GetTextValue("items_panel_level_needed") 
                    + " " + ((SeedConfiguration)itemConfiguration).user_level;
            }
            else
            {
                // Time
                _itemClock.SetActive(true);
                _itemTime.SetActive(true);
                _itemTime.GetComponent<Text>().text = Helpers.SecondsToHHMMSS(((SeedConfiguration)itemConfiguration).grow_time);

                // Storage
                _itemCount.SetActive(true);
                _itemCount.transform.Find("Count").GetComponent<Text>().text = LanguageManager.Instance.GetTextValue("items_panel_at_warehouse") + " ";
                _itemCount.GetComponent<Text>().text = GameState.Instance.getItemCount(((SeedConfiguration)itemConfiguration).id).ToString();

                // Ingredients
                List<SeedCostConfiguration> costs = GameConfiguration.GetSeedCost(((SeedConfiguration)itemConfiguration).id);
                for (int i = 0; i < costs.Count; i++)
                {
                    int have = GameState.Instance.getItemCount(costs[i].item_id);

                    // A cost of zero gets only the free template, with no icon or numbers.
                    if (costs[i].item_count == 0)
                    {
                        GameObject componentFree = GameObject.Instantiate(_exampleFreeComponent, _itemsContainer.transform);
                        componentFree.SetActive(true);
                    }
                    else
                    {
                        GameObject component;

                        if (have < costs[i].item_count)
                        {
                            component = GameObject.Instantiate(_exampleRedComponent, _itemsContainer.transform);
                        }
                        else
                        {
                            component = GameObject.Instantiate(_exampleGreenComponent, _itemsContainer.transform);
                        }
                        component.SetActive(true);

                        // Seed cells show only the needed count: Have and Divider are hidden,
                        // though Have still gets the stock text and still takes part in the layout
                        // rebuild.
                        component.transform.Find("ItemCounter/Have").gameObject.SetActive(false);
                        component.transform.Find("ItemCounter/Divider").gameObject.SetActive(false);
                        component.transform.Find("Image").GetComponent<Image>().sprite = GameManager.instance.icons[GameConfiguration.GetItem(costs[i].item_id).iconName];
                        component.transform.Find("ItemCounter/Need").GetComponent<Text>().text = costs[i].item_count.ToString();
                        component.transform.Find("ItemCounter/Have").GetComponent<Text>().text = have.ToString();

                        LayoutRebuilder.ForceRebuildLayoutImmediate(component.transform.Find("ItemCounter/Need").transform as RectTransform);
                        LayoutRebuilder.ForceRebuildLayoutImmediate(component.transform.Find("ItemCounter/Have").transform as RectTransform);
                        LayoutRebuilder.ForceRebuildLayoutImmediate(component.transform.Find("ItemCounter").transform as RectTransform);
                    }
                }
            }
        }
        else if (itemConfiguration is AnimalConfiguration)
        {
            _itemName.GetComponent<Text>().text = GameConfiguration.GetTranslation(((AnimalConfiguration)itemConfiguration).name);

            // The explicit cast throws InvalidCastException if an animal configuration arrives
            // with a building that is not an AnimalBuilding.
            AnimalBuilding animalBuilding = (AnimalBuilding)building;
            // Full house: with a limit of 4 and 4 animals the hint shows only the max-animals
            // message; with 3 it shows the purchase time and costs.
            if (animalBuilding.animals.Count >= animalBuilding.animalLimit)
            {
                _itemClock.SetActive(false);
                _itemTime.SetActive(false);
                _itemCount.SetActive(false);

                GameObject restriction = GameObject.Instantiate(_exampleRestrictionComponent, _itemsContainer.transform);
                restriction.SetActive(true);
                restriction.transform.Find("Text").GetComponent<Text>().text = LanguageManager.Instance.GetTextValue("items_panel_max_animals");
            }
            else
            {
                // Time
                _itemClock.SetActive(true);
                _itemTime.SetActive(true);
                _itemTime.GetComponent<Text>().text = Helpers.SecondsToHHMMSS(((AnimalConfiguration)itemConfiguration).time);

                // Storage
                _itemCount.SetActive(true);
                _itemCount.transform.Find("Count").GetComponent<Text>().text = LanguageManager.Instance.GetTextValue("items_panel_at_animal_house") + " ";
                // Here the counter shows how many animals the building holds, under the
                // animal-house label, not a warehouse count.
                _itemCount.GetComponent<Text>().text = animalBuilding.animals.Count.ToString();

                // Ingredients
                var ingredients = GameConfiguration.GetAnimalCost(((AnimalConfiguration)itemConfiguration).id, building.userBuilding.configuration.sub_type);
                // Costs are looked up by animal id together with the building's sub_type.
                for (int i = 0; i < ingredients.Count; i++)
                {
                    int have = GameState.Instance.getItemCount(ingredients[i].item_id);
                    GameObject component;

                    if (have < ingredients[i].item_count)
                    {
                        component = GameObject.Instantiate(_exampleRedComponent, _itemsContainer.transform);
                    }
                    else
                    {
                        component = GameObject.Instantiate(_exampleGreenComponent, _itemsContainer.transform);
                    }
                    component.SetActive(true);
                    component.transform.Find("Image").GetComponent<Image>().sprite = GameManager.instance.icons[GameConfiguration.GetItem(ingredients[i].item_id).iconName];
                    component.transform.Find("ItemCounter/Need").GetComponent<Text>().text = ingredients[i].item_count.ToString();
                    component.transform.Find("ItemCounter/Have").GetComponent<Text>().text = have.ToString();

                    LayoutRebuilder.ForceRebuildLayoutImmediate(component.transform.Find("ItemCounter/Need").transform as RectTransform);
                    LayoutRebuilder.ForceRebuildLayoutImmediate(component.transform.Find("ItemCounter/Have").transform as RectTransform);
                    LayoutRebuilder.ForceRebuildLayoutImmediate(component.transform.Find("ItemCounter").transform as RectTransform);
                }
            }
        }
        else if (itemConfiguration is ItemConfiguration && building is AnimalBuilding)
        {
            _itemName.GetComponent<Text>().text = GameConfiguration.GetTranslation(((ItemConfiguration)itemConfiguration).name);
            AnimalBuilding animalBuilding = (AnimalBuilding)building;

            // Time
            _itemClock.SetActive(true);
            _itemTime.SetActive(true);
            // The time shown belongs to the animal mapped to this building's sub_type through
            // AnimalConfiguration.buildingAnimal, not to the item itself.
            _itemTime.GetComponent<Text>().text = Helpers.SecondsToHHMMSS(GameConfiguration.GetAnimal(AnimalConfiguration.buildingAnimal[building.userBuilding.configuration.sub_type]).time);

            // Storage
            _itemCount.SetActive(true);
            _itemCount.transform.Find("Count").GetComponent<Text>().text = LanguageManager.Instance.GetTextValue("items_panel_at_warehouse") + " ";
           
            _itemCount.GetComponent<Text>().text = GameState.Instance.getItemCount(((ItemConfiguration)itemConfiguration).id).ToString();
            
            // The restriction template carries a hint here: the drag-to-animal text when
            // GetHungryAnimals returns any animal, otherwise the no-animals-to-feed text.
            GameObject animalNotNeededComponent = GameObject.Instantiate(_exampleRestrictionComponent, _itemsContainer.transform);
            animalNotNeededComponent.SetActive(true);
            if (animalBuilding.GetHungryAnimals().Count > 0)
            {
                animalNotNeededComponent.transform.Find("Text").GetComponent<Text>().text = LanguageManager.Instance.GetTextValue("items_panel_drag_to_animal");
            }
            else {
                animalNotNeededComponent.transform.Find("Text").GetComponent<Text>().text = LanguageManager.Instance.GetTextValue("items_panel_no_animals_to_feed");
            }

        } else if (itemConfiguration is ItemConfiguration && building is TrashBuilding)
        {
            _itemName.GetComponent<Text>().text = GameConfiguration.GetTranslation(((ItemConfiguration)itemConfiguration).name);

            // Trash items have no time; the panel shows the stored count and one drag-to-trash
            // message.
            _itemClock.SetActive(false);
            _itemTime.SetActive(false);

            _itemCount.SetActive(true);
            _itemCount.transform.Find("Count").GetComponent<Text>().text = LanguageManager.Instance.GetTextValue("items_panel_at_warehouse") + " ";

            _itemCount.GetComponent<Text>().text = GameState.Instance.getItemCount(((ItemConfiguration)itemConfiguration).id).ToString();

            // Restriction
            GameObject restriction = GameObject.Instantiate(_exampleRestrictionComponent, _itemsContainer.transform);
            restriction.SetActive(true);
            restriction.transform.Find("Text").GetComponent<Text>().text = LanguageManager.Instance.GetTextValue("items_panel_drag_to_trash");
        }
        else if (itemConfiguration is ItemConfiguration && building is MineBuilding)
        {
            _itemName.GetComponent<Text>().text = GameConfiguration.GetTranslation(((ItemConfiguration)itemConfiguration).name);

            _itemClock.SetActive(false);
            _itemTime.SetActive(false);
            _itemCount.SetActive(false);

            // Reward icons go into the separate mine container; the cost container stays active
            // but holds no cells after the clearing above.
            _mineItemsContainer.SetActive(true);

            _mineItemsContainer.transform.Find("Text").gameObject.SetActive(false);

            Helpers.RemoveAllInactiveChildren(_mineItemsContainer);
            _mineItemsContainer.transform.Find("Text").gameObject.SetActive(true);

            // Takes every mine reward entry whose cost_item_id equals this item's id, in
            // configuration order.
            var mineRewards = GameConfiguration.mineRewardConfiguration.list.Where(mineReward => mineReward.cost_item_id == ((ItemConfiguration)itemConfiguration).id).ToList();
            for (int i = 0; i < mineRewards.Count; i++)
            {
                // Entries whose reward is ItemConfiguration.ITEM_DIAMONDS get no icon; with three
                // matching entries, one of them diamonds, two icons appear.
                if (mineRewards[i].item_id == ItemConfiguration.ITEM_DIAMONDS)
                    continue;
                GameObject component = GameObject.Instantiate(_exampleMineItem, _mineItemsContainer.transform);
                component.SetActive(true);
                component.GetComponent<Image>().sprite = GameManager.instance.icons[GameConfiguration.GetItem(mineRewards[i].item_id).iconName];
                // Each icon object is named after the cost item's iconName, not the reward's, so
                // all icons from one call share one name.
                component.name = ((ItemConfiguration)itemConfiguration).iconName;
            }
        }
    }
}
