/*
 * Shows a one-line dialog, then guides the player to finalize the first building of subtype 400.
 * If that building is still not finalized, the arrow points at the building. Once the finalize
 * window is open, it points at the window's confirm button. The step completes as soon as the
 * building's status is no longer STATUS_NOT_FINALIZED.
 */
using System.Collections.Generic;
using SmartLocalization;
using UnityEngine;

public class Tutorial_12 : TutorialBase
{
    public Tutorial_12()
    {
        Name = "Tutorial_12";
    }

    public override bool Start()
    {
        if (!HasCompletedTutorial("Tutorial_11"))
        {
            return false;
        }
        GameManager.instance.TutorialEngine.HasWorkingTutorials = true;
        DisableManualMapScrool();
        DisableManualZoom();

        int dialogID = 1;
        // This dialog uses left hero 0 and speaker key 2, unlike the left hero 1 used in the
        // surrounding steps.
        int leftHeroId = 0;
        int rightHeroId = -1;

        List<KeyValuePair<int, string>> dialogData = new List<KeyValuePair<int, string>>();
        dialogData.Add(new KeyValuePair<int, string>(2, LanguageManager.Instance.GetTextValue("tutorial13_dialogue1_1")));

        ShowDialog(dialogID, leftHeroId, rightHeroId, dialogData);

        if (!DialogIsClosed())
        {
            return false;
        }
        // Input is blocked only after the dialog closes. The lookup that follows takes element 0
        // of subtype 400 with no count check. It relies on Tutorial_11 finishing only once such a
        // building exists.
        BlockEverything();

        ///////////////////////////////
        //if craft factory is not finalized yet
        if (GameState.Instance.GetBuildingsBySubType(400)[0].status == UserBuilding.STATUS_NOT_FINALIZED)
        {
            ///////////////////////////////
            //if finalize window is visible
            if (GameManager.instance.GUI.IsWindowVisible("FinalizeWindow"))
            {
                GameManager.instance.GUI.ShowTutorialPopup(LanguageManager.Instance.GetTextValue("tutorial13_hint2"), new UnityEngine.Vector2(-560f, 200), false);
                PointArrowToGuiElement("FinalizeWindow/GreenButtonBig",0);
            }
            ///////////////////////////////
            //else click it
            else
            {
                GameManager.instance.GUI.ShowTutorialPopup(LanguageManager.Instance.GetTextValue("tutorial13_hint1"), new UnityEngine.Vector2(-560f, 140), false);
                // Passing true here matches the calls that also move the camera toward the
                // building in other steps. This lets the player find the factory from anywhere on
                // the map.
                PointArrowToBuildingBySubType(400, true);   
            }
            ///////////////////////////////

            return false;
        }
        /////////////////////////////////////

        RemoveArrow();
        GameManager.instance.GUI.HideAllPanels(true);
        GameManager.instance.GUI.HideTutorialPopup();
        return true;
    }
}
