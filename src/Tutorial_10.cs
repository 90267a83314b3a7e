/*
 * Waits for the player to reach level 2 with no window open, then plays a two-line dialog. Next it
 * opens the crop animation window once and waits until that window is gone. It then keeps the step
 * unfinished while any bed is non-empty, steering the player's arrow between beds and the bottom
 * item panel. Input, map scrolling and zoom are locked from the first check onward. The step
 * completes only after every bed is empty.
 */
using System.Collections.Generic;
using SmartLocalization;
using UnityEngine;

public class Tutorial_10 : TutorialBase
{
    public Tutorial_10()
    {
        Name = "Tutorial_10";
    }
     
    public override bool Start()
    {
        if (!HasCompletedTutorial("Tutorial_09"))
        {
            return false;
        }
        GameManager.instance.TutorialEngine.HasWorkingTutorials = true;

        /////////////////////////////// wait for level 2
        BlockEverything();
        DisableManualMapScrool();
        DisableManualZoom();
        // The level is read from the GUI, so a value below 2 keeps the step waiting even after
        // input has been blocked.
        if(GetCurrentLevelOnGui() < 2)
        {
            return false;
        }
        /////////////////////////////////////

        RemoveArrow();

        /////////////////////////////// wait for window close
        if(GameManager.instance.GUI.AnyWindowIsVisible())
        {
            return false;
        }
        /////////////////////////////////////

        int dialogID = 1;
        int leftHeroId = 1;
        // A rightHeroId of -1 is passed for dialogs that show no hero on the right.
        int rightHeroId = -1;

        List<KeyValuePair<int, string>> dialogData = new List<KeyValuePair<int, string>>();
        dialogData.Add(new KeyValuePair<int, string>(1, LanguageManager.Instance.GetTextValue("tutorial11_dialogue1_1")));
        dialogData.Add(new KeyValuePair<int, string>(2, LanguageManager.Instance.GetTextValue("tutorial11_dialogue1_2")));
        ShowDialog(dialogID, leftHeroId, rightHeroId, dialogData);

        if (!DialogIsClosed())
        {
            return false;
        }

        /////////////////////////////// show animation window
        ShowWindowOnce(
              stepId: 2
            , windowName: "TutorAnimWindow"
            , payload: TutorialAnimationWindow.STATE_CROP
        );
        
        // The window is requested through ShowWindowOnce with step id 2. The step then holds for
        // as long as the window stays visible, so the bed hints never appear over it.
        if (GameManager.instance.GUI.IsWindowVisible("TutorAnimWindow"))
        {
            return false;
        }
        /////////////////////////////////////

        while(HasNonEmptyBeds())
        {
            // The loop body always returns, so it works as one check per call. While any bed is
            // non-empty, the hint stays up and the step cannot finish.
            GameManager.instance.GUI.ShowTutorialPopup(LanguageManager.Instance.GetTextValue("tutorial11_hint1"), new UnityEngine.Vector2(-560f, 120), false);

            // When the bottom panel is open for a bed, the arrow follows the drag. It points at a
            // bed while an item is being dragged, and otherwise at the pl_c_i item to start the
            // drag.
            if (GameManager.instance.GUI.IsPanelVisible("BottomItemsPanel") && GameManager.instance.GUI.Panels["BottomItemsPanel"].GetComponent<Panel>().Building is BedBuilding)
            {
                if (GameManager.instance.GUI.AnyGUIElementIsDragged)
                {
                    // The camera move is asked for only while no arrow is pointing yet, so
                    // repeated calls do not keep panning to the bed.
                    PointArrowToBed(true, string.Empty, !GameManager.instance.TutorialEngine.ArrowIsPointing);
                }
                else
                {
                    PointArrowToGuiElement("BottomItemsPanel/ScrollView/Viewport/Content/pl_c_i", 0);
                }
            }
            else
            {
                PointArrowToBed(
                      withSeed: true
                    , seedName: string.Empty
                    , moveCamera: !GameManager.instance.TutorialEngine.ArrowIsPointing
                );
            }

            return false;
        }

        RemoveArrow();
        GameManager.instance.GUI.HideAllPanels(true);
        GameManager.instance.GUI.HideTutorialPopup();
        return true;
    }
}
