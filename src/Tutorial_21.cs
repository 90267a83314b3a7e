/*
 * Waits for level 6 and for all windows to close, then plays a three-line hero dialog. After that
 * it asks for the share window once with step id 2 and payload 2. Unlike the animation window in
 * Tutorial_10, the step does not wait for this window to close. It inserts a randomly generated
 * order and completes on the same call.
 */
using System.Collections.Generic;
using SmartLocalization;

public class Tutorial_21 : TutorialBase
{
    public Tutorial_21()
    {
        Name = "Tutorial_21";
    }

    public override bool Start()
    {
        if (!HasCompletedTutorial("Tutorial_20"))
        {
            return false;
        }

        /////////////////////////////// wait for level 6
        if (GetCurrentLevelOnGui() < 6)
        {
            // As in Tutorial_17, the level check comes before HasWorkingTutorials is set. Below
            // level 6, the step has no effect on the tutorial engine or the camera.
            return false;
        }
        /////////////////////////////////////
        
        GameManager.instance.TutorialEngine.HasWorkingTutorials = true;
        DisableManualMapScrool();
        DisableManualZoom();

        /////////////////////////////// wait for window close
        if (GameManager.instance.GUI.AnyWindowIsVisible())
        {
            return false;
        }
        /////////////////////////////////////

        int dialogID = 1;
        // Only this ShowDialog call passes 2 as the left hero.
        int leftHeroId = 2;
        int rightHeroId = -1;

        List<KeyValuePair<int, string>> dialogData = new List<KeyValuePair<int, string>>();
        dialogData.Add(new KeyValuePair<int, string>(1, LanguageManager.Instance.GetTextValue("superHeroFigure_dialogue1")));
        dialogData.Add(new KeyValuePair<int, string>(1, LanguageManager.Instance.GetTextValue("superHeroFigure_dialogue2")));
        dialogData.Add(new KeyValuePair<int, string>(1, LanguageManager.Instance.GetTextValue("superHeroFigure_dialogue3")));

        ShowDialog(dialogID, leftHeroId, rightHeroId, dialogData);

        if (!DialogIsClosed())
        {
            return false;
        }

        /////////////////////////////// show share window

        ShowWindowOnce(
            stepId: 2
            , windowName: "HeroShare"
            , payload: 2
        );

        /////////////////////////////////////

        OrdersGenerator.InsertOrder(OrdersGenerator.GenerateRandomOrder());

        // The random order has already been inserted by this point. Clearing the GUI is the last
        // action before completion.
        RemoveArrow();
        GameManager.instance.GUI.HideAllPanels(true);
        GameManager.instance.GUI.HideTutorialPopup();
        return true;
    }
}
