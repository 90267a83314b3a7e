/*
 * Shows a building's six craft slots as clones of hidden template objects and lets the player
 * collect, speed up or buy more slots. Init zooms the camera onto the building and fills the
 * panel; Hide moves the camera back to where Init found it. Button callbacks change the building's
 * craft list or level and then call RedrawContents again, so the panel is always rebuilt from the
 * current data.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class CraftPanel : Panel
{
    GameObject _exampleReadyCraft;
    GameObject _exampleActiveCraft;
    GameObject _examplePauseCraft;
    GameObject _exampleEmptyCraft;
    GameObject _exampleBuyCraft;
    GameObject _exampleBuyLockedCraft;
    /// <summary>
    /// NaN marks that no camera state is remembered. Hide resets the fields to this after each use.
    /// </summary>
    float _rememberedCameraZoom = float.NaN;
    Vector3 _rememberedCameraPosition = Vector3.zero;

    void Awake()
    {
        _animatorPrefix = "Craft";
        // The templates are looked up by name in the scene and hidden, so RedrawContents can clone
        // them and then remove every active child, which are the templates' clones left from
        // before.
        _exampleReadyCraft = GameObject.Find("CraftReady");
        _exampleReadyCraft.SetActive(false);
        _exampleActiveCraft = GameObject.Find("CraftActive");
        _exampleActiveCraft.SetActive(false);
        _examplePauseCraft = GameObject.Find("CraftPaused");
        _examplePauseCraft.SetActive(false);
        _exampleEmptyCraft = GameObject.Find("CraftEmpty");
        _exampleEmptyCraft.SetActive(false);
        _exampleBuyCraft = GameObject.Find("CraftBuy");
        _exampleBuyCraft.SetActive(false);
        _exampleBuyLockedCraft = GameObject.Find("CraftBuyLocked");
        _exampleBuyLockedCraft.SetActive(false);
    }

    override public void Init(Building building)
    {
        base.Init(building);
        // The zoom and position are saved before moving, so Hide can restore the view the player
        // had.
        _rememberedCameraZoom = Camera.main.orthographicSize;
        _rememberedCameraPosition = GameManager.instance.background.transform.localPosition;
        Vector2 position = building.transform.localPosition;
        position.y += 0.36f * building.sizeY / 4; // because corners are not precisly on the edge of immage so we must do small editting
        GameManager.instance.background.MoveToPosition(building.transform.parent.TransformPoint(position), GameManager.instance.background.minZoom); // min zoom
        RedrawContents();
    }

    override public void Hide(bool skipCameraRestoringPositions = false)
    {
        var wasHiding = IsHiding;
        // IsHiding is read before base.Hide runs, so the camera is moved back only on the first
        // Hide call of a close, not again on repeated calls.
        base.Hide(skipCameraRestoringPositions);
        if (!wasHiding && !skipCameraRestoringPositions)
        {
            GameManager.instance.background.MoveToBackgroundPosition(_rememberedCameraPosition, _rememberedCameraZoom);
        }
        if (!float.IsNaN(_rememberedCameraZoom))
        {
            _rememberedCameraZoom = float.NaN;
            _rememberedCameraPosition = Vector3.zero;
        }
    }

    /// <summary>
    /// Slot order for each of the six indices: an existing craft becomes ready if finished, active
    /// if it is the first unfinished one, and paused otherwise. A free index below the building's
    /// slot count is empty. The first index beyond that offers the next-level upgrade, and the rest
    /// are locked. For example, with 3 slots and crafts [finished, running], the panel shows ready,
    /// active, empty, buy, locked, locked.
    /// </summary>
    public void RedrawContents()
    {
        // An inactive panel is left alone. Redraw requests from callbacks made while it is hidden
        // are ignored until the next Init.
        if (!gameObject.activeSelf)
            return;

        if (Building == null)
            return;
        Helpers.RemoveAllInactiveChildren(gameObject);

        int currentTime = Helpers.GetCurrentTime();
        // specific_1 of the building's configuration is used here as the number of craft places it
        // offers.
        int availableCraftsPlacesCount = GameConfiguration.GetBuilding(Building.userBuilding.building_id).specific_1;

        bool hasActiveCraft = false;
        bool hasPlaceForNextCraft = false;
        for (int i = 0; i < 6; i++)
        {
            if (Building.userBuilding.crafts.Count > i)
            {
                UserCraft uc = Building.userBuilding.crafts[i];
                if (uc.finish_time <= currentTime)
                {
                    GameObject readyCraft = Instantiate(_exampleReadyCraft, transform);
                    readyCraft.name = GameConfiguration.GetItem(uc.recipe_id).image + "_ready";
                    readyCraft.SetActive(true);
                    readyCraft.transform.Find("Image").GetComponent<Image>().sprite = GameManager.instance.icons[GameConfiguration.GetItem(uc.recipe_id).image + "_i"];
                    Animator animator = readyCraft.transform.Find("Image").GetComponent<Animator>();
                    if (animator != null)
                        StartCoroutine(AnimateReadyCraft(animator));

                    // The loop index is copied because a C# for-loop variable is shared by every
                    // delegate made in the loop. Without the copy, each button would see the final
                    // value of i.
                    int x = i;
                    readyCraft.GetComponent<Button>().onClick.AddListener(delegate ()
                    {
                        // The recipe is read from the list when the button is clicked, not from
                        // uc, so the click follows the list as it is at that moment.
                        RecipeConfiguration recipe = GameConfiguration.recipeConfiguration.dict[Building.userBuilding.crafts[x].recipe_id];
                        List<RecipeResultConfiguration> recipeReward = GameConfiguration.GetRecipeResult(recipe.id);
                        // The building is captured now, so the removal after collection applies to
                        // this building even if the panel shows another one by then.
                        var finishBuilding = Building.userBuilding;
                        GameState.Instance.TryToCollect(recipeReward, "Craft", 0, delegate ()
                        {
                            FlyingIcon.AnimateIcons(recipeReward, readyCraft.transform);
                            // Removing index x shifts the later crafts down one place. The redraw
                            // that follows rebuilds every slot from the shortened list.
                            finishBuilding.crafts.RemoveAt(x);
                            RedrawContents();
                        });
                    });
                }
                else if (!hasActiveCraft)
                {
                    hasActiveCraft = true;

                    GameObject activeCraft = Instantiate(_exampleActiveCraft, transform);
                    activeCraft.name = GameConfiguration.GetItem(uc.recipe_id).image + "_active";
                    activeCraft.SetActive(true);
                    activeCraft.transform.Find("CraftCounter/Text").GetComponent<CountdownTimer>().finalTime = uc.finish_time;
                    activeCraft.transform.Find("CraftCounter/Text").GetComponent<Text>().text = Helpers.SecondsToHHMMSS(uc.finish_time - currentTime);
                    activeCraft.transform.Find("GreenButton/ButtonTexts/Count").GetComponent<Text>().text = Helpers.GetSpeedUpCost(uc.finish_time - currentTime).ToString();
                    activeCraft.transform.Find("Image").GetComponent<Image>().sprite = GameManager.instance.icons[GameConfiguration.GetItem(uc.recipe_id).image + "_i"];

                    int x = i;
                    activeCraft.transform.Find("GreenButton").GetComponent<Button>().onClick.AddListener(delegate ()
                    {
                        // The remaining time is measured at click time, so the price and the shift
                        // match the moment the player pays.
                        int timeDiff = Building.userBuilding.crafts[x].finish_time - Helpers.GetCurrentTime();
                        GameState.Instance.TryToBuy(Helpers.CrystalsToCost(Helpers.GetSpeedUpCost(timeDiff)), "SpeedUp", "Craft_" + Building.userBuilding.configuration.group_type, delegate ()
                        {
                            Building.userBuilding.crafts[x].finish_time = Helpers.GetCurrentTime();
                            // Every craft from index x onward has its finish time pulled earlier
                            // by the skipped time, so the queue behind it keeps its spacing.
                            for (int j = x; j < Building.userBuilding.crafts.Count; j++)
                                Building.userBuilding.crafts[j].finish_time -= timeDiff;
                            RedrawContents();
                            GameManager.instance.TutorialEngine.Process();
                        });
                    });

                    LayoutRebuilder.ForceRebuildLayoutImmediate(activeCraft.transform.Find("CraftCounter/Text").transform as RectTransform);
                    LayoutRebuilder.ForceRebuildLayoutImmediate(activeCraft.transform.Find("CraftCounter").transform as RectTransform);
                    LayoutRebuilder.ForceRebuildLayoutImmediate(activeCraft.transform.Find("GreenButton/ButtonTexts/Count").transform as RectTransform);
                    LayoutRebuilder.ForceRebuildLayoutImmediate(activeCraft.transform.Find("GreenButton/ButtonTexts").transform as RectTransform);
                    LayoutRebuilder.ForceRebuildLayoutImmediate(activeCraft.transform.Find("GreenButton").transform as RectTransform);
                }
                else
                {
                    GameObject pausedCraft = Instantiate(_examplePauseCraft, transform);
                    pausedCraft.SetActive(true);
                    pausedCraft.transform.Find("Image").GetComponent<Image>().sprite = GameManager.instance.icons[GameConfiguration.GetItem(uc.recipe_id).image + "_i"];
                }
            }
            else if (availableCraftsPlacesCount > i)
            {
                GameObject emptyCraft = Instantiate(_exampleEmptyCraft, transform);
                emptyCraft.name = "empty";
                emptyCraft.SetActive(true);
            }
            // At the last level there is no upgrade to buy, and the remaining slots are locked.
            else if (!hasPlaceForNextCraft && GameConfiguration.GetNextLevelBuilding(GameConfiguration.GetBuilding(Building.userBuilding.building_id)) != null)
            {
                hasPlaceForNextCraft = true;

                // The next level's first cost entry is shown and charged as a crystal price.
                BuildingConfiguration newBuilding = GameConfiguration.GetNextLevelBuilding(GameConfiguration.GetBuilding(Building.userBuilding.building_id));

                GameObject buy = Instantiate(_exampleBuyCraft, transform);
                buy.SetActive(true);
                buy.transform.Find("Buy/Text").GetComponent<Text>().text = newBuilding.cost[0].item_count.ToString();
                buy.GetComponent<Button>().onClick.AddListener(delegate ()
                {
                    GameState.Instance.TryToBuy(Helpers.CrystalsToCost(newBuilding.cost[0].item_count), "Upgrade", Building.userBuilding.building_id.ToString(), delegate ()
                    {
                        // Switching to the next level's id raises specific_1, so the redraw shows
                        // more empty slots.
                        Building.userBuilding.building_id = newBuilding.id;
                        AnalyticsProcessor.TrackBuildingUpgrade(newBuilding.group_type, GameConfiguration.GetBuilding(newBuilding.id).specific_1);
                        RedrawContents();
                    });
                });

                LayoutRebuilder.ForceRebuildLayoutImmediate(buy.transform.Find("Buy/Text").transform as RectTransform);
                LayoutRebuilder.ForceRebuildLayoutImmediate(buy.transform.Find("Buy").transform as RectTransform);
            }
            else
            {
                GameObject buyLocked = Instantiate(_exampleBuyLockedCraft, transform);
                buyLocked.SetActive(true);
            }
        }
    }

    /// <summary>
    /// Holds each ready icon's animation for a random 0–2 seconds so several ready crafts do not
    /// pulse in step.
    /// </summary>
    System.Collections.IEnumerator AnimateReadyCraft(Animator animator)
    {
        animator.speed = 0;
        yield return new WaitForSeconds(UnityEngine.Random.Range(0.0f, 2.0f));
        // The clone may have been destroyed by a redraw during the wait. A destroyed Unity object
        // compares equal to null, so it is skipped.
        if (animator != null)
        {
            animator.speed = 1;
        }
    }
}
