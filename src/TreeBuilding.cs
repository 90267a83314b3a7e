/*
 * Fruit tree whose progress lives in a UserTree record held in GameState.treesHolder: harvest
 * count, start and finish times, and a watered flag. Each frame Update shows one of five child
 * visuals chosen from the derived flags isDead, inProgress and isReady. Clicking a ready tree
 * collects the next harvest's reward and restarts growth until maxGrowCount harvests are reached.
 * Clicking a dead tree lets it be cut with its finalize tool, which removes it. Clicking a growing
 * tree opens the speed-up panel.
 */
using UnityEngine;
using System.Collections.Generic;

public class TreeBuilding : Building
{
    public GameObject stateOne;
    public GameObject stateTwo;
    public GameObject stateThree;
    public GameObject stateReady;
    public GameObject stateDead;
    public UserTree userTree;

    /// <summary>
    /// Holds the visual last switched on, so the dead visual is set only once and not on every
    /// frame.
    /// </summary>
    private GameObject prevActiveObject;

    public override void OnClick(bool fromSwype = false, string swypeType = "", int swypeItemId = 0)
    {
        base.OnClick(fromSwype, swypeType, swypeItemId);

        if (isReady)
        {
            PickTree();
        }
        else if (isDead)
        {
            List<BuildingFinalizeCostConfiguration> cutCost = GameConfiguration.GetBuildingFinalizeCost(userBuilding.building_id);
            // The first cost entry's item id serves as the tool id shown in the panel and used for
            // the sound.
            var finalizeToolId = cutCost[0].item_id;

            GameManager.instance.GUI.ShowBottomPanelForCropsAndAnimals(this, finalizeToolId.ToString(), delegate
            {
                GameState.Instance.TryToBuy<BuildingFinalizeCostConfiguration>(cutCost, "Tree", userBuilding.building_id.ToString(), delegate
                {
                    SoundPlayer.instance.PlayTrashSound(finalizeToolId);
                    List<BuildingFinalizeRewardConfiguration> finalizeReward = GameConfiguration.GetBuildingFinalizeReward(userBuilding.building_id);

                    GameState.Instance.AddItems<BuildingFinalizeRewardConfiguration>(finalizeReward, "Tree", userBuilding.building_id);

                    FlyingIcon.AnimateIcons<BuildingFinalizeRewardConfiguration>(finalizeReward, this.transform);

                    RemoveBuilding();

                    GameManager.instance.GUI.HideAllPanels(false);
                });
            });
        }
        else if (inProgress)
        {
            GameManager.instance.GUI.ShowSpeedUpPanel(this);
        }
    }

    private void PickTree()
    {
        // The reward is requested for harvest number growCount + 1; the first harvest, at
        // growCount 0, asks for harvest 1.
        var reward = GameConfiguration.GetTreeReward(userBuilding.building_id, userTree.growCount + 1);

        GameState.Instance.TryToCollect<TreeRewardConfiguration>(reward, "Tree", userBuilding.building_id, delegate
        {
            FlyingIcon.AnimateIcons<TreeRewardConfiguration>(reward, this.transform);
            userTree.growCount++;
            // Growth restarts only while harvests remain. Otherwise the times stay as they were,
            // so finishTime remains in the past. With maxGrowCount 3 and no watering, the third
            // harvest raises growCount to 3 and isDead becomes true.
            if (userTree.growCount < maxGrowCount)
            {
                userTree.startTime = Helpers.GetCurrentTime();
                // growTime is added to the current time, so it uses the same units as
                // Helpers.GetCurrentTime.
                userTree.finishTime = Helpers.GetCurrentTime() + growTime;
            }
        });
    }

    public override void Update()
    {
        base.Update();

        // Dead is checked first, since isReady and inProgress are both false for a dead tree.
        if (prevActiveObject != stateDead && isDead)
        {
            prevActiveObject = stateDead;
            stateOne.SetActive(false);
            stateTwo.SetActive(false);
            stateThree.SetActive(false);
            stateReady.SetActive(false);
            stateDead.SetActive(true);
        }
        else if (inProgress)
        {
            SetNormalState();
        }
        else if (prevActiveObject != stateReady && isReady)
        {
            stateOne.SetActive(false);
            stateTwo.SetActive(false);
            stateThree.SetActive(false);
            stateReady.SetActive(true);
            stateDead.SetActive(false);
        }
    }

    private void SetNormalState()
    {
        stateOne.SetActive(false);
        stateTwo.SetActive(false);
        stateThree.SetActive(false);
        stateReady.SetActive(false);
        stateDead.SetActive(false);

        // The stage comes from the elapsed share of the current cycle. On the first growth, a 90
        // unit cycle shows stateOne until 30, stateTwo until 60 and stateThree up to 90. Later
        // regrowth skips stateOne: stateTwo shows before 45 and stateThree after that.
        float totalGrowTime = userTree.finishTime - userTree.startTime;
        float grownTime = Helpers.GetCurrentTime() - userTree.startTime;

        if (userTree.growCount == 0)
        {
            if (grownTime < totalGrowTime / 3.0f)
            {
                prevActiveObject = stateOne;
                stateOne.SetActive(true);
            }
            else if (grownTime >= totalGrowTime / 3.0f && grownTime < totalGrowTime * 2.0f / 3.0f)
            {
                prevActiveObject = stateTwo;
                stateTwo.SetActive(true);
            }
            else if (grownTime >= totalGrowTime * 2.0f / 3.0f && grownTime <= totalGrowTime)
            {
                prevActiveObject = stateThree;
                stateThree.SetActive(true);
            }
        }
        else
        {
            if (grownTime < totalGrowTime / 2.0f)
            {
                prevActiveObject = stateTwo;
                stateTwo.SetActive(true);
            }
            else
            {
                prevActiveObject = stateThree;
                stateThree.SetActive(true);
            }
        }
    }

    public override void OnCreateBuilding()
    {
        base.OnCreateBuilding();

        // An existing record for this building id is reused; otherwise a new one is created and
        // registered in treesHolder.
        UserTree tmpUserTree = GameState.Instance.GetUserTree(userBuilding.id);
        if (tmpUserTree == null)
        {
            userTree = new UserTree(this);
            GameState.Instance.treesHolder.add(userTree);
        }
        else
        {
            userTree = tmpUserTree;
        }
    }

    public override void updateBuilding(bool onCreate = false)
    {
        // The base always receives false. Only when onCreate is true is the record reloaded from
        // GameState by building id.
        base.updateBuilding(false);
        if (onCreate == false) { return; }

        userTree = GameState.Instance.GetUserTree(userBuilding.id);
    }

    public override void RemoveBuilding()
    {
        // The tree record is deleted from treesHolder before the base removal runs.
        GameState.Instance.treesHolder.delete(userTree);
        base.RemoveBuilding();
    }

    public int growTime { get { return userBuilding.configuration.specific_2; } }

    public int maxGrowCount { get { return userBuilding.configuration.specific_1; } }

    /// <summary>
    /// A tree is dead when its cycle has finished, it has reached the harvest limit, and it is not
    /// watered. finishTime &gt; 0 excludes records whose times were never set.
    /// </summary>
    public bool isDead { get { return userTree != null && userTree.finishTime > 0 && userTree.finishTime <= Helpers.GetCurrentTime() && userTree.growCount >= maxGrowCount && !userTree.isWatered; } }

    /// <summary>
    /// Non-dead started trees split on finishTime. A finishTime equal to the current time already
    /// counts as ready.
    /// </summary>
    public bool isReady { get { return userTree != null && !isDead && userTree.finishTime > 0 && !(userTree.finishTime > Helpers.GetCurrentTime()); } }

    public bool inProgress { get { return userTree != null && !isDead && userTree.finishTime > 0 && userTree.finishTime > Helpers.GetCurrentTime(); } }
}
