/*
 * Guides the loading of the first boat. It applies while the boat at index 0 has boat number 1 and
 * a start time of 0. Outside the dock window, the arrow points at the dock building of subtype 30.
 * Inside it, the arrow points at the load panel's button once that panel is active. Otherwise it
 * points at the next unfilled ship box. The step completes when that boat has a start time, or
 * when the first listed boat is no longer number 1.
 */
using System.Linq;
using SmartLocalization;

public class Tutorial_18 : TutorialBase
{
    public Tutorial_18()
    {
        Name = "Tutorial_18";
    }

    public override bool Start()
    {
        if (!HasCompletedTutorial("Tutorial_17"))
        {
            return false;
        }
        GameManager.instance.TutorialEngine.HasWorkingTutorials = true;

        /////////////////////////////// is first boat loading
        if (GameState.Instance.boatsHolder.list[0].boat_number == 1 && GameState.Instance.boatsHolder.list[0].start_time == 0)
        {
            ////////////////////////////
            //if dock window is visible
            if (GameManager.instance.GUI.IsWindowVisible("DockWindow"))
            {
                ////////////////////////
                //if we've selectedIcon
                if (GameManager.instance.GUI.Windows["DockWindow"].transform.Find("LoadPanel").gameObject.activeSelf)
                {
                    // An active LoadPanel means a box's icon has been chosen, so the only action
                    // left is to press the load button.
                    PointArrowToGuiElement("DockWindow/LoadPanel/GreenButton", 0);
                }
                ////////////////////////
                //else pointing at next boat missing icon
                else
                {
                    // A box counts as filled when its item count equals its need count. For
                    // example, three cost boxes with counts 5/5, 5/5 and 2/5 give filledBoxes = 2,
                    // and the arrow goes to ShipBox3. Any count of 2 or more falls to that last
                    // branch.
                    int filledBoxes = GameState.Instance.boatsHolder.list[0].cost
                            .Count(box => box.item_count == box.need_item_count);

                    if (filledBoxes == 0)
                    {
                        GameManager.instance.GUI.ShowTutorialPopup(LanguageManager.Instance.GetTextValue("tutorial22_hint2"), new UnityEngine.Vector2(-250, 160), true);
                        PointArrowToGuiElement("DockWindow/Mask/Ship1/ShipBack/Mask/BoxesGroup/Boxes/BoxesX3/ShipBox1",0);
                    }
                    else if (filledBoxes == 1)
                    {
                        GameManager.instance.GUI.ShowTutorialPopup(LanguageManager.Instance.GetTextValue("tutorial22_hint3"), new UnityEngine.Vector2(-250, 160), true);
                        PointArrowToGuiElement("DockWindow/Mask/Ship1/ShipBack/Mask/BoxesGroup/Boxes/BoxesX3/ShipBox2",0);
                    }
                    else
                    {
                        GameManager.instance.GUI.ShowTutorialPopup(LanguageManager.Instance.GetTextValue("tutorial22_hint4"), new UnityEngine.Vector2(-250, 160),true);
                        PointArrowToGuiElement("DockWindow/Mask/Ship1/ShipBack/Mask/BoxesGroup/Boxes/BoxesX3/ShipBox3",0);
                    }
                }
                ////////////////////////
            }
            ////////////////////////////
            //click dock button
            else
            {
                GameManager.instance.GUI.ShowTutorialPopup(LanguageManager.Instance.GetTextValue("tutorial22_hint1"), new UnityEngine.Vector2(-400, 80), true);
                PointArrowToBuildingBySubType(30, true);
            }
            ////////////////////////////

            return false;
        }
        /////////////////////////////////////

        RemoveArrow();
        GameManager.instance.GUI.HideAllPanels(true);
        GameManager.instance.GUI.HideTutorialPopup();
        return true;
    }
}
