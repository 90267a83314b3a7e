/*
 * Waits for level 3 with no window open, then plays a four-line dialog. Three lines use speaker
 * key 1 and one uses key 2. Once the dialog closes, it clears the GUI, starts the typhoon timer
 * and animates the hero indicator's entrance. Map scrolling and zoom are locked from the first
 * call after Tutorial_15 completes.
 */
using System.Collections.Generic;
using SmartLocalization;
using UnityEngine;

public class Tutorial_16 : TutorialBase
{
    public Tutorial_16()
    {
        Name = "Tutorial_16";
    }

    public override bool Start()
    {
        if (!HasCompletedTutorial("Tutorial_15"))
        {
            return false;
        }
        GameManager.instance.TutorialEngine.HasWorkingTutorials = true;
        DisableManualMapScrool();
        DisableManualZoom();

        /////////////////////////////// wait for level 3
        if(GetCurrentLevelOnGui() < 3)
        {
            return false;
        }
        /////////////////////////////////////

        /////////////////////////////// wait for window close
        if (GameManager.instance.GUI.AnyWindowIsVisible())
        {
            return false;
        }
        /////////////////////////////////////

        int dialogID = 1;
        int leftHeroId = 1;
        int rightHeroId = -1;

        List<KeyValuePair<int, string>> dialogData = new List<KeyValuePair<int, string>>();
        dialogData.Add(new KeyValuePair<int, string>(1, LanguageManager.Instance.GetTextValue("tutorial20_dialogue1_1")));
        dialogData.Add(new KeyValuePair<int, string>(1, LanguageManager.Instance.GetTextValue("tutorial20_dialogue1_2")));
        dialogData.Add(new KeyValuePair<int, string>(2, LanguageManager.Instance.GetTextValue("tutorial20_dialogue1_3")));
        dialogData.Add(new KeyValuePair<int, string>(1, LanguageManager.Instance.GetTextValue("tutorial20_dialogue1_4")));

        ShowDialog(dialogID, leftHeroId, rightHeroId, dialogData);

        if (!DialogIsClosed())
        {
            return false;
        }
        RemoveArrow();
        GameManager.instance.GUI.HideAllPanels(true);
        GameManager.instance.GUI.HideTutorialPopup();

        // The typhoon timer is stamped with the current time only after the dialog closes. Until
        // then, every call returns earlier, so the timer is set once, at completion.
        GameState.Instance.typhoonTimer = Helpers.GetCurrentTime();
        GameManager.instance.GUI.SuperHeroIndicator.AnimateEntrance(2,0);
        return true;
    }
}
