/*
 * Runs a crafting building's queue of timed crafts. The crafts are kept in userBuilding.crafts,
 * and each entry has start and finish times on the clock returned by Helpers.GetCurrentTime. Start
 * and StartCraft set the isCrafting flag and loop the Spine "animation" track. Update rechecks the
 * queue every frame, resets the skeleton once no craft is still running, and shows or hides the
 * zzz indicator. UpdateReadyCraftIndicator keeps a floating UI panel of finished-craft icons over
 * the building. OnClick builds this building's recipe list and opens the craft menu, and a
 * successful purchase from that menu ends in StartCraft.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SmartLocalization;
using Spine.Unity;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class CraftBuilding : Building
{
    /// <summary>
    /// True while at least one craft has a finish_time later than now. Start and StartCraft set it
    /// and Update clears it. StartCraft reads it to decide whether a new craft is queued behind the
    /// existing ones.
    /// </summary>
    bool isCrafting = false;
    /// <summary>
    /// Created on first use by SetZzzIndicator and parented to this building.
    /// </summary>
    ZzzIndicator zzzIndicator;

    /// <summary>
    /// Floating panel of finished-craft icons, or null when none is shown;
    /// UpdateReadyCraftIndicator both creates and destroys it.
    /// </summary>
    private GameObject _readyCraftIndicator;

    public override void Start()
    {
        base.Start();

        // After loading, one unfinished craft is enough to resume the working animation, so the
        // loop stops at the first one it finds.
        int curTime = Helpers.GetCurrentTime();
        for (int i = 0; i < userBuilding.crafts.Count; i++)
        {
            if (userBuilding.crafts[i].finish_time > curTime)
            {
                isCrafting = true;
                // The Spine object is looked up under ScaleObject first, then as a direct child
                // named Building.
                Transform animObj = transform.Find("ScaleObject/Building") ?? transform.Find("Building");
                animObj.gameObject.GetComponent<SkeletonAnimation>().state.SetAnimation(0, "animation", true);
                break;
            }
        }
    }

    public override void Update()
    {
        base.Update();

        // The queue is scanned only while the flag is set. Nothing in Update sets the flag back to
        // true, so an idle building only refreshes its zzz state here.
        if (isCrafting)
        {
            // The flag is cleared and set again if any craft still runs. Example: crafts finish at
            // 100 and 160; at time 150 the flag stays true, and at 160 it turns false because the
            // test is a strict greater-than.
            isCrafting = false;
            int curTime = Helpers.GetCurrentTime();
            for (int i = 0; i < userBuilding.crafts.Count; i++)
            {
                if (userBuilding.crafts[i].finish_time > curTime)
                {
                    isCrafting = true;
                    break;
                }
            }

            // On the frame the last craft finishes, the skeleton is reset; while crafts still run,
            // the zzz indicator is hidden.
            if (!isCrafting)
            {
                Transform animObj = transform.Find("ScaleObject/Building") ?? transform.Find("Building");
                // Clearing the tracks, emptying track 0 and returning to the setup pose stops the
                // loop and leaves the building in its static pose.
                animObj.gameObject.GetComponent<SkeletonAnimation>().state.ClearTracks();
                animObj.gameObject.GetComponent<SkeletonAnimation>().state.SetEmptyAnimations(0);
                animObj.gameObject.GetComponent<SkeletonAnimation>().skeleton.SetToSetupPose();
            }
            else
                SetZzzIndicator(false);
        }
        else if (userBuilding.Finalized)
        {
            // An idle building shows the zzz only when its userBuilding is finalized, and this
            // call repeats on every idle frame.
            SetZzzIndicator(true);
        }

        UpdateReadyCraftIndicator();
    }

    void UpdateReadyCraftIndicator()
    {
        int curTime = Helpers.GetCurrentTime();
        // Finished crafts are entries still in the list whose finish_time is at or before now.
        var crafts = userBuilding.crafts.Where(userCraft => userCraft.finish_time <= curTime).ToList();

        // The indicator is removed when nothing is finished, or when the Craft panel's Building is
        // this one.
        if (crafts.Count == 0 || GameManager.instance.GUI.Panels["Craft"].GetComponent<Panel>().Building == this)
        {
            if (_readyCraftIndicator != null)
            {
                Destroy(_readyCraftIndicator);
            }

            return;
        }

        if (_readyCraftIndicator == null)
        {
            // The panel is created once from the "CraftPanel" resource and parented under
            // timerIndicators with worldPositionStays false.
            _readyCraftIndicator = Instantiate(Resources.Load("CraftPanel")) as GameObject;
            _readyCraftIndicator.SetActive(true);
            _readyCraftIndicator.transform.SetParent(GameManager.instance.GUI.timerIndicators.transform, false);

            _readyCraftIndicator.GetComponent<Button>().onClick.AddListener(() =>
            {
                // Tapping the panel acts like tapping the building, except while visiting a
                // friend's farm.
                if (GameManager.instance.atFriendsFarm == false)
                {
                    ProcessTouch();
                }
            });
        }

        // The panel has six slots named Product1 to Product6, and slot i shows the icon of
        // finished craft i-1. Example: with 2 finished crafts, slots 1 and 2 are shown and slots 3
        // to 6 are hidden; with more than six, only the first six appear.
        for (int i = 1; i <= 6; i++)
        {
            if (i > crafts.Count)
            {
                _readyCraftIndicator.transform.Find("Product" + i).gameObject.SetActive(false);
            }
            else
            {
                _readyCraftIndicator.transform.Find("Product" + i).gameObject.SetActive(true);
                _readyCraftIndicator.transform.Find("Product" + i).GetComponent<Image>().sprite =
                    GameManager.instance.icons[
                        GameConfiguration.GetItem(crafts[i - 1].recipe_id).iconName];
            }
        }

        Vector2 screenPoint;

        // The anchor is chosen in this order: the TutorialArrowPosition child, then TopCorner,
        // then the building itself.
        Transform tutorialArrowPosition = transform.Find("TutorialArrowPosition");
        Transform topCorner = transform.Find("TopCorner");

        if (tutorialArrowPosition != null)
        {
            // The parent's TransformPoint of the local position gives the anchor's world position.
            // The main camera turns that into a screen point, which is then mapped into the GUI
            // root's local space.
            RectTransformUtility.ScreenPointToLocalPointInRectangle(GameManager.instance.GUI.transform as RectTransform,
                Camera.main.WorldToScreenPoint(
                    tutorialArrowPosition.transform.parent.TransformPoint(tutorialArrowPosition.transform.localPosition)),
                Camera.main, out screenPoint);
        }
        else if (topCorner != null)
        {
            RectTransformUtility.ScreenPointToLocalPointInRectangle(GameManager.instance.GUI.transform as RectTransform,
                Camera.main.WorldToScreenPoint(
                    topCorner.transform.parent.TransformPoint(topCorner.transform.localPosition)),
                Camera.main, out screenPoint);
        }
        else
        {
            RectTransformUtility.ScreenPointToLocalPointInRectangle(GameManager.instance.GUI.transform as RectTransform,
                Camera.main.WorldToScreenPoint(transform.parent.TransformPoint(transform.localPosition)),
                Camera.main, out screenPoint);
        }
        // The 2D result becomes the panel's local position, so its z is set to 0.
        _readyCraftIndicator.transform.localPosition = screenPoint;
    }

    void SetZzzIndicator(bool isActive)
    {
        // On first use the "zzz" prefab is instantiated, placed at height sizeY * 0.36 / 2 (sizeY
        // 4 gives 0.72), and its MeshRenderer is registered with the DepthPositioner so it is
        // depth-sorted with the building.
        if (zzzIndicator == null)
        {
            ZzzIndicator prefab = Resources.Load<ZzzIndicator>("zzz");
            zzzIndicator = Instantiate(prefab);
            zzzIndicator.transform.parent = gameObject.transform;
            zzzIndicator.transform.localPosition = new Vector3(0, sizeY * 0.36f / 2.0f);

            var dp = GetComponent<DepthPositioner>();
            dp.innerRenderers.Add(zzzIndicator.GetComponent<MeshRenderer>());
            dp.updatePositions();
        }

        if (isActive)
            zzzIndicator.ShowIndicator();
        else
            zzzIndicator.HideIndicator();
    }

    public override void OnClick(bool fromSwype = false, string swypeType = "", int swypeItemId = 0)
    {
        base.OnClick(fromSwype, swypeType, swypeItemId);

        // Reports a GetProduct advice action for this building's id.
        GameManager.instance.AdviceManager.TakeAdvice(Adviser.AdviceType.GetProduct, this.userBuilding.id);

        int userLevel = GameState.Instance.getUserLevel();
        // Выбираем рецепты, которые относятся к этой постройке
        List<RecipeConfiguration> recipies = new List<RecipeConfiguration>();
        var buildingConfiguration = GameConfiguration.GetBuilding(this.userBuilding.building_id);
        // Recipes are linked through recipeBuildingConfiguration by the building's group_type, so
        // every building of one group gets the same recipe set.
        var buildingRecipesIds = (from buildingRecipe in GameConfiguration.recipeBuildingConfiguration.list
            where buildingRecipe.building_group_type == buildingConfiguration.group_type
            select buildingRecipe.recipe_id).ToList();
        // Sorting by ascending user_level makes the first locked recipe met in the loop the
        // lowest-level locked one.
        var recipiesList = GameConfiguration.recipeConfiguration.list.Where(recipeConfiguration => buildingRecipesIds.Contains(recipeConfiguration.id))
            .OrderBy(recipeConfiguration => recipeConfiguration.user_level).ToList();


        // Keeps every unlocked recipe plus exactly one locked recipe. Example: at user level 5
        // with recipe levels 1, 3, 6 and 8, the list keeps 1, 3 and 6 and drops 8.
        bool firstLockedFound = false;
        foreach (RecipeConfiguration recipeConfiguration in recipiesList)
        {
            if (recipeConfiguration.user_level > userLevel)
            {
                if (firstLockedFound) continue;
                
            }
            recipies.Add(recipeConfiguration);
            if (recipeConfiguration.user_level > userLevel)
            {
                firstLockedFound = true;
            }       
        }
        
                
        recipies =
            recipies.OrderBy(recipeConfiguration => recipeConfiguration.user_level)
                .ToList();
        PulseThisBuilding();
        GameManager.instance.GUI.ShowCraftMenu(this, recipies,
            (recipeConfigurationObject) =>
            {
                // Capacity is the building configuration's specific_1. Running and
                // finished-but-uncollected crafts both count, so with specific_1 = 3 and three
                // entries, "craft_no_space" is shown.
                if (userBuilding.crafts.Count < GameConfiguration.GetBuilding(userBuilding.building_id).specific_1)
                {
                    ClickAnimation();
                    RecipeConfiguration recipeConfiguration = (RecipeConfiguration)recipeConfigurationObject;
                    // The callback passed to TryToBuy starts the craft and then redraws the Craft
                    // panel so it shows the new entry.
                    GameState.Instance.TryToBuy(GameConfiguration.GetRecipeCost(recipeConfiguration.id), "Craft",
                        recipeConfiguration.id.ToString(), () =>
                        {
                            StartCraft(recipeConfiguration);
                            GameManager.instance.GUI.Panels["Craft"].GetComponent<CraftPanel>().RedrawContents();
                        });
                }
                else
                {
                    GameManager.instance.GUI.ShowAnimTextMessage(transform.position, LanguageManager.Instance.GetTextValue("craft_no_space"));
                }
            });
    }

    public void StartCraft(RecipeConfiguration recipe)
    {
        // A new craft queues behind the latest finish time while crafting. Example: now = 100,
        // crafts finishing at 130 and 170, recipe time 40 gives start 170 and finish 210. When
        // idle, it starts now.
        int startTime = Helpers.GetCurrentTime();
        if (isCrafting)
        {
            for (int i = 0; i < userBuilding.crafts.Count; i++)
            {
                startTime = Mathf.Max(startTime, this.userBuilding.crafts[i].finish_time);
            }
        }
        UserCraft craft = new UserCraft();
        craft.recipe_id = recipe.id;
        craft.start_time = startTime;
        craft.finish_time = startTime + recipe.time;
        this.userBuilding.crafts.Add(craft);

        // Setting the flag lets Update notice when this craft ends and stop the animation.
        isCrafting = true;
        Transform animObj = transform.Find("ScaleObject/Building") ?? transform.Find("Building");
        animObj.gameObject.GetComponent<SkeletonAnimation>().state.SetAnimation(0, "animation", true);
    }
}
