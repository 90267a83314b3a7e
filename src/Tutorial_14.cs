/*
 * Runs in two dialog phases around loading the truck. After the first dialog closes, it waits
 * while the truck is waiting for loading. During that wait the arrow goes to the orders building
 * of subtype 20, or to the orders window's active button once that window is open. When loading is
 * no longer pending, it clears the GUI and shows a second dialog with a different id and hero
 * pair. The step completes once that dialog closes.
 */
using System.Collections.Generic;
using SmartLocalization;

public class Tutorial_14 : TutorialBase
{
    public Tutorial_14()
    {
        Name = "Tutorial_14";
    }

    public override bool Start()
    {
        if (!HasCompletedTutorial("Tutorial_13"))
        {
            return false;
        }
        GameManager.instance.TutorialEngine.HasWorkingTutorials = true;
        
        int dialogID = 1;
        int leftHeroId = 0;
        int rightHeroId = -1;

        List<KeyValuePair<int, string>> dialogData = new List<KeyValuePair<int, string>>();
        dialogData.Add(new KeyValuePair<int, string>(2, LanguageManager.Instance.GetTextValue("tutorial16_dialogue1_1")));

        ShowDialog(dialogID, leftHeroId, rightHeroId, dialogData);

        if (!DialogIsClosed())
        {
            return false;
        }

        /////////////////////////////// wait for truck to be loaded
        if (GameManager.instance.Truck.IsWaitingForLoading())
        {
            ///////////////////////////////
            //if orders window is visible
            if (GameManager.instance.GUI.IsWindowVisible("Orders"))
            {
                GameManager.instance.GUI.ShowTutorialPopup(LanguageManager.Instance.GetTextValue("tutorial16_hint2"), new UnityEngine.Vector2(-256f, -120), false);
                PointArrowToGuiElement("Orders/ButtonActive",0);
            }
            ///////////////////////////////
            //else click orders building
            else
            {
                GameManager.instance.GUI.ShowTutorialPopup(LanguageManager.Instance.GetTextValue("tutorial16_hint1"), new UnityEngine.Vector2(-560f, 160), false);
                // The arrow points at the orders building, with the camera moved to it, because
                // the orders window can only be reached from there.
                PointArrowToBuildingBySubType(20, true);
            }
            ///////////////////////////////
            return false;
        }
        /////////////////////////////////////

        RemoveArrow();
        GameManager.instance.GUI.HideAllPanels(true);
        GameManager.instance.GUI.HideTutorialPopup();

        // The variables are reused for the second dialog. Its id is 2, so it is a separate dialog
        // from the first one with id 1.
        dialogID = 2;
        leftHeroId = 1;
        rightHeroId = 0;

        dialogData = new List<KeyValuePair<int, string>>();
        dialogData.Add(new KeyValuePair<int, string>(1, LanguageManager.Instance.GetTextValue("tutorial16_dialogue2_1")));

        ShowDialog(dialogID, leftHeroId, rightHeroId, dialogData);

        if (!DialogIsClosed())
        {
            return false;
        }

        RemoveArrow();
        GameManager.instance.GUI.HideAllPanels(true);
        GameManager.instance.GUI.HideTutorialPopup();
        return true;
    }
}
