/*
 * Waits until at least one building of subtype 400 exists and walks the player through placing it.
 * With nothing selected on the map, the player is led to open the shop window. There the arrow
 * goes to the second tab when tab 1 is active, and otherwise to the fc_1 entry. Once something is
 * selected, the player is in edit mode, and the arrow goes to the save button. Every path returns
 * false until the building count turns non-zero, and then the step clears the GUI and completes.
 */
using SmartLocalization;
using UnityEngine;

public class Tutorial_11 : TutorialBase
{
    public Tutorial_11()
    {
        Name = "Tutorial_11";
    }

    public override bool Start()
    {
        if (!HasCompletedTutorial("Tutorial_10"))
        {
            return false;
        }
        GameManager.instance.TutorialEngine.HasWorkingTutorials = true;

        /////////////////////////////// wait for craft factory to be placed
        if (GameState.Instance.GetBuildingsBySubType(400).Count == 0)
        {
            ///////////////////////////////
            //if nothing is selected on the map
            if (GameManager.instance.background.currentlySelected == null)
            {
                ////////////////////////////////
                //shop window is open
                if (GameManager.instance.GUI.IsWindowVisible("ShopWindow"))
                {
                    ////////////////////////
                    //if first tab is chosen, switch tab
                    if (GameManager.instance.GUI.Windows["ShopWindow"].GetComponent<ShopWindow>().GetActiveTabNumber() == 1)
                    {
                        // The popup is hidden inside the shop, so only the arrow guides the tab
                        // switch and the item choice.
                        GameManager.instance.GUI.HideTutorialPopup();
                        PointArrowToGuiElement("ShopWindow/ShopTab2", 0);
                    }
                    ////////////////////////
                    //else point at craft factory
                    else
                    {
                        GameManager.instance.GUI.HideTutorialPopup();
                        PointArrowToGuiElement("ShopWindow/ScrollView/Viewport/Content/fc_1",0);
                    }
                    /////////////////////////
                }
                ////////////////////////////////
                //else open shop window
                else
                {
                    // This branch also handles a shop that has just been closed. The hint and the
                    // arrow come back to the shop button on the next call.
                    GameManager.instance.GUI.ShowTutorialPopup(LanguageManager.Instance.GetTextValue("tutorial12_hint1"), new UnityEngine.Vector2(-70f, -126), false);
                    PointArrowToGuiElement("NormalMode/BottomGUI/BottomRightButtons/GUI_ShopButton",0);
                }
                //////////////////////////
            }
            ///////////////////////////////
            //else save it (edit mode)
            else
            {
                // A non-null selection is read as edit mode, so the player is told to save the
                // placement and not to reopen the shop.
                GameManager.instance.GUI.ShowTutorialPopup(LanguageManager.Instance.GetTextValue("tutorial12_hint2"), new UnityEngine.Vector2(-560f, 180), false);
                PointArrowToGuiElement("EditModeGUI/EditorPanel/ButtonSave",0);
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
