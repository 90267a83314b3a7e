/*
 * Waits for the first open order's truck to finish, like Tutorial_09 but with no dialog or hint
 * popup. While an order with finish -1 exists, input, scrolling and zoom are locked. The step then
 * waits out the truck's trip and points at it once it waits for unloading. In any other state it
 * clears the GUI and completes.
 */
using System.Linq;
using SmartLocalization;

public class Tutorial_15 : TutorialBase
{
    public Tutorial_15()
    {
        Name = "Tutorial_15";
    }

    public override bool Start()
    {
        if (!HasCompletedTutorial("Tutorial_14"))
        {
            return false;
        }
        GameManager.instance.TutorialEngine.HasWorkingTutorials = true;

        /////////////////////////////// wait for first order to be sold
        if (GameState.Instance.ordersHolder.list.Any(userOrder => userOrder.finish == -1))
        {
            DisableManualMapScrool();
            DisableManualZoom();
            BlockEverything();

            if (GameManager.instance.Truck.IsAway())
            {
                return false;
            }

            if (GameManager.instance.Truck.IsWaitingForUnLoading())
            {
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
