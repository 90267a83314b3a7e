/*
 * Guides the player to upgrade the first warehouse past level 1. Outside the storage window, the
 * arrow points at the building of subtype 1000. Inside it, the arrow points at the upgrade button,
 * and at the confirm button once the finalize window opens. When the warehouse level is no longer
 * 1, the step clears the GUI, queues the daily bonus window and completes.
 */
using SmartLocalization;
using UnityEngine;

public class Tutorial_20 : TutorialBase
{
    public Tutorial_20()
    {
        Name = "Tutorial_20";
    }

    public override bool Start()
    {
        if (!HasCompletedTutorial("Tutorial_19"))
        {
            return false;
        }
        GameManager.instance.TutorialEngine.HasWorkingTutorials = true;
        DisableManualMapScrool();
        DisableManualZoom();

        /////////////////////////////// wait for a storage level to be upgraded
        UserBuilding building = GameState.Instance.GetBuildingsByType(BuildingConfiguration.BUILDING_TYPE_WAREHOUSE)[0];

        // Only level 1 keeps the step waiting, so any other level, whether higher or not, ends it.
        if(building.configuration.level == 1)
        {
            ///////////////////////////////
            //if we are in upgrade window
            if(GameManager.instance.GUI.IsWindowVisible("StorageWindow"))
            {
                ////////////////////////
                //if applying window opened
                if (GameManager.instance.GUI.IsWindowVisible("FinalizeWindow"))
                {
                    // The finalize check comes first because that window opens over the storage
                    // window. Checking in the other order would leave the arrow on the upgrade
                    // button behind it.
                    GameManager.instance.GUI.ShowTutorialPopup(LanguageManager.Instance.GetTextValue("tutorial30_hint3"), new UnityEngine.Vector2(-560f, -100), true);
                    PointArrowToGuiElement("FinalizeWindow/GreenButtonBig", 0);
                }
                ////////////////////////
                //else
                else
                {
                    //pointing at upgrade button
                    GameManager.instance.GUI.ShowTutorialPopup(LanguageManager.Instance.GetTextValue("tutorial30_hint2"), new UnityEngine.Vector2(-560f, -100), true);
                    PointArrowToGuiElement("StorageWindow/GreenButtonBig", 0);
                }
                ////////////////////////
            }
            ///////////////////////////////
            //else click storage building
            else
            {
                GameManager.instance.GUI.ShowTutorialPopup(LanguageManager.Instance.GetTextValue("tutorial30_hint1"), new UnityEngine.Vector2(-560f, 140), true);
                PointArrowToBuildingBySubType(1000, true);
            }
            ///////////////////////////////
            return false;
        }
        /////////////////////////////////////

        RemoveArrow();
        GameManager.instance.GUI.HideAllPanels(true);
        GameManager.instance.GUI.HideTutorialPopup();


        int stepId = 2;
        // The daily bonus is queued as step 2 rather than shown at once.
        QueueWindowOnce(stepId,"DailyBonusWindow", null);

        return true;
    }
}
