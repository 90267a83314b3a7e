/*
 * Follows boat number 1 until it is no longer first in the list. In the dock window, the arrow
 * points at the speed-up button while the boat is still loading, and at the container once the
 * finish time has passed. After that the step clears the GUI and closes the dock window if it is
 * still open. It then shows a two-line dialog and completes once the dialog closes. Input stays
 * blocked from the first call after Tutorial_18 completes.
 */
using System.Collections.Generic;
using SmartLocalization;

public class Tutorial_19 : TutorialBase
{
    public Tutorial_19()
    {
        Name = "Tutorial_19";
    }

    public override bool Start()
    {
        if (!HasCompletedTutorial("Tutorial_18"))
        {
            return false;
        }
        GameManager.instance.TutorialEngine.HasWorkingTutorials = true;
        BlockEverything();

        /////////////////////////////// is first boat loading
        if (GameState.Instance.boatsHolder.list[0].boat_number == 1)
        {
            //////////////////////////////
            //if dock window is visible
            if (GameManager.instance.GUI.IsWindowVisible("DockWindow"))
            {
                // The current time is read once, so both branches compare against the same instant
                // on this call.
                int now = Helpers.GetCurrentTime();

                ////////////////////////////
                //if boat is not loaded && we have a button to speed up finish
                if (now < GameState.Instance.boatsHolder.list[0].finish_time && GameManager.instance.GUI.transform.Find("DockWindow/GreenButton1").gameObject.activeSelf)
                {
                    // The speed-up hint needs both an unfinished boat and an active GreenButton1.
                    // If the boat is unfinished but the button is inactive, neither branch runs,
                    // and the step just keeps waiting.
                    GameManager.instance.GUI.ShowTutorialPopup(LanguageManager.Instance.GetTextValue("tutorial23_hint2"), new UnityEngine.Vector2(-250, 160), true);
                    PointArrowToGuiElement("DockWindow/GreenButton1",0);
                }
                ////////////////////////////
                //else what we see that our boat is loaded
                else if (now >= GameState.Instance.boatsHolder.list[0].finish_time)
                {
                    // Once now reaches finish_time, the arrow moves to the ship's container,
                    // whether or not the speed-up button is shown.
                    GameManager.instance.GUI.ShowTutorialPopup(LanguageManager.Instance.GetTextValue("tutorial23_hint3"), new UnityEngine.Vector2(-250, 160), true);
                    PointArrowToGuiElement("DockWindow/Mask/Ship1/ShipFront/Mask/BoxesGroup/Container",0);
                }
                ////////////////////////////
            }
            //////////////////////////////
            //else click dock
            else
            {
                GameManager.instance.GUI.ShowTutorialPopup(LanguageManager.Instance.GetTextValue("tutorial23_hint1"), new UnityEngine.Vector2(80, -120),true);
                PointArrowToBuildingBySubType(30, true);
            }
            //////////////////////////////
            return false;
        }
        /////////////////////////////////////

        RemoveArrow();
        GameManager.instance.GUI.HideAllPanels(true);
        GameManager.instance.GUI.HideTutorialPopup();

        /////////////////////////////// close dock if it is visible
        if (GameManager.instance.GUI.Windows["DockWindow"].GetComponent<Window>().IsClosing)
        {
            // While the dock window is closing, the step waits without calling closeWindow again.
            // Close is requested only when the window is visible and not already closing.
            return false;
        }
        if(GameManager.instance.GUI.IsWindowVisible("DockWindow"))
        {
            // Each close request returns false. The dialog below starts only on a later call, once
            // the window is neither visible nor closing.
            GameManager.instance.GUI.Windows["DockWindow"].GetComponent<Window>().closeWindow(true);
            return false;
        }
        /////////////////////////////////////

        int dialogID = 1;
        int leftHeroId = 1;
        int rightHeroId = -1;

        List<KeyValuePair<int, string>> dialogData = new List<KeyValuePair<int, string>>();
        dialogData.Add(new KeyValuePair<int, string>(1, LanguageManager.Instance.GetTextValue("tutorial24_dialogue1_1")));
        dialogData.Add(new KeyValuePair<int, string>(1, LanguageManager.Instance.GetTextValue("tutorial24_dialogue1_2")));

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
