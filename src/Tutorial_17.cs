/*
 * Waits for level 5 and for all windows to close, then runs a dialog, then comic 3, then a second
 * dialog. Each stage returns false until it is closed. The level check comes before
 * HasWorkingTutorials is set. Below level 5, this step never marks tutorials as working or locks
 * the map.
 */
using System.Collections.Generic;
using SmartLocalization;

public class Tutorial_17 : TutorialBase
{
    public Tutorial_17()
    {
        Name = "Tutorial_17";
    }

    public override bool Start()
    {
        if (!HasCompletedTutorial("Tutorial_16"))
        {
            return false;
        }

        /////////////////////////////// wait for level 5
        if (GetCurrentLevelOnGui() < 5)
        {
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
        int leftHeroId = 1;
        int rightHeroId = -1;

        List<KeyValuePair<int, string>> dialogData = new List<KeyValuePair<int, string>>();
        dialogData.Add(new KeyValuePair<int, string>(1, LanguageManager.Instance.GetTextValue("tutorial21_dialogue1_1")));
        dialogData.Add(new KeyValuePair<int, string>(1, LanguageManager.Instance.GetTextValue("tutorial21_dialogue1_2")));

        ShowDialog(dialogID, leftHeroId, rightHeroId, dialogData); 

        if (!DialogIsClosed())
        {
            return false;
        }

        /////////////////////////////// show comix
        ShowComix3(2);
        // The second dialog waits on the comic's close state, so it cannot appear over the comic.
        if (!GameManager.instance.GUI.IsComix3Closed())
        {
            return false;
        }
        /////////////////////////////////////

        dialogID = 3;
        // The second dialog uses id 3. Its first line has speaker key 2 and its second line has
        // speaker key 1.
        leftHeroId = 1;
        rightHeroId = -1;

        dialogData = new List<KeyValuePair<int, string>>();
        dialogData.Add(new KeyValuePair<int, string>(2, LanguageManager.Instance.GetTextValue("tutorial21_dialogue2_1")));
        dialogData.Add(new KeyValuePair<int, string>(1, LanguageManager.Instance.GetTextValue("tutorial21_dialogue2_2")));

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
