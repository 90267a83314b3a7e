/*
 * Waits until the player holds at least one item with id 400, guiding them through crafting it. If
 * a craft is already ready, the player is led to collect it. Otherwise the number of queued crafts
 * decides the hint: below 2, the player is led to drag bread into the craft panel, and at 2 or
 * more, to press its start button. Each branch first makes sure the Craft panel is open, pointing
 * at the building of subtype 400 if it is not. Map scrolling and zoom stay locked, and the step
 * completes once the item count reaches 1.
 */
using SmartLocalization;
using UnityEngine;

public class Tutorial_13 : TutorialBase
{
    public Tutorial_13()
    {
        Name = "Tutorial_13";
    }

    public override bool Start()
    {
        if (!HasCompletedTutorial("Tutorial_12"))
        {
            return false;
        }
        GameManager.instance.TutorialEngine.HasWorkingTutorials = true;
        DisableManualMapScrool();
        DisableManualZoom();

        /////////////////////////////// wait for 1 bread
        if(GameState.Instance.getItemCount(400, false) < 1)
        {
            //////////////////////////////
            //if there is no ready crafts
            if (GetReadyCraftsCount(400) < 1)
            {
                //////////////////////////////
                //if less than 2 crafts exist
                if (GetCraftsCount(400) < 2)
                {
                    /////////////////////////////
                    //if craft pseudo window is visible
                    if (GameManager.instance.GUI.IsPanelVisible("Craft"))
                    {
                        ////////////////////////
                        //if gui element is dragged
                        if (GameManager.instance.GUI.AnyGUIElementIsDragged)
                        {
                            // While an item is being dragged, the arrow moves from the bread icon
                            // to the factory. Passing false leaves the camera where it is during
                            // the drag.
                            PointArrowToBuildingBySubType(400, false);
                        }
                        ////////////////////////
                        //else
                        else
                        {
                            //setup popup position & text
                            if (GetCraftsCount(400) == 0)
                            {
                                // The hint tracks progress. With 0 crafts the first-drag text
                                // shows, and with 1 craft the second-drag text shows. Reaching 2
                                // leaves this branch, because the outer check GetCraftsCount(400)
                                // < 2 no longer holds.
                                GameManager.instance.GUI.ShowTutorialPopup(LanguageManager.Instance.GetTextValue("tutorial15_hint2"), new UnityEngine.Vector2(-580f, 20), false);
                            }
                            else if(GetCraftsCount(400) == 1)
                            {
                                GameManager.instance.GUI.ShowTutorialPopup(LanguageManager.Instance.GetTextValue("tutorial15_hint3"), new UnityEngine.Vector2(-580f, 20), false);
                            }

                            PointArrowToGuiElement("BottomItemsPanel/ScrollView/Viewport/Content/bread", 0);
                        }
                        ////////////////////////
                    }
                    /////////////////////////
                    //else click craft factory
                    else
                    {
                        GameManager.instance.GUI.ShowTutorialPopup(LanguageManager.Instance.GetTextValue("tutorial15_hint1"), new UnityEngine.Vector2(-560f, 120), false);
                        PointArrowToBuildingBySubType(400, true);
                    }
                    /////////////////////////
                }
                //////////////////////////////
                //else click "START"
                else
                { 
                    // Two queued crafts with none ready means it is time to start them. The arrow,
                    // given rotation 180, points at the active bread slot's green button.
                    if (GameManager.instance.GUI.IsPanelVisible("Craft"))
                    {
                        GameManager.instance.GUI.ShowTutorialPopup(LanguageManager.Instance.GetTextValue("tutorial15_hint4"), new UnityEngine.Vector2(-580f, -120), false);
                        PointArrowToGuiElement("Craft/bread_active/GreenButton", 180);
                    }
                    else
                    {
                        GameManager.instance.GUI.ShowTutorialPopup(LanguageManager.Instance.GetTextValue("tutorial15_hint1"), new UnityEngine.Vector2(-560f, 120), false);
                        PointArrowToBuildingBySubType(400, true);
                    }
                }
            }
            //////////////////////////////
            //else click "READY!"
            else
            {
                // A ready craft takes priority over all queue checks, so a finished craft is
                // always collected before any more are queued.
                if (GameManager.instance.GUI.IsPanelVisible("Craft"))
                {
                    GameManager.instance.GUI.ShowTutorialPopup(LanguageManager.Instance.GetTextValue("tutorial15_1_hint1"), new UnityEngine.Vector2(-580f, -120), false);
                    // The arrow points at the ready slot, again with rotation 180. This step
                    // completes only once the collected item raises getItemCount(400) to at least
                    // 1.
                    PointArrowToGuiElement("Craft/bread_ready", 180);
                }
                else
                {
                    GameManager.instance.GUI.ShowTutorialPopup(LanguageManager.Instance.GetTextValue("tutorial15_hint1"), new UnityEngine.Vector2(-560f, 120), false);
                    PointArrowToBuildingBySubType(400, true);
                }
            }
            //////////////////////////////
            return false;
        }
        /////////////////////////////////////

        RemoveArrow();
        GameManager.instance.GUI.HideAllPanels(true);
        GameManager.instance.GUI.HideTutorialPopup();
        return true;
    }
}
