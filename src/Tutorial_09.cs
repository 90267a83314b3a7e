/*
 * Guides the player through collecting the first order's truck. It acts only while at least one
 * order is still open, meaning its finish is -1. In that case it locks map scrolling and zoom and
 * shows a one-line dialog. It then blocks input and waits while the truck is away, pointing at the
 * truck with a hint once it waits for unloading. Each false return leaves the step unfinished, so
 * the next call runs every check again from the top.
 */
using System.Collections.Generic;
using System.Linq;
using SmartLocalization;

public class Tutorial_09 : TutorialBase
{
    public Tutorial_09()
    {
        Name = "Tutorial_09";
    }

    public override bool Start()
    {
        // Each step in this chain starts by requiring the step before it, so the steps can only
        // finish in order.
        if (!HasCompletedTutorial("Tutorial_08"))
        {
            return false;
        }
        GameManager.instance.TutorialEngine.HasWorkingTutorials = true;

        /////////////////////////////// wait for first order
        if (GameState.Instance.ordersHolder.list.Any(userOrder => userOrder.finish == -1))
        {
            DisableManualMapScrool();
            DisableManualZoom();

            int dialogID = 1;
            int leftHeroId = 1;
            int rightHeroId = 0;

            List<KeyValuePair<int, string>> dialogData = new List<KeyValuePair<int, string>>();
            dialogData.Add(new KeyValuePair<int, string>(1, LanguageManager.Instance.GetTextValue("tutorial10_dialogue1_1")));

            ShowDialog(dialogID, leftHeroId, rightHeroId, dialogData);
            if (!DialogIsClosed())
            {
                return false;
            }
            BlockEverything();

            // If an order is open but the truck is neither away nor waiting for unloading, neither
            // branch returns, and the step falls through to completion.
            if (GameManager.instance.Truck.IsAway())
            {
                return false;
            }

            if (GameManager.instance.Truck.IsWaitingForUnLoading())
            {
                GameManager.instance.GUI.ShowTutorialPopup(LanguageManager.Instance.GetTextValue("tutorial10_hint1"), new UnityEngine.Vector2(-560f, 120), true);
                PointArrowToTruck();
                return false;
            }
        }
        /////////////////////////////////////

        RemoveArrow();
        GameManager.instance.GUI.HideAllPanels(true);
        GameManager.instance.GUI.HideTutorialPopup();
        return true;
    }
}
